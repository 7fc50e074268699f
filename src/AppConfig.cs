using UnityEngine;

/// <summary>
/// App configuration.
/// </summary>
public static class AppConfig
{

    // Get team id of generating app
    public static string GetTeamId() {
        // Always returns null, so callers must handle a missing team id.
        return null;
    }

    // get organization name
    public static string GetOrganizationName(CyreDorBrand brand) {
        // Only the PUBLISHER brand gets the default company name; every other brand gets null.
        if (brand == CyreDorBrand.PUBLISHER) {
            return defaultCompanyName;
        }
        return null;
    }

    // prefix of containers created in MTK
    public const string     prefixMageToolkit        = "mtk_";
    /// <summary>
    /// A version may hold only digits and dots, so "1.3.1" matches but "1.3.1b" does not.
    /// </summary>
    public const string     bundleVersionPattern     = @"^([\d\.]+)$";

    // App name by default
    public const string     defaultProductName          = "dummy";

    public const string     prefixCustomUrlApp       = "id";

    // Company name by default
    public const string     defaultCompanyName          = "zenvalor";

    // id of developer dashboard
    public const string     idAppsDevUri                = "publisher/id000000000";
    public const string     prefixAppsDevUri            = "";

    // publisher official site
    public const string     defaultUrlHome              = "https://www.publisher.example";
    public const string     emailFeedback               = "feedback@publisher.com";

    // Default package/bundle identifier prefix.
    public const string     defaultPrefixBundleId     = "com.zenvalor";

    public const string     nameUIContainer           = "UIContainer";

    public const string     prefixAutoObject            = "_auto_";
    public const string     prefixAutoGlobalSingleton   = "_autoGlobal_";

    // Prefix of auto objects created for FVT.
    public const string     prefixFVTAutoObject	  = "_fvtAuto_";

    public const string     langToUniAssets          = "uni";    // assetbundle localization code
    public const string     sufixToUniAssets         = "_uni";   // filename sufix of language-neutral assetbundle

    public const string     sufixToAlphaTexture      = "_Alpha"; // filename sufix for alpha-textures of RGB-textures without alpha

    // Unity asset sufixes,
    public const string     sufixToMesh              = "_mesh";      // sufix of mesh

    public const string     sufixToPortrait			= "_P";

    public const string     mtkVersion = "1.3.1";

    public static readonly string[] propAlphaTextureInShader = new string[] {
        "_MainTex_Alpha",
        "_AlphaMap",
    };

    public const string     AppConfigContainer       = "app-config";
    public const string     AppCommunicationContainer = "app-communication";
    public const string     AppFilesContainer        = "app-files";

    // mage service relative URI of release base
    public const string     BuildModeContainer       = "release";

    // time to wait quantium when using WaitForSeconds
    public const float      timeWaitQuantium = 0.05f;

    // time gap for making caller waiting for network finishing and transforming
    public const float      timeWaitFinishing = 0.2f;

    // waiting time for asynchronous initializing methods
    public const float      timeWaitRunServices = 1f;

	public const int		minApiLevelToPush = 16;

}
