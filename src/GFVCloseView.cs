/*
 * Close button for the full-version view. A touch, or Escape when no parental gate is shown,
 * broadcasts the close message unless GFVController already reports a close in progress.
 * Destroying it can unload unused resources.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;


[DisallowMultipleComponent]
public class GFVCloseView : ButtonWidget {

	#region Public Value

	[TabGroup("Action"), Title("Закрытие Get Full Version UIView", bold: true)] public bool callUnloadAssets = false;

	#endregion

	#region ButtonWidget Redefine Methods

	/// <returns></returns>
	protected override bool DoBreakTouch()
	{
		var check = base.DoBreakTouch();
		// The touch is blocked by the base rule or while a close is pending.
		if( !check ) check = GlobalSingletonBehaviour<GFVController>.instance.isClosingView;
		return check;
	}
	protected override void DoTouch()
	{
		if( GlobalSingletonBehaviour<GFVController>.instance.isClosingView )
			return;
		Messenger.Broadcast( "mg_gfvCloseUIView" );
	}

	protected override void DoDestroy()
	{
		if( callUnloadAssets )
			Resources.UnloadUnusedAssets();
	}

	#endregion

	#region MonoBehaviours

	void Update()
	{
		if( Input.GetKeyUp( KeyCode.Escape ) && !GlobalSingletonBehaviour<AppState>.instance.isShowParentalGate )
		{
			// Input is reset so the same Escape release is not handled again this frame.
			Input.ResetInputAxes();
			Touch();
		}
	}
	
	#endregion
}
