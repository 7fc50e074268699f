using System;
using UnityEngine;

public static class MgCommonUtils {

    /// <summary>
    /// The orthographic size the UI is laid out for: a 4:3 screen 1536 units high.
    /// </summary>
    public const float baseOrtographicSizeToUI = 768f;

    private const float baseAspectToUI = 4f / 3f;

    /// <summary>
    /// The orthographic size that shows the whole UI: its height on screens at least as wide as
    /// 4:3, its width on narrower ones.
    /// </summary>
    public static float CalcCamSizeToUIView(Camera cam) {
        return cam.aspect >= baseAspectToUI ? baseOrtographicSizeToUI : baseOrtographicSizeToUI * baseAspectToUI / cam.aspect;
    }

    /// <summary>
    /// World units a screen point measures through the camera, one unit in front of it for a
    /// perspective camera: 768 * 2 / 1536 gives 1.
    /// </summary>
    public static float ScaleUnitToPoint(Camera cam) {
        float height = cam.orthographic ? 2f * cam.orthographicSize : 2f * Mathf.Tan(cam.fieldOfView * Mathf.Deg2Rad / 2f);
        return height / cam.pixelHeight;
    }

    /// <summary>
    /// The aspect bucket of the camera's screen; every aspect falls in the one bucket there is.
    /// </summary>
    public static CyreDorAspectRatio GetAspectRatio(Camera cam) {
        return CyreDorAspectRatio.AspectOthers;
    }

    public static string appVersion {
        get { return Application.version; }
    }

    /// <summary>
    /// A version of four parts; missing parts are 0, so "2.1" gives 2.1.0.0.
    /// </summary>
    public static Version GetAppVersion(string ver) {
        var v = new Version(ver);
        return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }

    /// <summary>
    /// The store build code: 1.2.3.x gives 10203.
    /// </summary>
    public static int GetAppBundleCode(Version version) {
        return version.Major * 10000 + version.Minor * 100 + version.Build;
    }

    /// <summary>
    /// The asset build code, the store code with the revision after it: 1.2.3.4 gives 1020304.
    /// </summary>
    public static int GetAssetBundleCode(Version version) {
        return GetAppBundleCode(version) * 100 + version.Revision;
    }

    /// <summary>
    /// The store page of an app on this platform.
    /// </summary>
    public static string GetAppStoreUriWithoutRef(string appId) {
        switch (MgUnityHelper.platform) {
            case CyreDorPlatform.ios:
            case CyreDorPlatform.tvos:
                return "https://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=" + appId;
            default:
                return "https://play.google.com/store/apps/details?id=" + appId;
        }
    }

    /// <summary>
    /// The publisher's page in this platform's store.
    /// </summary>
    public static string GetAppsDevUri() {
        switch (MgUnityHelper.platform) {
            case CyreDorPlatform.ios:
            case CyreDorPlatform.tvos:
                return "https://apps.apple.com/developer/" + AppConfig.prefixAppsDevUri + AppConfig.idAppsDevUri;
            default:
                return "https://play.google.com/store/apps/dev?id=" + AppConfig.prefixAppsDevUri + AppConfig.idAppsDevUri;
        }
    }

    /// <summary>
    /// Logs who opens which address, then opens it.
    /// </summary>
    public static void OpenUriWithAudit(MonoBehaviour sender, string uri) {
        Debug.Log(MgUnityExtension.AddTime("OpenURL by " + (sender != null ? sender.name : "null") + ": " + uri));
        Application.OpenURL(uri);
    }
}
