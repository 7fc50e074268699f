/*
 * Singleton that tracks one full-version view through messages. A create request gets a bool
 * broadcast back. A close request only marks the view as closing. RealaseUIView clears the closing
 * flag and the sender, removes the recorded mode bits from AppState, destroys the instance and
 * reports whether a mode was recorded.
 */
using UnityEngine;

using Sirenix.OdinInspector;

public class GFVController : GlobalSingletonBehaviour<GFVController>
{
	#region Variables

	GameObject _gfvUIViewInstance;
	CyreDorUIViewMode _gfvUIViewMode;
	GameObject _senderEvent;

	bool __isclosing = false;

	#endregion

	#region Public Methods

	/// <param name="parentUIView"></param>
	/// <returns></returns>
	bool CreateUIView( GameObject parentUIView, GameObject sender )
	{
		// True only when no instance and no view mode are recorded. For example, a mode left over
		// from a view that was never released gives false.
		return ( _gfvUIViewInstance != null || _gfvUIViewMode != default( CyreDorUIViewMode ) ) ? false : true;
	}
	void OnCreateUIView( GameObject parentUIView, GameObject sender = null )
	{
		var respond = CreateUIView( parentUIView, sender );
		Messenger.Broadcast< bool >( "mg_gfvShowUIView", respond );
	}

	public bool isClosingView
	{ get{ return __isclosing; } }

	void OnCloseUIView()
	{
		if( __isclosing ||
		    _gfvUIViewInstance == null )
			return;

		// This only flags the close; the state is cleared by RealaseUIView. GFVCloseView reads
		// this flag to ignore repeated taps.
		__isclosing = true;
	}

	public bool RealaseUIView()
	{
		_senderEvent = null;
		__isclosing = false;
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		// Only the bits this controller recorded are cleared, so other view-mode flags stay set.
		appState.uiViewMode	&= ~_gfvUIViewMode;
		// Returns true only if a mode had been recorded, so a second call returns false.
		var respond	= _gfvUIViewMode == default( CyreDorUIViewMode ) ? false : true;
		_gfvUIViewMode = default( CyreDorUIViewMode );
		if( _gfvUIViewInstance != null )
		{
			Destroy( _gfvUIViewInstance );
			_gfvUIViewInstance = null;
		}
		return respond;
	}

	public GameObject senderEvent
	{ get{ return _senderEvent; } }

	#endregion

	#region Global Singleton Methods

	protected override void DoAwake()
	{
		Messenger.AddListener<GameObject, GameObject>("mg_gfvCreateUIView", OnCreateUIView);
		Messenger.AddListener("mg_gfvCloseUIView", OnCloseUIView);
	}
	protected override void DoDestroy()
	{
		if( Messenger.eventTable.ContainsKey( "mg_gfvCreateUIView" ) )
			Messenger.RemoveListener<GameObject, GameObject>("mg_gfvCreateUIView", OnCreateUIView);
		if( Messenger.eventTable.ContainsKey( "mg_gfvCloseUIView" ) )
			Messenger.RemoveListener("mg_gfvCloseUIView", OnCloseUIView);
	}

	#endregion
}
