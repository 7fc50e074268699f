/*
 * Singleton that opens the installed full-version app, but only when the remote setting named by
 * RS_key is true. DoAwake destroys the object when the full-version id is empty or shorter than 9
 * characters. Otherwise it subscribes to the open and push-notification messages and starts a
 * delayed open attempt. Opening is also tried on the open message and each time the application
 * resumes. A push notification seen during the delayed attempt's wait cancels that attempt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FVTSwitchAppController : GlobalSingletonBehaviour<FVTSwitchAppController> {

	#region Variables

	private string _afvUrl = string.Empty;
	private string RS_key = string.Empty;

	#endregion

	#region Public Methods

	const int frameWaitAsync = 5;

	/// <summary>
	/// Waits waitFrames frames, then opens the app. If a push notification arrived meanwhile, it
	/// waits 10 more frames, clears the flag and skips opening. _lockAsyncTap stops a second run
	/// from overlapping.
	/// </summary>
	IEnumerator AsyncTrackApp( int waitFrames )
	{
		if( _lockAsyncTap || !SysUtilsProxy.AppIsInstalled( _afvUrl ) )
			yield break;

		_lockAsyncTap = true;
		for( var i = 0; i < waitFrames; i++ )
			yield return null;
		if( _pushOpened )
		{
			for( var i = 0; i < 10; i++ )
				yield return null;
			_pushOpened = false;
			_lockAsyncTap = false;
			yield break;
		}
		yield return null;
		DoOpenApp();
		_lockAsyncTap = false;
	}
	bool _lockAsyncTap;
	bool _pushOpened;
	void OnPushOpened( string message, Dictionary<string, object> data )
	{
		_pushOpened = true;
	}
	void DoOpenApp()
	{
		// Both conditions are checked again here because several entry points call this. A missing
		// remote setting counts as false.
		if( RemoteSettings.GetBool( RS_key, false ) && SysUtilsProxy.AppIsInstalled( _afvUrl ) )
			SysUtilsProxy.OpenApp( _afvUrl, true );			
	}
	void OnAction()
	{
		DoOpenApp();
	}
	

	#endregion

	#region Global Singleton Methods

	protected override void DoAwake()
	{
		var fvtId = AppSettings.instance.appInfo.fullVersionAppId;
		if( string.IsNullOrEmpty( fvtId ) || fvtId.Length < 9 )
		{
			Destroy( gameObject );
			return;
		}

		Messenger.AddListener( "mg_fvtOpen", OnAction );
		Messenger.AddListener< string, Dictionary<string, object> >( "mg_pnsNotification", OnPushOpened );

		_afvUrl = AppSettings.instance.appInfo.GetFullVersionAppUrl();
		if( SysUtilsProxy.AppIsInstalled( _afvUrl ) )
			StartCoroutine( AsyncTrackApp( frameWaitAsync ) );
	}
	protected override void DoDestroy()
	{
		// A listener is removed only while its message key is still in the event table.
		if( Messenger.eventTable.ContainsKey( "mg_pnsNotification" ) )
			Messenger.RemoveListener< string, Dictionary<string, object> >( "mg_pnsNotification", OnPushOpened );

		if( Messenger.eventTable.ContainsKey( "mg_fvtOpen" ) )
			Messenger.RemoveListener( "mg_fvtOpen", OnAction );

		base.DoDestroy();
	}

	/// <param name="pauseStatus"></param>
	void OnApplicationPause( bool pauseStatus )
	{
		// pauseStatus false means the application has just resumed.
		if( !pauseStatus )
			DoOpenApp();
	}

	#endregion
}
