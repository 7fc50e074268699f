/*
 * Places this object at a per-language local position, set first in DoInitAwake and updated on
 * each language change.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class PositionLangSwitcher : BaseLangSwitcher
{
    [Serializable]
    public class CyreDorUILangAndVector3Dictionary : SerializableDictionaryBase<CyreDorUILang, Vector3>
    {        
    }

    [Sirenix.OdinInspector.InfoBox("localPosition для активного языка. None - как значение поумолчанию.")]
    public CyreDorUILangAndVector3Dictionary localPositions;
   
    protected override void OnChangeLangUI(CyreDorUILang newLang)
    {
        // Languages without an entry use the default position chosen in DoInitAwake.
        transform.localPosition = localPositions.SafeGet(newLang, _defLocalPosition);
    }

   
    private Vector3 _defLocalPosition = Vector3.zero;

    protected override void DoInitAwake()
    {        
        // The none entry is preferred as the default. Without it, the default language's entry is
        // read with no fallback.
        if(localPositions.ContainsKey(CyreDorUILang.none))
        {
            _defLocalPosition = localPositions[CyreDorUILang.none];
        }
        else
        {
            _defLocalPosition = localPositions[AppState.instance.defaultLang];
        }
        
        transform.localPosition = localPositions.SafeGet(AppState.instance.currentLang, _defLocalPosition);       
    }
   
}
