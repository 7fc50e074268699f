/*
 * Hands control from the mini-game gallery to the chosen mini-game behind a screen fade. Run waits
 * for the fade-out plus 0.1 s, then clears "[enddraw]" and destroys gallery-only objects: the app
 * banner, camera audio named with the "Audio:" prefix, the cross, the gallery, the main UI view
 * and the snow override. It then starts the fade-in and, once the fade-in ends plus 0.05 s, clears
 * MiniGalleryController.isRunningItem and activates the drawing GUI, both passed objects and the
 * choice mode. The pause and quit handlers store real time since startup under "countGameTime".
 */
using System;
using Mage.Effects;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MiniGameRunner : MonoBehaviour
{
	/// <summary>
	/// fadingOutTime should match the fade the caller already started, because the teardown is
	/// timed to begin just after it. MiniItemController passes 3 s out and 0.25 s in.
	/// </summary>
	public void Run( GameObject activeObject , GameObject activeScenario, float fadingOutTime, float fadingInTime)
	{		
		// These GUI children are found once here and captured by the nested callbacks, which
		// activate them only at the end.
		GameObject gui =  GameObject.Find("GUI");		
		var animDrawGUI = gui.FindChild( "AnimDrawGUI_New" );		
		var choiseMode = gui.FindChild( "ChooseScriptMini" );
				
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(fadingOutTime + 0.1f , () =>
		                                                  {
		                                                  	ScenarioPlayer.SetBoolVar("[enddraw]", false);
		                                                  	
		                                                  	// 1
		                                                  	var banner = gui.FindChild("CPAppBanner");
		                                                  	Destroy(banner);
		                                                  
		                                                  	// 2		                                                  	
		                                                  	GameObject camera =  Camera.main.gameObject;
		                                                  	var audioSources = camera.GetComponentsInChildren<AudioSource>();
		                                                  	foreach (var audioSource in audioSources) {        
		                                                  		// Only camera child sources whose names start with
		                                                  		// "Audio:" are removed; other audio on the camera
		                                                  		// stays.
		                                                  		if (audioSource && audioSource.name.StartsWith("Audio:")) Destroy(audioSource.gameObject);
            											}		                                                  	
		                                                  	
		                                                  	// 3		                                                  	
		                                                  	Destroy(GameObject.Find("Cross_full"));
		                                                  	
		                                                  	// 4		                                                  	
		                                                  	var gallery = camera.FindChild("gallery");
		                                                  	Destroy(gallery);
		                                                  	
		                                                  	// 5		                                                  	
		                                                  	var mainUIView = camera.FindChild("mainUIView");
		                                                  	Destroy(mainUIView);
		                                                  	
		                                                  	/* 6 (В нативной версии picker-а отрисовка снега
		                                                  	 происходит через матеиал вайт/черный в компоненте ScreenAlphaGenerator
		                                                  	 Версия на юнити самостоятельно перерисовывает маску,
		                                                  	 но в миниигре в начальной сцене таковых нет, соотвественно удаляем	  */
		                                                    var softSnow_override = GameObject.Find("SoftSnow_override");
		                                                    Destroy(softSnow_override);
		                                                    
		                                                    		                                                    
		                                                  	// Wait for `Next` button action processing
		                                                  	StartCoroutine(MgCoroutineHelper.WaitThenCallback(3/*seconds*/, () =>
		                                                    {
		                                                  		// This runs 3 s after the teardown, which with a
		                                                  		// 0.25 s fade-in is well after the mini-game objects
		                                                  		// are shown.
		                                                  		var cas = gui.FindChild("ContourAnalyzisSettings");
		                                                  		cas.SetActive(true);
		                                                  	}));    		                                                  	                                                  
		                                                  	                                                  	
		                                                  	// Screen fading (In Mode)		                                                  	
				        							  	MgScreenFaderController.Run( CyreDorFadingMode.In, fadingInTime );
		                                                  	
		                                                  	// Wait for fading processing
		                                                  	StartCoroutine(MgCoroutineHelper.WaitThenCallback(fadingInTime + 0.05f, () =>
		                                                    {
		                                                  		// Clearing the flag only after the fade-in keeps
		                                                  		// MiniItemController.OnStartGame from launching
		                                                  		// another item during the transition.
		                                                  		MiniGalleryController.isRunningItem = false;
		                                                  		animDrawGUI.SetActive( true );		                                                  	
		                                                  		activeObject.SetActive( true );		                                                  	
		                                                  		activeScenario.SetActive( true );
		                                                  		choiseMode.SetActive( true );
										                    }));
		                                                  	    		                                
		                                                  }));
		
	}
	
    /// <summary>
    /// realtimeSinceStartup keeps advancing while the app is paused, so the stored value is wall
    /// time and not scaled game time.
    /// </summary>
    void OnApplicationPause(bool pause) { PlayerPrefs.SetFloat("countGameTime", Time.realtimeSinceStartup); }
    void OnApplicationQuit() { PlayerPrefs.SetFloat("countGameTime", Time.realtimeSinceStartup); }
}
