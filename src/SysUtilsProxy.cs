using UnityEngine;

/// <summary>
/// Device facts and other apps, reached through the platform's native side.
/// </summary>
public static class SysUtilsProxy {

    /// <summary>
    /// The screen diagonal in inches.
    /// </summary>
    public static float screenSize {
        get { return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi; }
    }

    /// <summary>
    /// Whether an app answering to the URL scheme is installed. This host has no native side to
    /// ask, so no other app counts as installed.
    /// </summary>
    public static bool AppIsInstalled(string urlScheme) {
        return false;
    }

    /// <summary>
    /// Opens the app behind the URL scheme.
    /// </summary>
    public static void OpenApp(string urlScheme, bool useScheme) {
        Application.OpenURL(urlScheme);
    }
}
