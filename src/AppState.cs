using UnityEngine;

/// <summary>
/// The app's state for the whole run: the UI language, the views showing, the UI locks. Creating
/// it starts the multi-touch input.
/// </summary>
public class AppState : GlobalSingletonBehaviour<AppState> {

    private const string prefsKeyLang = AppConfig.prefixMageToolkit + "currentLang";

    private CyreDorUILang _currentLang = CyreDorUILang.none;

    /// <summary>
    /// The UI language: the one chosen before, else the system's when it is supported, else the
    /// default. Setting it stores the choice and broadcasts "CyreDorUIViewEvent.LangUI".
    /// </summary>
    public CyreDorUILang currentLang {
        get {
            if (_currentLang == CyreDorUILang.none) {
                var saved = PlayerPrefs.GetString(prefsKeyLang, string.Empty).ConvertToEnum(CyreDorUILang.none);
                var system = Application.systemLanguage.ToCyreDorUILang();
                _currentLang = saved != CyreDorUILang.none ? saved
                    : system != CyreDorUILang.none && AppSettings.instance.ui.supportedLang.SafeGet(system, false) ? system
                    : defaultLang;
            }
            return _currentLang;
        }
        set {
            if (value == currentLang) {
                return;
            }
            _currentLang = value;
            PlayerPrefs.SetString(prefsKeyLang, value.ConvertToString());
            PlayerPrefs.Save();
            Messenger.Broadcast<CyreDorUILang>("CyreDorUIViewEvent.LangUI", value);
        }
    }

    /// <summary>
    /// The language's code, as folders of language assets are named: "en", or "uni" for none.
    /// </summary>
    public string currentLangStr {
        get { return currentLang.ToISO639_1(); }
    }

    public CyreDorUILang defaultLang {
        get { return AppSettings.instance.ui.defaultLang; }
    }

    public CyreDorUIViewMode uiViewMode { get; set; }

    public bool isShowUIView {
        get { return uiViewMode != 0; }
    }

    public bool isShowParentalGate {
        get { return (uiViewMode & CyreDorUIViewMode.ParentalGateView) != 0; }
    }

    public bool isShowDummyView {
        get { return (uiViewMode & CyreDorUIViewMode.DummyView) != 0; }
    }

    /// <summary>
    /// While set, widgets refuse taps.
    /// </summary>
    public bool lockWidgets { get; set; }

    /// <summary>
    /// While set, scrolling lists stop.
    /// </summary>
    public bool breakScroll { get; set; }

    /// <summary>
    /// Shows the parental gate before grown-up actions.
    /// </summary>
    public IParentalGateService parentalGateSvc { get; } = new ParentalGateService();

    public CyreDorAspectRatio aspect {
        get { return MgCommonUtils.GetAspectRatio(Camera.main); }
    }

    /// <summary>
    /// The scene's container for UI views, named AppConfig.nameUIContainer.
    /// </summary>
    public GameObject uiContainer {
        get { return GameObject.Find(AppConfig.nameUIContainer); }
    }

    protected override void DoAwake() {
        gameObject.AddComponent<InputMT>();
    }
}
