using System;
using UnityEngine;

public static class MgUnityHelper {

    /// <summary>
    /// The platform the app runs on.
    /// </summary>
    public static CyreDorPlatform platform {
        get { return Application.platform.ToCyreDorPlatform(); }
    }

    /// <summary>
    /// Loads the asset subPath + name from Resources; ext names the asset file's extension, which
    /// Resources leaves out. Throws when there is no such asset, so callers can fall back.
    /// </summary>
    public static T CreateFromResources<T>(string subPath, string name, string ext = "") where T : UnityEngine.Object {
        var asset = Resources.Load<T>(subPath + name);
        if (asset == null) {
            throw new InvalidOperationException("Resources has no " + typeof(T).Name + " '" + subPath + name + ext + "'");
        }
        return asset;
    }
}
