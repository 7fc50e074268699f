/*
 * Holds the application's identity settings for several editions (free, freemium, paid), with most
 * values stored in dictionaries keyed by CyreDorType. Reads and writes go to the entry for the one
 * selected _activeAppType. Most accessors create or refill a missing dictionary on first use, so a
 * new or partly serialized instance can still answer. Bundle identifiers join a per-edition prefix
 * and short id with a dot, or end in ".*" when no short id exists. The full-version and
 * lite-version ids, URL schemes and store URI are all built from them, and version strings pass
 * through MgCommonUtils to get a Version and numeric codes.
 */
using Mage;
using Mage.Effects;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

public partial class AppSettings : ScriptableObject
{
    [Serializable]
    public class AppInformation
    {
        /// <summary>
        /// Product names per edition, hidden in the inspector so they are edited through
        /// productName, one edition at a time.
        /// </summary>
        [HideInInspector, SerializeField] 
        private CyreDorTypesAndStringDictionary _productNames;
        
        [ShowInInspector] 
        public string companyName { get {return "zenvalor";} }

        [ShowInInspector] 
        public string productName
        {
            get
            {
                // Created on demand so the property still works when the serialized field is null.
                if (_productNames == null)
                {
                    _productNames = new CyreDorTypesAndStringDictionary();
                }
                // Reads only the active edition's entry, asking SafeGet with a placeholder default
                // for an edition that has no name yet.
                return _productNames.SafeGet(_activeAppType, "dummy");
            }
            set
            {
                if (_productNames == null)
                {
                    _productNames = new CyreDorTypesAndStringDictionary();
                }
                // Writes only the active edition's entry, so switching _activeAppType shows a
                // different, independently stored name.
                _productNames.SafeSet(_activeAppType, value);
            }
        }

        [HideInInspector, SerializeField] 
        private CyreDorType _activeAppType = CyreDorType.paid;
        [ShowInInspector, PropertySpace(10)]
        public CyreDorType activeAppType
        { 
            get { return _activeAppType; }
            private set
            {
                var prev = _activeAppType;
                _activeAppType = value;
            }
        }

         /// <summary>
         /// Shared by assetBundleCode and the bundleVersion setter, so both parse version strings
         /// the same way.
         /// </summary>
         private Version GetVersion(string ver)
        {
            return MgCommonUtils.GetAppVersion(ver);
        }

        private int GetBundleCode(Version version)
        {
            return MgCommonUtils.GetAppBundleCode(version);
        }

        /// <summary>
        /// Derived, not stored: takes the active edition's version string, parses it to a Version,
        /// then turns it into an integer through MgCommonUtils.GetAssetBundleCode.
        /// </summary>
        public int assetBundleCode
        {
            get
            {
                if (_bundleVersions == null)
                {
                    _bundleVersions = new CyreDorTypesAndStringDictionary();
                }
                string verStr = _bundleVersions.SafeGet(_activeAppType, "1.0.0.0");
                Version ver = GetVersion(verStr);
                return MgCommonUtils.GetAssetBundleCode(ver);
            }
        }

        /// <summary>
        /// Per-edition version strings, written in four-part form by the bundleVersion setter.
        /// </summary>
        [HideInInspector, SerializeField]
        private CyreDorTypesAndStringDictionary _bundleVersions;
        [ShowInInspector]
        public string bundleVersion
        {
            get
            {
                if (_bundleVersions == null)
                {
                    _bundleVersions = new CyreDorTypesAndStringDictionary();
                }
                return _bundleVersions.SafeGet(_activeAppType, "1.0.0.0");
            }
            private set
            {
                if (_bundleVersions == null)
                {
                    _bundleVersions = new CyreDorTypesAndStringDictionary();
                }
                // ToString(4) writes all four fields, so the Version from GetVersion must define
                // all four; System.Version throws ArgumentException when asked for more fields
                // than it has.
                string ver = GetVersion(value).ToString(4);
                _bundleVersions.SafeSet(_activeAppType, ver);
            }
        }

        /// <summary>
        /// Stores newVersion for the active edition through the bundleVersion setter, so it is
        /// parsed and saved in four-part form.
        /// </summary>
        public void UpdateBuildVersion(string newVersion, bool updatePlayerSetings = true)
        {
            bundleVersion = newVersion;
        }

		[SerializeField, HideInInspector] 
		private bool _prerenderedIcon = true;

        [ShowInInspector]
        [Title("", null, TitleAlignments.Left, true, true, HorizontalLine = true)]
		public bool prerenderedIcon 
        {
            get { return _prerenderedIcon; }
            private set { _prerenderedIcon = value; }
        }

    #region Application BundleIdentifier
        /// <summary>
        /// Replaces the whole dictionary with a placeholder-based id for each of the three
        /// editions, built from that edition's ConvertToString text; the short-id helpers below
        /// call it when the dictionary is null or empty.
        /// </summary>
        private void __InitShortBundlesId()
        {
            _shortBundleIds = new CyreDorTypesAndStringDictionary() 
            { 
                { CyreDorType.freemium, "dummy" + CyreDorType.freemium.ConvertToString() },
                { CyreDorType.paid,  "dummy" + CyreDorType.paid.ConvertToString() },
                { CyreDorType.free,  "dummy" + CyreDorType.free.ConvertToString() }
            };
        }

        /// <summary>
        /// Short suffixes per edition, appended after the prefix to form a bundle identifier.
        /// </summary>
        [HideInInspector, SerializeField] 
        private CyreDorTypesAndStringDictionary _shortBundleIds;

        [Title("", null, TitleAlignments.Left, true, true, HorizontalLine = true)]
        [ShowInInspector] 
        public string shortBundleId
        {
            // Uses the indexer rather than SafeGet, so the active edition must already have an
            // entry.
            get { return _shortBundleIds[_activeAppType]; }
            private set { _shortBundleIds[_activeAppType] = value; }
        }

        /// <summary>
        /// Per-edition bundle-id prefixes; every accessor below indexes it directly, so the
        /// requested edition must have an entry.
        /// </summary>
        [HideInInspector, SerializeField] 
        private CyreDorTypesAndStringDictionary _prefixBundleId;

        [ShowInInspector] 
        public string prefixBundleId
        {
            get {return _prefixBundleId[activeAppType];}
            private set {_prefixBundleId[activeAppType] = value;}
        }

        /// <summary>
        /// Looks up the prefix for any edition, not just the active one; GetBundleIdentifier relies
        /// on it.
        /// </summary>
        public string GetPrefixBundleId(CyreDorType appType)
        {
            return _prefixBundleId[appType];
        }

        /// <summary>
        /// Uses the invariant culture so the lower-cased result does not depend on the device
        /// locale.
        /// </summary>
        public string GetLowerInvariantPrefixBundleId()
        {
            return _prefixBundleId[activeAppType].ToLowerInvariant();
        }

        [Title("Application Bundle Identifier:", null, TitleAlignments.Left, true, true, HorizontalLine = true)]
        [ShowInInspector]
        [BoxGroup("ApplicationInfo")]
        [PropertyTooltip("!C BundleIdentifier = prefixBundleId + shortBundleId")]
        public string bundleIdentifier
        {
            get
            {
                // Joins the prefix and short id with a dot, or uses a wildcard when the short id
                // is empty; for example prefix com.x with short id game gives com.x.game, and with
                // an empty short id gives com.x.*.
                string ret = this.shortBundleId;
                ret = string.IsNullOrEmpty(ret) 
                    ? prefixBundleId + ".*"
                    : prefixBundleId + "." + ret;
                return ret;
            }
        }
        
        [HideInInspector, SerializeField]
        private string _appTag;

        [Title("Application tag", null, TitleAlignments.Left, true, true)]
        [BoxGroup("ApplicationInfo")]
        [ShowInInspector]
        public string appTag
        {
            get { return _appTag; }
            private set { _appTag = value; }
        }

        public void UpdateAppTag(string tag)
        {
            // Write-once: an empty tag is ignored and a tag that is already set is never replaced,
            // so the first non-empty call wins.
            if (string.IsNullOrEmpty(tag) || !string.IsNullOrEmpty(_appTag)) return;
            _appTag = tag;
        }

        // Get Bundle Identifier by AppType
        public string GetBundleIdentifier(CyreDorType appType)
        {
            // Uses the same joining rule as bundleIdentifier, but for any edition; with no short
            // ids at all, or none for appType, the result ends in ".*", and SafeGet's empty
            // default sends a missing entry to that wildcard branch.
            if (_shortBundleIds.IsNullOrEmpty())
            {
                return GetPrefixBundleId(appType) + ".*";
            }
            string shortBundleId = _shortBundleIds.SafeGet(appType, string.Empty);
            if (!string.IsNullOrEmpty(shortBundleId))
            {
                return GetPrefixBundleId(appType) + "." + shortBundleId;
            }
            else
            {
                return GetPrefixBundleId(appType) + ".*";
            }
        }

        [HideInInspector, SerializeField]
        private CyreDorTypesAndStringDictionary _appIds;

        [BoxGroup("ApplicationInfo")]
        [Title("Application ID:", null, TitleAlignments.Left, true, true)]
        [PropertyTooltip("App ID приложения используется при поиске в AppStore, etc")]
        [ShowInInspector] 
        public string appId
        {
            // Mirrors bundleIdentifier for the active edition; the empty setter turns any
            // assignment into a no-op.
            get {return this.bundleIdentifier;}
            private set {}
        }

        /// <summary>
        /// The URL scheme is the app id, which is the active edition's full bundle identifier.
        /// </summary>
        public string appUrlScheme {
			get {return this.appId;}
		}

        [NonSerialized]
        private string _activeAppTypeStr;
        public string activeAppTypeStr
        {
            get
            {
                // Cached on first read and not cleared when _activeAppType changes; because the
                // field is NonSerialized, the cache starts empty on each load.
                if (string.IsNullOrEmpty(_activeAppTypeStr))
                {
                    _activeAppTypeStr = _activeAppType.ConvertToString();
                }
                return _activeAppTypeStr;
            }
        }

		// Properties full & lite 
		[HideInInspector, SerializeField]
		private bool _usingLiteFullModel = true;
        [LabelText("Using Lite-Full Model")]
        [Title("", null, TitleAlignments.Left, true, true, HorizontalLine = true)]
        [ShowInInspector]
        public bool usingLiteFullModel
        { 
            get { return _usingLiteFullModel; }
            private set { _usingLiteFullModel = value; }
        }

        [PropertyTooltip("Используется в Lite версии: GetFullVersion, etc.!")]
        [InfoBox("App ID полной версии приложения!", InfoMessageType.Warning)]
        [ShowInInspector]
        [ShowIf("usingLiteFullModel", true)]
        public string fullVersionAppId
        {
            get
            { 
                // Picks paid whenever the lite-full model is on or the active edition is not
                // freemium; only freemium with the model off points to its own identifier.
                if (usingLiteFullModel || activeAppType != CyreDorType.freemium)
			    {
                    return GetBundleIdentifier(CyreDorType.paid);
			    }
			    else
			    {
			        return GetBundleIdentifier(CyreDorType.freemium);
			    }
            }
            private set {}
        }

        [InfoBox("App ID лайт версии приложения!", InfoMessageType.Warning)]
        [ShowIf("usingLiteFullModel", true)]
        [ShowInInspector]
        public string liteVersionAppId
        { 
            get
            {
                // Uses the free edition unless the active edition is freemium, which then serves
                // as its own lite version; usingLiteFullModel is not read here.
                if (activeAppType != CyreDorType.freemium)
			    {
			        return GetBundleIdentifier(CyreDorType.free);
			    }
			    else
			    {
			        return GetBundleIdentifier(CyreDorType.freemium);
			    }
            }
            private set {}
        }

        public string GetFullVersionUri()
        {
            string url = string.Empty; 
            // Always uses the paid edition's identifier, whatever the active edition or the
            // lite-full model setting.
            url = MgCommonUtils.GetAppStoreUriWithoutRef(GetBundleIdentifier(CyreDorType.paid));
            return url;
        }

        [NonSerialized]
        private string _fullVersionAppUrlScheme = string.Empty;
        public string fullVersionAppUrlScheme 
        { 
            get 
            {
                // Caches fullVersionAppId on first read; the cache is NonSerialized and is not
                // cleared if the edition or model changes afterwards.
                if (string.IsNullOrEmpty(_fullVersionAppUrlScheme))
                {
                    _fullVersionAppUrlScheme = this.fullVersionAppId;
                }
                return _fullVersionAppUrlScheme;
            }
        }

        public string GetFullVersionAppUrl()
        {
            return this.fullVersionAppUrlScheme;
        }


        public string fullVersionShortBundleId
        { 
            get
            {
                // A null or empty dictionary is refilled with placeholder ids before indexing, as
                // in the other short-id helpers below.
                if (_shortBundleIds.IsNullOrEmpty())
                {
                    __InitShortBundlesId();
                }
                string fShort;
                // Freemium under the lite-full model is its own full version; every other
                // combination returns the paid short id.
                if (_usingLiteFullModel && _activeAppType == CyreDorType.freemium)
			    {
			        fShort = _shortBundleIds[CyreDorType.freemium];
			    }
			    else
			    {
			        fShort = _shortBundleIds[CyreDorType.paid];
			    }
                return fShort;
            }
        }

        public string liteVersionShortBundleId
        {
            get
            {
                if (_shortBundleIds.IsNullOrEmpty())
                {
                    __InitShortBundlesId();
                }
                return _shortBundleIds[CyreDorType.free];
            }
        }

        private string GetShortBundleId(CyreDorType appType)
        {
            if (_shortBundleIds.IsNullOrEmpty())
            {
                __InitShortBundlesId();
            }
            return _shortBundleIds[appType];
        }

        /// <summary>
        /// Returns true when shortBundleId equals any of the free, freemium or paid entries,
        /// compared ordinally and case-sensitively by string ==.
        /// </summary>
        public bool IsCurrentAppProduct(string shortBundleId)
        {
            if (_shortBundleIds.IsNullOrEmpty())
            {
                __InitShortBundlesId();
            }
            if (_shortBundleIds[CyreDorType.free] == shortBundleId)
            {
                return true;
            }
            else if (_shortBundleIds[CyreDorType.freemium] == shortBundleId)
            {
                return true;
            }
            else if (_shortBundleIds[CyreDorType.paid] == shortBundleId)
            {
                return true;
            }
            return false;
        }
    #endregion Application BundleIdentifier

        /// <summary>
        /// Always true, so the ShowIf conditions on the Google and APK-expansion fields always show
        /// them.
        /// </summary>
        public bool isAndroid
        {
            get 
            {
                return true;
            }
        }

		// Properties google project number & google public key
        [ShowInInspector] 
        [ShowIf("isAndroid", true)] 
        [PropertyTooltip("Project number from the Google cloud service")] 
        [DisableInPlayMode, DisableInEditorMode]
        public string googleProjectNumber
        { 
            get { return _googleProjectNumber[_activeAppType]; }
            private set { _googleProjectNumber[_activeAppType] = value; }
        }

        /// <summary>
        /// Per-edition Google values; both getters index directly, so this dictionary and
        /// _googlePublicKey must exist and hold the active edition.
        /// </summary>
        [HideInInspector, SerializeField] 
        private CyreDorTypesAndStringDictionary _googleProjectNumber;

        [ShowInInspector] 
        [ShowIf("isAndroid", true)]
        [DisableInPlayMode, DisableInEditorMode] 
        [PropertyTooltip("public key from the Android developer portal")]
        public string googlePublicKey
        { 
            get { return _googlePublicKey[_activeAppType]; }
            private set { _googlePublicKey[_activeAppType] = value; }
        }

        [SerializeField, HideInInspector] 
        private CyreDorTypesAndStringDictionary _googlePublicKey;

		// !C FOR APK EXPANSION
        [HideInInspector, SerializeField] 
        private CyreDorTypeAndBoolDictionary _splitBinary;

        [Title("APK Expansion", null, TitleAlignments.Left, true, true)]
        [ShowInInspector] 
        [ShowIf("isAndroid", true)]
        public bool splitBinary
        {
            get
            {
                // A null or empty dictionary is replaced by one seeded through
                // DefValueForEnumKey(false) on the next read or write, and SafeGet also defaults
                // to false.
                if (_splitBinary.IsNullOrEmpty()) 
                {
                    _splitBinary = (CyreDorTypeAndBoolDictionary)new CyreDorTypeAndBoolDictionary().DefValueForEnumKey(false);
                }
                return _splitBinary.SafeGet(_activeAppType, false);
            }
            private set
            {
                if (_splitBinary.IsNullOrEmpty()) 
                {
                    _splitBinary = (CyreDorTypeAndBoolDictionary)new CyreDorTypeAndBoolDictionary().DefValueForEnumKey(false);
                }
                _splitBinary.SafeSet(_activeAppType, value);
            }
        }

        /// <summary>
        /// Concrete non-generic subclasses give Unity's serializer fixed types for these
        /// dictionaries, since it does not serialize open generic classes directly.
        /// </summary>
        [Serializable] public class CyreDorTypesAndStringDictionary : SerializableDictionaryBase<CyreDorType, string> {}
        [Serializable] public class CyreDorTypeAndBoolDictionary : SerializableDictionaryBase<CyreDorType, bool> {}
    }
}
