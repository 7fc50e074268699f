/*
 * Toggles renderers per language instead of activating objects. Renderers in the first map are on
 * only for their own language, and those in the second are off only for theirs. DoInitAwake caches
 * the Renderer of each mapped object once, and OnChangeLangUI then flips the enabled flags on the
 * cached ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RendererLangSwitcher : BaseLangSwitcher {

    [Serializable]
    public class CyreDorUILangAndGameObjectDictionary : SerializableDictionaryBase<CyreDorUILang, GameObject>
    {		
    }
    
    /// <summary>
    /// Built in DoInitAwake. Entries with a null object or no Renderer are left out, so those
    /// languages are never toggled.
    /// </summary>
    [NonSerialized]
    private Dictionary<CyreDorUILang, Renderer> _activateRenderers = new Dictionary<CyreDorUILang, Renderer>();
    [NonSerialized]
    private Dictionary<CyreDorUILang, Renderer> _deactivateRenderers = new Dictionary<CyreDorUILang, Renderer>();

    [Sirenix.OdinInspector.InfoBox("Словарь объектов из которого рендерится объект для активного языка", Sirenix.OdinInspector.InfoMessageType.None)]
    public CyreDorUILangAndGameObjectDictionary activateRendererCurrLang;
    [Sirenix.OdinInspector.InfoBox("Словарь объектов из которого рендерятся объекты для неактивных языков", Sirenix.OdinInspector.InfoMessageType.None)]
    public CyreDorUILangAndGameObjectDictionary deactivateRendererCurrLang;



    protected override void OnChangeLangUI(CyreDorUILang newLang)
    {
        foreach (var item in _activateRenderers)
        {
            // For a new language L, L's renderer is enabled and every other one in this map is
            // disabled; the next loop does the inverse.
            item.Value.enabled = (item.Key == newLang) ? true : false;
        }

        foreach (var item in _deactivateRenderers)
        {
            item.Value.enabled = (item.Key == newLang) ? false : true;
        }
    }

    protected override void DoInitAwake()
    {
        if(activateRendererCurrLang != null)
        {
            foreach (var item in activateRendererCurrLang)
            {
                if(item.Value != null)
                {
                    Renderer r = item.Value.GetComponent<Renderer>();
                    if(r != null)
                    {
                        // Keys come from a dictionary, so each is added only once.
                        _activateRenderers.Add(item.Key, r);
                    }
                }
            }
        }

        if (deactivateRendererCurrLang != null)
        {
            foreach (var item in deactivateRendererCurrLang)
            {
                if (item.Value != null)
                {
                    Renderer r = item.Value.GetComponent<Renderer>();
                    if (r != null)
                    {
                        _deactivateRenderers.Add(item.Key, r);
                    }
                }
            }
        }
    }


}
