/*
 * Defines the settings ScriptableObject and its lazily loaded singleton. The instance getter loads
 * the asset from Resources under the Settings/ subfolder, using a name that PrjSettings adjusts
 * for the active platform. If that load throws, it falls back to a new in-memory instance. The
 * scene, ui, effect and appInfo sections are serialized fields shown in tabbed inspector groups.
 */
using Mage;
using Mage.Effects;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = assetName, menuName = "Mage/AppSettings")]
public partial class AppSettings : ScriptableObject
{
    #region URI paths
    private const string appConfigFolderPath = "Assets/AppConfig/";
    private const string assetName           = "AppSettings";
    private const string subPath             = "Settings/";
    #endregion URI paths

    private const string bundleVersionPattern = "^([\\d\\.]+)$";

    /// <summary>
    /// Cached singleton; while it stays null, each access tries the load again.
    /// </summary>
    private static AppSettings _instance;
    private PrjSettings.PrjPlatformSettings _prjActivePlatformSettings;

    private static string assetNameSuffix
    {
        get { return PrjSettings.GetAssetNameToActivePlatform(string.Empty); }
    }


    /// <summary>
    /// Platform-specific name that instance loads from Resources, derived from assetName, which
    /// also names assets created from the menu.
    /// </summary>
    public static string assetFullName
    {
        get { return PrjSettings.GetAssetNameToActivePlatform(assetName); }
    }

    public static AppSettings instance
    {
        get
        {
            try
            {
                // Unity's overloaded == also treats a destroyed object as null, so a destroyed
                // instance is loaded again.
                if (_instance == null)
                {
                    _instance = MgUnityHelper.CreateFromResources<AppSettings>(subPath, assetFullName);
                }
            }
            catch
            {
                // The fallback instance is stored in _instance, so later reads reuse it instead of
                // retrying the load.
                _instance = ScriptableObject.CreateInstance<AppSettings>();
            }
            return _instance;
        }
    }

#region *** Active Runtime Platforms ***
    [ShowInInspector, PropertySpace(12, 0), PropertyOrder(100)]
    [Title("Active Runtime Platform", null, TitleAlignments.Left, true, true)]
    public CyreDorPlatform activePlatform
    {
        get
        {

            return MgUnityHelper.platform;
        }
    }
#endregion Active Runtime Platforms

#region partial field from AppSettings
    [TabGroup("TabGroup", "Scene")]
    [HideLabel]
    [Tooltip("Параметры конфигурации сцен")]
    [Header("Конфигурация сцен")]
    public SceneSettings scene;

    [TabGroup("TabGroup", "UI")]
    [PropertyOrder(30)]
    [Header("Параметры UI: язык, Resources, UIView")]
    [Space(20)]
    [LabelText("UI")]
    [SerializeField]
    public UISettings ui;

    [Header("Параметры Effects: fading")]
    [Space(20)]
    [TabGroup("TabGroup", "UI")]
    [PropertyOrder(31)]
    public EffectSettings effect;

    [ShowInInspector]
    [SerializeField]
    [TabGroup("TabGroup", "App Info")]
    [HideLabel]
    [Space(16)]
    [Header("Параметры Application")]
    [HideReferenceObjectPicker]
    public AppInformation appInfo = new AppInformation();
#endregion partial field from AppSettings
}
