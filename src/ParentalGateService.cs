/*
 * Creates parental-gate views from Resources prefabs. Each CreateUIView overload returns false
 * without broadcasting when AppState already shows a gate. Otherwise it loads a prefab chosen by
 * language and screen orientation, falling back to the path without a language suffix. It then
 * instantiates and places the view, attaches the callbacks to its BaseParentalGateController
 * events, and broadcasts and returns whether a view was created. The last instance is kept so
 * CloseUIView can reject it.
 */
using System;
using UnityEngine;

public class ParentalGateService : IParentalGateService
{
	#region Private Variables

	const string UriParentalPrefab											= "UI/parentalGateUIView";
	/// <summary>
	/// Fallback path with no language suffix. Screens that are not wider than tall get _P. For
	/// example, 1080x1920 gives UI/parentalGateUIView_P.
	/// </summary>
	string safeUri 															{ get{ return Screen.width > Screen.height ? UriParentalPrefab : UriParentalPrefab + "_P"; } }

	/// <summary>
	/// Languages other than en and ru get the _uni suffix. For example, such a language in
	/// landscape gives UI/parentalGateUIView_uni, and in portrait UI/parentalGateUIView_uni_P.
	/// </summary>
	string uri
	{ get{ var lang = GlobalSingletonBehaviour<AppState>.instance.currentLang;
	       var safeUriLang = UriParentalPrefab;
	       if (lang != CyreDorUILang.en && lang != CyreDorUILang.ru)
		       safeUriLang += "_uni";
	       return Screen.width > Screen.height ? safeUriLang : safeUriLang + "_P";
		}
	}

	/// <summary>
	/// Holds the loaded prefab for a moment, then the instantiated view. It stays null when both
	/// loads fail, and that null makes the method report false.
	/// </summary>
	GameObject _uiView;

	#endregion

	#region Public Methods

	/// <returns></returns>
	public bool CreateUIView( Action<MonoBehaviour> parentalGateSuccess, Camera camera )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		
		_uiView = Resources.Load< GameObject >( uri );
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );

		// The given camera is used, or Camera.main when none is given. Only a given camera moves
		// the view onto layer 8.
		Camera c;
		if( camera == null )
			c = Camera.main;
		else
		{
			c = camera;
		}
		if( _uiView != null )
		{
			_uiView = GameObject.Instantiate( _uiView );
			if( camera != null )
				SetLayerRecursively(_uiView, 8);
			// The view is placed one unit in front of the camera along world forward. x and y are
			// scaled by the camera's ScaleUnitToPoint factor, and z keeps the prefab scale. For
			// example, a factor of 2 on scale (1,1,1) gives (2,2,1).
			_uiView.transform.position = c.transform.position + Vector3.forward;
			_uiView.transform.localScale = Vector3.Scale( MgCommonUtils.ScaleUnitToPoint( c ) * ( Vector3.right + Vector3.up ) + Vector3.forward, _uiView.transform.localScale );

			// There is no null check, so the prefab must carry a BaseParentalGateController.
			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
		}

		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;
	}

	/// <summary>
	/// Depth first, this sets the layer on the object and on every descendant.
	/// </summary>
	private void SetLayerRecursively(GameObject obj, int layer)
	{
		obj.layer = layer;
		foreach (Transform item in obj.transform)
			SetLayerRecursively(item.gameObject, layer);
	}

	/// <summary>
	/// The view is placed at the given world position and keeps its prefab scale, with no
	/// camera-based sizing.
	/// </summary>
	public bool CreateUIView( Action<MonoBehaviour> parentalGateSuccess, Vector3 positionUIView )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		
		_uiView = Resources.Load< GameObject >( uri );
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );
		
		if( _uiView != null )
		{
			_uiView = GameObject.Instantiate( _uiView );
			_uiView.transform.position = positionUIView;

			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
		}
		
		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;
	}
	/// <returns></returns>
	public bool CreateUIView( Action<MonoBehaviour> parentalGateSuccess, Vector3 positionUIView, Vector3 localScaleUIView )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		
		_uiView = Resources.Load< GameObject >( uri );
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );
		
		if( _uiView != null )
		{
			_uiView = GameObject.Instantiate( _uiView );
			_uiView.transform.position = positionUIView;
			_uiView.transform.localScale = localScaleUIView;

			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
		}
		
		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;
	}
	/// <returns></returns>
	public bool CreateUIView( Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		var gloobalCameraNode = Camera.main;
		_uiView = Resources.Load< GameObject >( uri );
		Debug.Log(_uiView);
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );

		if( _uiView != null )
		{
			_uiView = GameObject.Instantiate( _uiView );
			_uiView.transform.position = gloobalCameraNode.transform.position + Vector3.forward;
			_uiView.transform.localScale = Vector3.Scale( MgCommonUtils.ScaleUnitToPoint( gloobalCameraNode ) * ( Vector3.right + Vector3.up ) + Vector3.forward, _uiView.transform.localScale );

			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
			if( parentalGateReject != null  )
				ctrl.parentalGateRejectEvent += parentalGateReject;
		}
		
		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;	
	}
	/// <returns></returns>
	public bool CreateUIView( Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject, Action<MonoBehaviour> parentalGateClose )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		var gloobalCameraNode = Camera.main;
		_uiView = Resources.Load< GameObject >( uri );
		Debug.Log(_uiView);
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );

		if( _uiView != null )
		{
			_uiView = GameObject.Instantiate( _uiView );
			_uiView.transform.position = gloobalCameraNode.transform.position + Vector3.forward;
			_uiView.transform.localScale = Vector3.Scale( MgCommonUtils.ScaleUnitToPoint( gloobalCameraNode ) * ( Vector3.right + Vector3.up ) + Vector3.forward, _uiView.transform.localScale );

			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
			if( parentalGateReject != null )
				ctrl.parentalGateRejectEvent += parentalGateReject;
			if( parentalGateClose != null )
				ctrl.parentalGateCloseEvent += parentalGateClose;
		}
		
		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;	
	}
	/// <returns></returns>
	public bool CreateUIView( Action<MonoBehaviour> parentalGateSuccess, Action<MonoBehaviour> parentalGateReject, Vector3 positionUIView, Vector3 localScaleUIView )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		
		_uiView = Resources.Load< GameObject >( uri );
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );

		if( _uiView != null )
		{
			_uiView = GameObject.Instantiate( _uiView );
			_uiView.transform.position = positionUIView;
			_uiView.transform.localScale = localScaleUIView;

			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
			if( parentalGateReject != null  )
				ctrl.parentalGateRejectEvent += parentalGateReject;
		}
		
		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;
	}
	/// <param name="parentalGateSuccess"></param>
	/// <param name="parentalGateReject"></param>
	/// <returns></returns>
	public bool CreateUIView2( Action<MonoBehaviour> parentalGateSuccess, GameObject parentUIView = null, Action<MonoBehaviour> parentalGateReject = null )
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( appState.isShowParentalGate )
			return false;
		if( parentUIView == null )
			return CreateUIView( parentalGateSuccess, parentalGateReject );
		_uiView = Resources.Load< GameObject >( uri );
		if( _uiView == null )
			_uiView = Resources.Load< GameObject >( safeUri );
		
		if( _uiView != null )
		{			
			_uiView = GameObject.Instantiate( _uiView );
			// The view is parented first. Position is then set in world space to Vector3.back, and
			// local scale to one.
			_uiView.transform.parent = parentUIView.transform;
			_uiView.transform.position = Vector3.back;
			_uiView.transform.localScale = Vector3.one;
			var ctrl = _uiView.GetComponent< BaseParentalGateController >();
			ctrl.parentalGateSuccessEvent += parentalGateSuccess;
			if( parentalGateReject != null  )
				ctrl.parentalGateRejectEvent += parentalGateReject;
		}
		
		var respond = _uiView != null;
		Messenger.Broadcast< bool >( "mg_pgShowUIView", respond );
		return respond;		
	}
	/// <summary>
	/// Returns false when no view was created or the view has no controller. Otherwise it rejects
	/// the gate through the controller and returns true.
	/// </summary>
	public bool CloseUIView()
	{
		// A destroyed view compares equal to null under Unity object equality, so this also
		// returns false once the view is gone.
		if( _uiView == null )
			return false;
		var ctrl = _uiView.GetComponent< BaseParentalGateController >();
		if( ctrl == null )
			return false;
		
		ctrl.RejectParentalGate();
		return true;
	}

	#endregion
}
