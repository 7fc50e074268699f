/*
 * Button that leads to the full version. A touch is blocked when the widget cannot execute, when
 * checkShowUIView is set and a view is shown, or when widgets are locked and the lock is not
 * ignored. With checkFullVersion set, an installed full version is opened through the mg_fvtOpen
 * message instead. Otherwise the full-version URI is opened, behind a parental gate if the widget
 * asks for one, and the full-version view is asked to close.
 */
using System;

using UnityEngine;

using Sirenix.OdinInspector;

[DisallowMultipleComponent]
public class GetFullVersionButton : ButtonWidget {

	#region Variables


	[TabGroup("Action")] public bool checkFullVersion = true;
	[TabGroup("Action"), Title("Переход в стор на полную версию приложения", bold: true)] public bool checkShowUIView = false;
	[TabGroup("Action"), Tooltip("Если false то позволяет блокировать обработку Touch через AppState.instance.lockWidgets.")] public bool ignoreLockWidget = false;
	[TabGroup("Action"), Tooltip("Отпралять сообщение в PM: MG_GFV_BUTTON_DO_TOUCH"), ShowIf("usingPlayMaker", true)] public bool broadcastDoTouchPMEvent = false;

	#endregion

	#region Public Methods

	bool StartFVT()
	{
		// An installed full version is detected by its URL and handed to FVTSwitchAppController
		// through the message.
		if( SysUtilsProxy.AppIsInstalled( AppSettings.instance.appInfo.GetFullVersionAppUrl() ) )
		{
			Messenger.Broadcast( "mg_fvtOpen" );
			return true;
		}
		return false;
	}
	

	#endregion

	#region ButtonWidget Redefine Methods

	/// <returns></returns>
	protected override bool DoBreakTouch()
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		if( !widgetSettings.canExecute ||
		    ( checkShowUIView && appState.isShowUIView ) ||
		    ( appState.lockWidgets && !ignoreLockWidget ) )
			return true;
		
		// Returning true here stops the touch, so an installed full version is opened instead of
		// the store.
		return checkFullVersion && StartFVT();
	}
	protected override void DoTouch()
	{
		var analyticEventName	= GetType().Name;
		var senderEvent			= GlobalSingletonBehaviour<GFVController>.instance.senderEvent;
		var senderAction		= string.Empty;
		var senderName 			= gameObject.name;
		if( senderEvent != null )
		{
			senderAction		= senderEvent.name;
			analyticEventName	+= ( "-" + senderAction );
		}
		senderAction			= senderAction.ToUnityAnalytics();
		senderName				= senderName.ToUnityAnalytics();

		if( widgetSettings.parentalGate )
		{
			var appState = GlobalSingletonBehaviour<AppState>.instance;
			// The URI is opened, and the close broadcast sent, only in the success callback. The
			// null camera makes the service place the gate in front of Camera.main.
			appState.parentalGateSvc.CreateUIView(
				( MonoBehaviour p ) =>
				{
					MgCommonUtils.OpenUriWithAudit( this, AppSettings.instance.appInfo.GetFullVersionUri() );
					Messenger.Broadcast( "mg_gfvCloseUIView" );
				},
				( Camera )null
			);
		}
		else
		{
			MgCommonUtils.OpenUriWithAudit( this, AppSettings.instance.appInfo.GetFullVersionUri() );
			Messenger.Broadcast( "mg_gfvCloseUIView" );
		}
	}

	#endregion
}
