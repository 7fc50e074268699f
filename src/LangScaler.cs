/*
 * Sets the object's local scale from a per-language table at awake and on each language change. A
 * language missing from the table falls back to the none entry, or to the default language's entry
 * when there is no none entry.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class LangScaler : BaseLangSwitcher
{

    [Serializable]
    public class CyreDorUILangAndVector3Dictionary : SerializableDictionaryBase<CyreDorUILang, Vector3>
    {
    } 

    [InfoBox( "localPosition для активного языка. None - как значение поумолчанию.", InfoMessageType.Info)]
    public CyreDorUILangAndVector3Dictionary data;
	
    Vector3 _defScale;
	
    protected override void DoInitAwake()
    {         
        // Without a none entry, the app's default language must be a key in data.
        if (data.ContainsKey(CyreDorUILang.none)) _defScale = data[CyreDorUILang.none];
        else _defScale = data[GlobalSingletonBehaviour<AppState>.instance.defaultLang];
        
	    transform.localScale = data.SafeGet(GlobalSingletonBehaviour<AppState>.instance.currentLang, _defScale);    
	    

    }	

    protected override void OnChangeLangUI(CyreDorUILang newLang)
    {
		transform.localScale = data.SafeGet(newLang, _defScale);     
    }
}
