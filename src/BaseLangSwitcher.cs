/*
 * Switches a component's content with the UI language: Awake runs subclass setup first, then
 * applies the current language, then listens on "CyreDorUIViewEvent.LangUI" until destroyed.
 */
using UnityEngine;

public class BaseLangSwitcher : MonoBehaviour {
	protected virtual void OnChangeLangUI(CyreDorUILang newLang) { }
	protected virtual void DoInitAwake(){ }

	// Use this for initialization
	void Awake () {
		this.DoInitAwake();
		OnChangeLangUI(GlobalSingletonBehaviour<AppState>.instance.currentLang);
		Messenger.AddListener<CyreDorUILang>("CyreDorUIViewEvent.LangUI", OnChangeLangUI);
	}

	void OnDestroy(){
		if(Messenger.eventTable.ContainsKey("CyreDorUIViewEvent.LangUI")){
			Messenger.RemoveListener<CyreDorUILang>("CyreDorUIViewEvent.LangUI", OnChangeLangUI);
		}
	}
}
