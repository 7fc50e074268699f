using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Mage;
using Mage.Effects;

[DisallowMultipleComponent]
public class InfoButton : ButtonWidget {

  [Serializable]
  public class InfoButtonSettings {

    [Serializable] // hack for dictionary serialization
    public class CyreDorUILangAndStringDictionary : SerializableDictionaryBase<CyreDorUILang, string> { }

    [ShowInInspector]
    [ShowIf("customInfoUIView", true)]
    [PropertyOrder(3)]
    public CyreDorUILangAndStringDictionary UriPrefabs {
      get {
        if (_uriPrefabs == null || _uriPrefabs.Count < 1) {
          _uriPrefabs = new CyreDorUILangAndStringDictionary {
            { CyreDorUILang.en, "UI/InfoUIViewControl" },
            { CyreDorUILang.ru, "UI/InfoUIViewControl" }
          };
        }
        return _uriPrefabs;
      }
      set {
        _uriPrefabs = value;
      }
    }

    [PropertyOrder(10)]
    [SerializeField]
    private CyreDorUILangAndStringDictionary _uriPrefabs;

    [PropertyOrder(1)]
    public bool customInfoUIView = true;
    [PropertyOrder(2)]
    [ShowIf("customInfoUIView", true)]
    [InfoBox("Необходимо сбрасывать значение флага infoUIViewMode при закрытии infoUIView, например скриптом CloseUIView", InfoMessageType.Warning, null)]
    public CyreDorUIViewMode infoUIViewMode = CyreDorUIViewMode.InfoView;

    [PropertyOrder(4)]
    public GameObject parentUIView = null;

    [PropertyOrder(5)]
    public float fadingOutTime = 0.5f;

    [PropertyOrder(6)]
    public float fadingInTime = 0.5f;

  } // end class InfoButtonSettings

#if !UNITY_4_7
  [HideLabel]
  [PropertyOrder(15)]
  [TabGroup("Action")]
  [Title("Настройки InfoView")]
  public InfoButtonSettings infoSettings = null;
#endif

  bool CreateUIView(GameObject parentUIView) {
    string resourceURI = infoSettings.UriPrefabs.SafeGetByDefKey(
      GlobalSingletonBehaviour<AppState>.instance.currentLang, AppSettings.instance.ui.defaultLang);

    // for portrait layout
    if (Screen.width < Screen.height) {
      resourceURI += "_P";
    }

    GameObject prefab = Resources.Load(resourceURI) as GameObject;
    if (prefab == null) {
      return false;
    }

    GameObject infoUIView = Instantiate(prefab);
    GlobalSingletonBehaviour<AppState>.instance.uiViewMode |= infoSettings.infoUIViewMode;
    infoUIView.name = prefab.name;

    if (parentUIView) {
      infoUIView.transform.parent = parentUIView.transform;
      infoUIView.transform.localPosition = prefab.transform.localPosition;
      infoUIView.transform.localScale = prefab.transform.localScale;
    }

    return true;
  }

  [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0051:Удалите неиспользуемые закрытые члены", Justification = "<Ожидание>")]
  protected void OnAction() {
    MgScreenFaderController.Run(CyreDorFadingMode.OutContinued, infoSettings.fadingOutTime);

    StartCoroutine(MgCoroutineHelper.WaitThenCallback(infoSettings.fadingOutTime + 0.25f, () => {
      if (infoSettings.customInfoUIView) {
        CreateUIView(infoSettings.parentUIView);
      } else {
        if (Messenger.eventTable.ContainsKey("mg_cpCreateUIView")) {
          Messenger.Broadcast<GameObject>("mg_cpCreateUIView", infoSettings.parentUIView);
        }
      }

      MgScreenFaderController.Run(CyreDorFadingMode.In, infoSettings.fadingInTime);
    }));
  }

  protected override void DoStart() {
    // check infoSettings.parentUIView
    if (infoSettings.parentUIView == null) {
      GameObject container = GlobalSingletonBehaviour<AppState>.instance.uiContainer;
      if (container) {
        infoSettings.parentUIView = container;
      }
    }
  }

  protected override bool DoBreakTouch() {
    return !widgetSettings.canExecute || GlobalSingletonBehaviour<AppState>.instance.isShowUIView ||
      GlobalSingletonBehaviour<AppState>.instance.lockWidgets;
  }

  // must be overrided on child that implements an ButtonWidget
  protected override void DoTouch() {
    if (widgetSettings.parentalGate) {
      GlobalSingletonBehaviour<AppState>.instance.parentalGateSvc.
        CreateUIView(p => { OnAction(); }, r => { });
    } else {
      OnAction();
    }
  }
}
