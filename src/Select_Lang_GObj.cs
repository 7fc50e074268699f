/*
 * Shows only the child object for the current UI language (ru, en or zh), at Awake and whenever
 * "CyreDorUIViewEvent.LangUI" is broadcast. The listener is removed on destroy.
 */
using UnityEngine;

public class Select_Lang_GObj : MonoBehaviour {
    public GameObject ruGO;
    public GameObject enGO;
    public GameObject chGO;

    void Awake()
    {
        OnChangeLangUI( GlobalSingletonBehaviour<AppState>.instance.currentLang );
        Messenger.AddListener<CyreDorUILang>( "CyreDorUIViewEvent.LangUI", OnChangeLangUI );
    }

    void OnChangeLangUI(CyreDorUILang lang)
    {
        bool isRu = (lang == CyreDorUILang.ru);
        bool isEn = (lang == CyreDorUILang.en);
        bool isCh = (lang == CyreDorUILang.zh);       

        // All three are hidden first, so any other language leaves none of them visible.
        ruGO.SetActive( false );
        enGO.SetActive( false );
        chGO.SetActive( false );
        
        if (isRu) ruGO.SetActive( true );
        if (isEn) enGO.SetActive( true );
        if (isCh) chGO.SetActive( true );  
    }

    void OnDestroy()
    {
        if ( Messenger.eventTable.ContainsKey( "CyreDorUIViewEvent.LangUI" ) ) 
        {
            Messenger.RemoveListener<CyreDorUILang>( "CyreDorUIViewEvent.LangUI", OnChangeLangUI );
        }
    }
}
