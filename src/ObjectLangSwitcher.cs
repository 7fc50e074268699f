/*
 * Shows at most one mapped object for the UI language. On each language change it hides every
 * object in the dictionary, then activates the one for the chosen language or a fallback.
 */
using System;

using UnityEngine;

public class ObjectLangSwitcher : BaseLangSwitcher
{
    [Serializable]
    public class CyreDorUILangAndGameObjectDictionary : SerializableDictionaryBase<CyreDorUILang, GameObject>
    {		
    }

    [Sirenix.OdinInspector.InfoBox("словарь локализации объектов")]
    public CyreDorUILangAndGameObjectDictionary langObjects;

    [Tooltip("Использовать режим uni выбора объекта (язык none в langObject) для языков с неполной локализацией")]
    public bool uniMode;

    private CyreDorUILang _curentLang;

    protected override void OnChangeLangUI(CyreDorUILang newLang)
    {
        if (langObjects == null)
        {
            return;
        }

        // A repeat call for the same language is skipped, except for none, which is always
        // processed.
        if (_curentLang == newLang && newLang != CyreDorUILang.none)
        {
            return;
        }

        if (uniMode)
        {
            // In uni mode an unmapped language falls back to the none entry; otherwise it falls
            // back to the app's default language.
            _curentLang =  langObjects.ContainsKey (newLang) ? newLang : CyreDorUILang.none;
        } 
        else
        {
            _curentLang =  langObjects.ContainsKey (newLang) ? newLang : AppSettings.instance.ui.defaultLang;
        }
            

        foreach (var item in langObjects.Keys)
        {
            if(langObjects[item] == null)
                continue;
            
            langObjects[item].SetActive(false);          
        }

        if (langObjects.ContainsKey (_curentLang))
        {
            if (langObjects[_curentLang] != null)
            {
                langObjects [_curentLang].SetActive (true);                   
            }
        }
        else
        //for incomplete descriptions for languages
        {
            // Reached when even the default language has no entry. The none entry is shown if
            // present; without it, every object stays hidden.
            if (langObjects.ContainsKey (CyreDorUILang.none) && langObjects [CyreDorUILang.none] != null)
            {
                langObjects [CyreDorUILang.none].SetActive (true);                  
            }
        }


    }

}
