/*
 * Singleton entry point for screen fades. When auto mode is on, the static Run overloads set the
 * FadingView bit in AppState, then pass a mode to OnFading on the live instance; if no instance
 * exists, they clear the bit again. OnFading creates one MgScreenFader from the "UI/MgScreenFader"
 * resource on first use, reuses it later, and gives it the stored fadingParams. Messages on
 * "mg_uiRunFading" take the same path.
 */
using UnityEngine;

public class MgScreenFaderController : GlobalSingletonBehaviour<MgScreenFaderController>{
	public Mage.Effects.FadingParams fadingParams;
	private GameObject _hFader = null;
	
	public static void Stop(){
		GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~CyreDorUIViewMode.FadingView;
		
		GlobalSingletonBehaviour<MgScreenFaderController>.Release(false);
	}
	
	public static void Run(Mage.Effects.FadingParams aFadingParams){
		if(aFadingParams.isAutoSetUIViewMode)
			GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= CyreDorUIViewMode.FadingView;
		
		MgScreenFaderController c = GlobalSingletonBehaviour<MgScreenFaderController>.instance;
		if(c != null){	
			c.fadingParams = aFadingParams.ShallowCopy();
			c.OnFading(c.fadingParams.mode);
		}else{
			if(aFadingParams.isAutoSetUIViewMode)
				GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~CyreDorUIViewMode.FadingView;
		}
	}

	/// <summary>
	/// Unlike the other overload, this one changes the stored fadingParams in place, so a positive
	/// duration stays in effect for later calls; the default of -1 keeps the current duration.
	/// </summary>
	public static void Run(Mage.Effects.CyreDorFadingMode mode, float duration = -1f){
		if(AppSettings.instance.effect.fading.isAutoSetUIViewMode)
			GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= CyreDorUIViewMode.FadingView;
		
		MgScreenFaderController c = GlobalSingletonBehaviour<MgScreenFaderController>.instance;
		if(c != null){	
			// The fader sets and clears the flag by the stored params, so they follow the same setting.
			c.fadingParams.isAutoSetUIViewMode = AppSettings.instance.effect.fading.isAutoSetUIViewMode;
			if(duration > 0f){
				c.fadingParams.duration = duration;
			}
			c.OnFading(mode);
		}else{
			if(AppSettings.instance.effect.fading.isAutoSetUIViewMode)
				GlobalSingletonBehaviour<AppState>.instance.uiViewMode &= ~CyreDorUIViewMode.FadingView;
		}
	}

	private void OnFading(Mage.Effects.CyreDorFadingMode fadingMode){
		// If the prefab cannot be loaded, the fade is skipped and _hFader stays null, so the load
		// is tried again on the next call.
		if(_hFader == null) {
			GameObject faderPrefab = Resources.Load<GameObject>("UI/MgScreenFader");
			if(faderPrefab != null) {
				_hFader = Instantiate(faderPrefab);
			}
			
			if(_hFader == null)
				return;
			
			_hFader.name = "_fvtAuto_" + faderPrefab.name;
		}
		
		MgScreenFader fader = _hFader.GetComponent<MgScreenFader>();
		if(fader == null)
			return;
		
    	fadingParams.mode = fadingMode;
		fader.Fading(fadingParams);
	}
	
	
	// ------------------------------------------------------------------------------------------------------------
	
	protected override void DoAwake(){
		base.DoAwake();

        fadingParams = AppSettings.instance.effect.fading.ShallowCopy();
		
		Messenger.AddListener<Mage.Effects.CyreDorFadingMode>("mg_uiRunFading", OnFading);
	}
	
	protected override void DoDestroy(){
		if(Messenger.eventTable.ContainsKey("mg_uiRunFading")){
			Messenger.RemoveListener<Mage.Effects.CyreDorFadingMode>("mg_uiRunFading", OnFading);
		}
	}
}
