/*
 * Holds project-wide settings as a ScriptableObject asset that is loaded once through a static
 * accessor, with a separate option set for each platform picked by whatever MgUnityHelper.platform
 * reports. The instance getter loads the asset from the Settings/ path named PrjSettings on first
 * use and caches it. activePlatformSettings looks up the current platform in a serialized
 * dictionary and hands _defaultSettings to that lookup. GetAssetNameToActivePlatform builds
 * platform- and store-specific asset names from the same lookup. The nested PrjPlatformSettings
 * stores a store choice plus package and debug toggles in serialized private fields, shown in the
 * inspector through Odin-attributed properties.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Unity serializes the private SerializeField members into the asset, while Odin attributes show
/// the properties that wrap them in the inspector.
/// </summary>
public class PrjSettings : ScriptableObject {

    /// <summary>
    /// Together with subPath and the ".asset" extension, these name the asset passed to the loader,
    /// so renaming the asset file means changing them too.
    /// </summary>
    private const string assetName = "PrjSettings";
    private const string subPath = "Settings/";
    /// <summary>
    /// Static cache shared by every caller of instance; it stays set for the lifetime of the loaded
    /// domain.
    /// </summary>
    private static PrjSettings _instance;    

    public static PrjSettings instance {
        get {
            // Any exception while loading is logged and replaced with a fresh in-memory
            // instance holding default values. That instance is never saved, and because _instance
            // is then non-null, loading is not retried.
            try {
                if (_instance == null) {
                    // Loads only while the cache is empty; once set, later calls return the cached
                    // object without touching resources again.
                    _instance = MgUnityHelper.CreateFromResources<PrjSettings>( subPath, assetName, ".asset");
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
                _instance = CreateInstance<PrjSettings>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The parameter shadows the assetName constant, so the argument is what gets used. The
    /// argument, platform string and store string are joined by underscores: "Icon" becomes "Icon_"
    /// + platform string + "_" + store string.
    /// </summary>
    public static string GetAssetNameToActivePlatform(string assetName) {
        // Goes through instance, so the first call here may trigger the asset load.
        var appStore = PrjSettings.instance.activePlatformSettings.appStore;
        return assetName+ "_"  + MgUnityHelper.platform.ConvertToString() + "_" + appStore.ConvertToString();
    }

    /// <summary>
    /// NonSerialized keeps this out of the asset, so the inspector always shows the initializer
    /// written in code.
    /// </summary>
    [NonSerialized]
    [ShowInInspector]
    [DisplayAsString]
    [PropertyOrder(0)]
    [Space(20)]
    string mtkVersion = "1.3.1";
    
    [ShowInInspector]
    [DisplayAsString]
    [PropertyOrder(2)]
    public CyreDorPlatform activeRuntimePlatform {
        get {
            return MgUnityHelper.platform;
        }
        // The empty setter discards assignments, so the inspector always displays the platform
        // MgUnityHelper reports.
        set { }
    }
    
    /// <summary>
    /// Backed by serialized _brand; the private setter lets only this class assign it from code.
    /// </summary>
    [ShowInInspector]
    [PropertyOrder(3)]
    public CyreDorBrand brand {
        get {
            return _brand;
        }
        private set {
            _brand = value;
        }
    }

    [ShowInInspector]
    [HideLabel]
    [PropertyOrder(4)]
    [TitleAttribute( "Platform dependency settings", horizontalLine: true)]
    [HideReferenceObjectPicker]
    public PrjPlatformSettings activePlatformSettings {
        get {
            // Read on every access, so a change in the reported platform changes which settings
            // object is returned without reloading the asset.
            var platform = MgUnityHelper.platform;
            // Keyed lookup into the serialized dictionary, with _defaultSettings passed as the
            // second argument; callers get whatever SafeGet returns for a platform with no entry.
            return _platformSettings.SafeGet(platform, _defaultSettings);
        }
        private set {
            var platform = MgUnityHelper.platform;
            // Stores the value only under the platform active at the moment of the call; other
            // platforms' entries are untouched.
            _platformSettings.SafeSet(platform, value);
        }
    }

    /// <summary>
    /// Gives Unity a concrete non-generic Serializable type, because it does not store a generic
    /// dictionary base directly as a field.
    /// </summary>
    [Serializable]
    public class PrjPlatformSettingsDictionary : SerializableDictionaryBase<CyreDorPlatform, PrjPlatformSettings> {

    }
    /// <summary>
    /// This default applies to newly created objects, including the in-memory fallback made when
    /// loading fails.
    /// </summary>
    [HideInInspector]
    [SerializeField]    
    CyreDorBrand _brand = CyreDorBrand.MAGE;
    /// <summary>
    /// Maps each platform to its own settings object; in this class it is read and written only
    /// through activePlatformSettings.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    PrjPlatformSettingsDictionary _platformSettings;
    /// <summary>
    /// Initialized inline so it is non-null even on a fresh object from CreateInstance, which has
    /// no serialized data.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    PrjPlatformSettings _defaultSettings = new PrjPlatformSettings();

    [Serializable]
    public class PrjPlatformSettings {
        /// <summary>
        /// MemberwiseClone copies every field, and the bool flags are copied by value, so toggles
        /// on the copy can change without affecting the original.
        /// </summary>
        public PrjPlatformSettings ShallowCopy() {
            return (PrjPlatformSettings)this.MemberwiseClone();
        }

        /// <summary>
        /// Has a public setter, unlike most toggles here, so code outside the class can change the
        /// store.
        /// </summary>
        [PropertyOrder(0)]
        [ShowInInspector]
        public CyreDorStore appStore {
            get {
                return _appStore;
            }
            set {
                _appStore = value;
            }
        }
        /// <summary>
        /// The private setter leaves outside code read-only access; the value normally comes from
        /// the serialized _usingPush.
        /// </summary>
        [ShowInInspector]
        [BoxGroup("Mage packages")]
        public bool usingPush {
            get {
                return _usingPush;
            }
            private set {
                _usingPush = value;
            }
        }
        [ShowInInspector]
        [PropertyTooltip("MAGE_ADS - On/off Ads")]
        [BoxGroup("Mage packages")]
        public bool usingAds {
            get {
                return _usingAds;
            }
            private set {
                _usingAds = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        public bool usingIAP {
            get {
                return _usingIAP;
            }
            private set {
                _usingIAP = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        public bool usingPlayMaker {
            get {
                return _usingPlayMaker;
            }
            private set {
                _usingPlayMaker = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        public bool usingAnima2d {
            get {
                return _usingAnima2d;
            }
            private set {
                _usingAnima2d = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        public bool usingUni2d {
            get {
                return _usingUni2d;
            }
            private set {
                _usingUni2d = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        public bool usingGalleryScreenshot {
            get {
                return _usingGalleryScreenshot;
            }
            private set {
                _usingGalleryScreenshot = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        [LabelText("using FireBase Analytics")]
        public bool usingFBA {
            // Like usingFBDL and usingYAM, this flag has a public setter, so other code can switch
            // it on or off.
            get {
                return _usingFBA;
            }
            set {
                _usingFBA = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        [LabelText("using FireBase Dynamic Links")]
        public bool usingFBDL {
            get {
                return _usingFBDL;
            }
            set {
                _usingFBDL = value;
            }
        }

        [ShowInInspector]
        [BoxGroup("3rd party packages", Order = 1)]
        [LabelText("using AppMetrika")]
        public bool usingYAM {
            // Reads and writes _usingYAP; the inspector label comes from LabelText, not from the
            // property or field name.
            get {
                return _usingYAP;
            }
            set {
                _usingYAP = value;
            }
        }

        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [PropertyTooltip("MAGE_DEBUG - расширенный вывод сообщений в консоль")]
        public bool mageDebug {
            get {
                return _mageDebug;
            }
            private set {
                _mageDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [LabelText("IAP Debug")]
        [PropertyTooltip("MAGE_IAP_DEBUG - тестовый режим для проверки IAP")]
        public bool iapDebug {
            get {
                return _iapDebug;
            }
            private set {
                _iapDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [PropertyTooltip("MAGE_PUSH_DEBUG - тестовый режим для проверки push notification")]
        public bool pushDebug {
            get {
                return _pushDebug;
            }
            private set {
                _pushDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [PropertyTooltip("MAGE_FS_DEBUG - тестовый режим для проверки file starage")]
        public bool fileStorageDebug {
            get {
                return _fileStorageDebug;
            }
            private set {
                _fileStorageDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [LabelText("TV Debug")]
        [PropertyTooltip("MAGE_TV_DEBUG - test mode for TV")]
        public bool tvDebug {
            get {
                return _tvDebug;
            }
            private set {
                _tvDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [PropertyTooltip("MAGE_PREFS_DEBUG - test mode for local prefs")]
        public bool prefsDebug {
            get {
                return _prefsDebug;
            }
            private set {
                _prefsDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [PropertyTooltip( "Log analytics. Works only in debug build") ]
        public bool analyticsDebug
        {
            get {
                return _analyticsDebug;
            }
            private set {
                _analyticsDebug = value;
            }
        }
        [ShowInInspector]
        [BoxGroup("Debug settings", Order = 2)]
        [PropertyTooltip( "Test tools for cross promo" )]
        public bool crossPromoDebug
        {
            get {
                return _cpDebug;
            }
            private set {
                _cpDebug = value;
            }
        }

        [HideInInspector]
        [SerializeField]
        CyreDorStore _appStore = CyreDorStore.std;
        [SerializeField]
        [HideInInspector]
        bool _usingPush;
        [SerializeField]
        [HideInInspector]
        bool _usingAds;
        [SerializeField]
        [HideInInspector]
        bool _usingIAP;
        [SerializeField]
        [HideInInspector]
        bool _usingPlayMaker;
        [SerializeField]
        [HideInInspector]
        bool _usingAnima2d;
        [HideInInspector]
        [SerializeField]
        bool _usingUni2d;
        [HideInInspector]
        [SerializeField]
        bool _usingGalleryScreenshot;
        [SerializeField]
        [HideInInspector]
        bool _usingFBA;
        [HideInInspector]
        [SerializeField]
        bool _usingFBDL;
        [HideInInspector]
        [SerializeField]
        bool _usingYAP;
        [SerializeField]
        [HideInInspector]
        bool _mageDebug;
        [HideInInspector]
        [SerializeField]
        bool _iapDebug;
        [HideInInspector]
        [SerializeField]
        bool _pushDebug;
        [SerializeField]
        [HideInInspector]
        bool _fileStorageDebug;
        [SerializeField]
        [HideInInspector]
        bool _tvDebug;
        [SerializeField]
        [HideInInspector]
        bool _prefsDebug;
        [SerializeField]
        [HideInInspector]
        bool _analyticsDebug;
        [SerializeField]
        [HideInInspector]
        bool _cpDebug;

    }
}
