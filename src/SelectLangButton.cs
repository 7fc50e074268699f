/*
 * Button that sets the app's current language to its own; the touch is broken off when that
 * language is already current.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[DisallowMultipleComponent]
public class SelectLangButton : ButtonWidget
{
	[Title("Параметры Select Lang")]
	[TabGroup("Action")]
	public CyreDorUILang lang;
	

	private AppState _appState;
	protected override void DoAwake()
	{
		_appState = AppState.instance;
	}

	protected override bool DoBreakTouch()
	{
		return lang == _appState.currentLang;
	}

	protected override void DoTouch()
	{
		_appState.currentLang = lang;
	}



}
