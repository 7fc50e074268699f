/*
 * Animates a full-screen GUITexture from one colour to another over time. Fading records the start
 * and end colours and wakes the component. The next Update stamps the start time, and each later
 * Update lerps the colour until the duration has passed. Awake must run before Fading, because it
 * fetches the GUITexture that Fading paints.
 */
using UnityEngine;

public class MgScreenFader : MonoBehaviour {
	public Mage.Effects.FadingParams _fading = null;
	
	private GUITexture	_guiTexture = null;
	private	bool		_suspend = true;
	private bool		_isDone = false;
	
	private	bool	_start = false;
	private	float	_startTime = 0f, _endTime = 0f, _duration = 0f;
	private	Color	_colorFadeStart, _colorFadeEnd;
	
	private	AppState	_appState = null;
	

	// ------------------------------------------------------------------------------------------------------------
	
	public void Fading(Mage.Effects.FadingParams fadingParam){
		_fading = fadingParam.ShallowCopy();
		
		Color alpha = _fading.color;
		alpha.a = 0;
		
		// Out modes go from fully transparent to the fade colour; every other mode runs the
		// reverse, so In starts opaque and ends clear.
		if(_fading.mode == Mage.Effects.CyreDorFadingMode.Out || _fading.mode == Mage.Effects.CyreDorFadingMode.OutContinued){
			_colorFadeStart = alpha;
			_colorFadeEnd = _fading.color;
			
			_guiTexture.color = alpha;
		}else{
			_colorFadeStart = _fading.color;
			_colorFadeEnd = alpha;
			
			_guiTexture.color = _fading.color;
		}
		
		if(_guiTexture.enabled == false)
			_guiTexture.enabled = true;

		if(_fading.isAutoSetUIViewMode)
			_appState.uiViewMode |= CyreDorUIViewMode.FadingView;

		_suspend = false;
		_start = true;
	}
	

    // ------------------------------------------------------------------------------------------------------------

	void Awake(){
		_guiTexture = gameObject.GetComponent<GUITexture>();
		_guiTexture.pixelInset = new Rect(0, 0, Screen.width, Screen.height);
		_guiTexture.color = Color.clear;
		_guiTexture.enabled = false;
		_suspend = true;
		_isDone = false;
		
		_appState = GlobalSingletonBehaviour<AppState>.instance;
	}

	
	void Update(){
		if(_suspend)
			return;
		
		// A new call to Fading during a fade sets this flag again, so the new fade times itself
		// from its own first frame.
		if(_start){
			_start = false;
			
			_startTime = Time.time;
			_endTime = _startTime + _fading.duration;
			_duration = _endTime - _startTime;
		}
		
		float now = Time.time;
		if( now > _endTime){
			_guiTexture.color = _colorFadeEnd;
			_suspend = true;
			
			if(_fading.isAutoSetUIViewMode)
				_appState.uiViewMode &= ~CyreDorUIViewMode.FadingView;
			
			// Only In and Out hide the texture when they finish; OutContinued leaves it enabled,
			// still showing the end colour.
			if(_fading.mode == Mage.Effects.CyreDorFadingMode.In || _fading.mode == Mage.Effects.CyreDorFadingMode.Out)
				_isDone = true;
		}else{
			// Example: with a 0.5 s duration starting at time 10, at time 10.25 the colour is
			// halfway between the start and end colours.
			_guiTexture.color = Color.Lerp(_colorFadeStart, _colorFadeEnd, (now - _startTime) / (_duration));
		}
		
		if(_isDone){
			_guiTexture.enabled = false;
			_isDone = false;
		}		
	}
}
