/*
 * Fades the alpha of every renderer under targetEffect toward a target value, while an optional
 * targetInvertedEffect gets one minus that alpha. A fade starts from OnTransparent, called
 * directly or by an AnimationEvent broadcast on "AE_TransparentEffect" whose stringParameter names
 * this object. Update then steps the alpha until it reaches the end value. With autoZ, the target
 * is pulled just in front of the main camera for the fade and returned to its original depth when
 * it ends fully transparent.
 */
using UnityEngine;

/// <summary>
/// 动态透明眼睛
/// </summary>
[AddComponentMenu("Mage/Effects/" + "Transparent")]
public class MgTransparentEffect: MonoBehaviour {
	public float speed = 1f;
	public bool  isApply = true;
	public bool	 autoZ = false;
	public GameObject targetEffect;
	public GameObject targetInvertedEffect;

	private	bool	_noEffect = true;
	private	float	_duration = 0f;
	private	float	_delta = 0f;
	private	float	_endAlpha = 1f;
	private	float	_startAlpha = 1f;
	private	float	_alpha = 1f;
	private	float	_origZ = 0f;

	private string	_eventType = "AE_TransparentEffect";


	// ------------------------------------------------------------------------------------------------------------
	
	private void _SetTransparent(float alpha, GameObject target) {
		Renderer r = target.GetComponent<Renderer>();
		Renderer[] rs = target.GetComponentsInChildren<Renderer>();
		
		if (r != null && r.material != null && r.material.HasProperty("_Color")) {
			Color c = r.material.color;
			c.a = alpha;
			r.material.color = c;
		}
		
		if (rs != null) {
			foreach(Renderer rv in rs){
				if (rv.material != null && rv.material.HasProperty("_Color")) {
					Color c = rv.material.color;
					c.a = alpha;
					rv.material.color = c;
				}
			}
		}
	}
	
	private void SetTransparent(float alpha){
		if (targetEffect == null)
			return;

		_SetTransparent(alpha, targetEffect);
		if (targetInvertedEffect)
			_SetTransparent(1 - alpha, targetInvertedEffect);
	}
	
	
	// ------------------------------------------------------------------------------------------------------------
	
	public void OnTransparent(float alphaEnd, int frameCount){
		// A call made while a fade is running, or while isApply is false, is ignored.
		if(!_noEffect || !isApply)
			return;
			
		if(frameCount <= 0) {
			SetTransparent(alphaEnd);
			
			if(autoZ && Mathf.Approximately(alphaEnd, 0f)){
				var vtPos = targetEffect.transform.position;
				vtPos.z = _origZ;
				targetEffect.transform.position = vtPos;
			}
			
			return;
		}
        
		if(autoZ){
			var vtPos = targetEffect.transform.position;
			vtPos.z = Camera.main.transform.position.z + 0.5f;
			targetEffect.transform.position = vtPos;
		}
			
		_noEffect = false;
		// Example: frameCount 30 with speed 1 gives a 0.5 s duration; with fixedDeltaTime 0.02 the
		// step is 0.04, so fading to 0 starts at 1 and moves by -0.04 on each Update, about 25
		// Updates.
		_duration = frameCount / (speed * 60f);
		_endAlpha = alphaEnd;
		_startAlpha = 1f - _endAlpha;
		_alpha = _startAlpha;
		_delta = Time.fixedDeltaTime * speed / _duration;
		
		if (_startAlpha > _endAlpha) 
			_delta *= -1;
	}
	
	public void OnTransparent(AnimationEvent ae){
		if(name != ae.stringParameter)
			return;
		
		OnTransparent(ae.floatParameter, ae.intParameter);
	}
	
	
	// ------------------------------------------------------------------------------------------------------------
	
	// Use this for initialization
	void Awake () {
		_noEffect = true;
		
		if(targetEffect == null)
			targetEffect = gameObject;
		
		_origZ = targetEffect.transform.position.z;
		
		Messenger.AddListener<AnimationEvent>(_eventType, OnTransparent);
	}
	
	void Update () {
		if(_noEffect)
			return;
        
		// The fade ends once the alpha reaches or passes the end value in the step's direction; an
		// end alpha of 0.5 also starts at 0.5, so it finishes on the first Update.
		if((_delta < 0 && _endAlpha - _alpha >= 0) ||(_delta >= 0 && _endAlpha - _alpha <= 0)){
			SetTransparent(_endAlpha);
			_noEffect = true;

			if(autoZ && Mathf.Approximately(_endAlpha, 0f)){
				var vtPos = targetEffect.transform.position;
				vtPos.z = _origZ;
				targetEffect.transform.position = vtPos;
			}
		}else{
			SetTransparent(_alpha);
		}
		
		_alpha += _delta;
	}
	
	void OnDestroy(){
		if(Messenger.eventTable.ContainsKey(_eventType)){
			Messenger.RemoveListener<AnimationEvent>(_eventType, OnTransparent);
		}
	}
}
