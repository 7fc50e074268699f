/*
 * Loads levelToLoad through the scene's SceneFader on a tap via OnMouseDownMT, or when the
 * scenario's end event fires.
 */
using UnityEngine;
using Beldero.Utils;


public class LogoTap : MonoBehaviour {

	public int levelToLoad = 1;
	/// <summary>
	/// Taps stay locked for the first second after Start; __lockProcess then lets only the first
	/// request through.
	/// </summary>
	bool __lockTap = true;
	bool __lockProcess =false;

	void DoTap(){
		if (__lockTap) {
				return;
		}
		if (__lockProcess) {
				return;
		}
		__lockProcess = true;
		var sf = SceneObjects.FirstComponent<SceneFader>(true);

		if (sf != null) {
			sf.LoadScene (levelToLoad);
		} 
	}


	void OnEndScenario()
	{
		DoTap();
	}

	void Awake(){
		
		BoxCollider box = GetComponent <BoxCollider>();
		if (box) {
			box.enabled = true;
		}
	}

	void Start () {
		Application.targetFrameRate = 60;
		var common = AppState.instance;
		// The end-of-scenario event triggers the same load path as a tap and is unsubscribed in
		// OnDestroy.
		Messenger.AddListener(ScenarioStages.Stage_End.EventName,OnEndScenario);
		StartCoroutine(MgCoroutineHelper.WaitThenCallback(1.0f,() => {
			__lockTap = false;
		}));

	}
	void OnMouseDownMT() {
			DoTap();
	}
	void OnDestroy()
	{
		if(Messenger.eventTable.ContainsKey(ScenarioStages.Stage_End.EventName)) {
			Messenger.RemoveListener(ScenarioStages.Stage_End.EventName,OnEndScenario);
		}
	}
}
