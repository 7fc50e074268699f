/*
 * Handles the answer on the exit prompt. The first accepted answer plays a click, then either
 * quits the application or destroys this prompt. While the prompt exists, it sets DummyView on the
 * shared AppState view mode and turns TouchKit gestures off, and OnDestroy undoes both.
 */
using UnityEngine;
using UnityEngine.UI;


public class ExitFormControllerUni : BaseParentalGateController {

	#region Variables

	bool _answerDone = false;

	#endregion

	#region Public Methods

	/// <param name="answer"></param>
	public void SelectAnswer( ExitFormSelectAnswer.ExitFormAnswerType answer )
	{
		if( _answerDone || _isDestroying )
			return;
		MgAudioHelper.Click();
		// The flag is set before acting, so a second tap that arrives before destruction finishes
		// is ignored.
		_answerDone = true;
		if( answer == ExitFormSelectAnswer.ExitFormAnswerType.ExitGame )
			Application.Quit();
		else
			Destroy(gameObject);
	}

	#endregion

	#region MonoBehaviours

	void Awake()
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		appState.uiViewMode |= CyreDorUIViewMode.DummyView;

		TouchKit.enabledGestureRecognizers(false);
	}
	void OnDestroy()
	{
		var appState = GlobalSingletonBehaviour<AppState>.instance;
		appState.uiViewMode &= ~CyreDorUIViewMode.DummyView;

		TouchKit.enabledGestureRecognizers(true);
	}
	
	#endregion
}
