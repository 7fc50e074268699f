/*
 * Scales and vertically shifts a UI container so it follows the orthographic size of a camera.
 * Awake stores the container's starting scale and local position and subscribes to the
 * "mg_uiCamSizeToUIView" message. Start waits until the end of the frame, computes the base size
 * and shift, then applies the scale. After that, LateUpdate reapplies the scale whenever the
 * camera size drifts past a threshold, and OnDestroy drops the subscription.
 */
using UnityEngine;

public class AdaptUIContainer : MonoBehaviour
{
	[Header("Камера, к которой привязан scale & pos.")]
	public Camera workCamera;
	
	/// <summary>
	/// The base user interface cam size.
	/// </summary>
	public float baseUICamSize = MgCommonUtils.baseOrtographicSizeToUI;

	
    /// <summary>
    /// The sensitivity cam size.
    /// </summary>
    public float sensitivityCamSize = 0.1f;

	[Tooltip("Если true то применяется алгоритм позиционирования контейнера: MgCommonUtils.baseOrtographicSizeToUI - baseUICamSize;")]
	public bool shiftAtDeltaCamSize = true;

	[Tooltip("в приложении адаптивное изменение камеры для аспектов")]
	public bool adaptiveCamSize = true;
	[Tooltip("в приложении адаптивное изменение позиции камеры для аспектов")]
	public bool adaptiveShiftCamSize = true;
	
	 /// <summary>
	 /// Captured in Awake. Every adaptation starts from these, so repeated rescales never compound.
	 /// </summary>
	 private Vector3 _sclOrig;
	private Vector3 _posOrig;

	/// <summary>
	/// The cam size previous.
	/// </summary>
	private float _camSizePrev;
	/// <summary>
	/// The adaptive scale.
	/// </summary>
	private float _sclAdapt = 1f;


	/// <summary>
	/// The shift Y.
	/// </summary>
	private float _shiftY;

	private bool _waitInit = true;

    private void OnAdaptCam()
    {
		 if (workCamera == null)
                {
                    workCamera = Camera.main;
                }

		baseUICamSize = MgCommonUtils.CalcCamSizeToUIView(workCamera);

		if(shiftAtDeltaCamSize)
		{
		 	// With adaptiveCamSize the computed base size is used; otherwise the camera's current
		 	// orthographic size is used.
		 	_shiftY = (adaptiveCamSize) ? 
				(baseUICamSize - MgCommonUtils.baseOrtographicSizeToUI) 
				: 
				(workCamera.orthographicSize - MgCommonUtils.baseOrtographicSizeToUI);
			if(adaptiveShiftCamSize)
			{
				// Adds the gap between the camera's world y and local y.
				_shiftY += workCamera.transform.position.y  - workCamera.transform.localPosition.y;
			}
		}	

    }

    private void OnAdaptScale()
    {
		if(workCamera == null)
		{
			OnAdaptCam();
		}
		_camSizePrev = workCamera.orthographicSize;
		// Camera size 6 over base size 5 gives 1.2, so the scale becomes 1.2 times the original
		// and a shift of 0.5 raises y by 0.6.
		_sclAdapt = workCamera.orthographicSize / baseUICamSize;
		transform.localScale = _sclAdapt * _sclOrig;

		if(shiftAtDeltaCamSize)
		{
			Vector3 _pos = _posOrig;
			_pos.y = _posOrig.y + _sclAdapt * _shiftY;
			transform.localPosition = _pos;
		}

		if(workCamera.aspect > 1.79f)
		{
			// An aspect of 2.0 multiplies the scale set above by about 1.117.
			transform.localScale = workCamera.aspect / 1.79f * transform.localScale;
		}
    }

    /// <summary>
    /// Ons the camera size to user interface view message.
    /// </summary>
    private void OnCameraSizeToUIView()
    {
		OnAdaptCam();

		// Until the deferred Start callback finishes, only the camera values are refreshed; that
		// callback applies the scale itself.
		if(!_waitInit)
		{
       		OnAdaptScale();
		}
    }

	#region MonoBehaviour

	private void Awake()
    {
		_sclOrig = transform.localScale;
		_posOrig = transform.localPosition;
		
		Messenger.AddListener("mg_uiCamSizeToUIView", OnCameraSizeToUIView); 	

		if(workCamera == null)
        {
            workCamera = Camera.main;
        }
	}


	void Start()
	{
        StartCoroutine(MgCoroutineHelper.WaitEndOfFrameThenCallback(() =>
        {            
            OnAdaptCam();
            OnAdaptScale();
			
			_waitInit = false;
        }));
	}

	void LateUpdate()
	{
		if(_waitInit)
		{
			return;
		}
	    if (Mathf.Abs(_camSizePrev - workCamera.orthographicSize) > sensitivityCamSize)
        {
          OnAdaptScale();
        }

	   // костыль для тянущихся объектов
	   GameObject _childObj = this.gameObject.FindChild("infoUIView(Clone)");
	   if (_childObj)
	   {
		   _childObj.transform.localScale = Vector3.one;
	   }
	   GameObject _clearChildObj = this.gameObject.FindChild("ClearDrawingMenu(Clone)");
	   if(_clearChildObj)
	   {
		   _clearChildObj.transform.localScale = Vector3.one;
	   }
	}

	protected void OnDestroy()
    {
        if (Messenger.eventTable.ContainsKey("mg_uiCamSizeToUIView"))
        {
            Messenger.RemoveListener("mg_uiCamSizeToUIView", OnCameraSizeToUIView);
        }
    }	
	#endregion
}
