/*
 * Loads prefabs from asset bundles, text and JSON config files, and downloaded images for UI
 * buttons. Every bundle that is opened is cached in the static abDic under its full path.
 * LoadShowInstant opens the requested bundle, then the folder's manifest bundle and each
 * dependency that manifest lists, and only then loads and instantiates the asset. The serializable
 * classes at the end describe the shape that JsonUtility fills from the config file.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AlvitroLoader : MonoBehaviour
{
    /// <summary>
    /// Keyed by the exact path string passed to LoadFromFile. Nothing in this class removes or
    /// unloads an entry, so each key opens its bundle at most once.
    /// </summary>
    static Dictionary<string, AssetBundle> abDic = new Dictionary<string, AssetBundle>();

    //加载ab包的依赖
    static void loadAllDependencies(string abPath, string abName)
    {
        // Example: abPath "root/bundles" gives "root/bundles/bundles", the manifest bundle that a
        // Unity bundle build names after its output folder.
        string pabPath = abPath + "/" + abPath.Substring(abPath.LastIndexOf('/') + 1);
        if (abDic.ContainsKey(pabPath))
        {
            return;
        }

        AssetBundle ab = AssetBundle.LoadFromFile(abPath + "/" + abPath.Substring(abPath.LastIndexOf('/') + 1));
        abDic[pabPath] = ab;

        // "assetbundlemanifest" is the name of the manifest object inside that bundle.
        // GetAllDependencies returns the whole dependency chain, so one pass covers indirect
        // dependencies too.
        AssetBundleManifest manifest = ab.LoadAsset<AssetBundleManifest>("assetbundlemanifest");
        string[] depends = manifest.GetAllDependencies(abName);
        for (int i = 0; i < depends.Length; i++)
        {
            // Dependency names are relative to the build folder, so they are joined onto abPath,
            // and that joined path also serves as the cache key.
            string dependPath = abPath + "/" + depends[i];
            if (!abDic.ContainsKey(dependPath))
            {
                AssetBundle pab = AssetBundle.LoadFromFile(dependPath);
                abDic[dependPath] = pab;
            }
        }
    }

    static AssetBundle loadAssetBundle(string path)
    {
        AssetBundle assetBundle = null;
        // On a miss the bundle is opened from disk and cached; on a hit the cached bundle is
        // returned.
        if (!abDic.TryGetValue(path, out assetBundle))
        {
            assetBundle = AssetBundle.LoadFromFile(path);
            abDic[path] = assetBundle;
            return assetBundle;
        }
        else
        {
            Debug.LogError("cannot load assetbundle");
        }

        return assetBundle;
    }

    static T LoadAssetByAB<T>(string path, string assetName) where T : UnityEngine.Object
    {
        AssetBundle assetBundle = loadAssetBundle(path);

        // 加载此ab包的所有依赖
        string abPath = path.Substring(0, path.LastIndexOf('/'));
        string abName = path.Substring(path.LastIndexOf('/') + 1);
        loadAllDependencies(abPath, abName);

        if (assetBundle != null)
        {
            return assetBundle.LoadAsset<T>(assetName); // 加载ab包中的实际资源
        }
        else
        {
            Debug.LogError("cannot find this asset in AB");
        }
        // For these Object types default(T) is null.
        return default(T);
    }

    public static GameObject LoadShowInstant(string path, string assetName) // load and instantiate the prefab
    {
        var model = LoadAssetByAB<GameObject>(path, assetName);
        return Instantiate(model);
    }
    //加载TXT文件
    public static string loadFileWWW(string filePath)
    {
        WWW file = new WWW(filePath);
        // Polls isDone in a tight loop, so the caller and its frame wait until the request ends.
        while (!file.isDone)
        {
        }
        return file.text;
    }

    //从json加载配置
    public static EnterIconConfig LoadEnterIconConfigWWW(string filePath)
    {
        string json = loadFileWWW(filePath);
        // JsonUtility maps public fields by name, so the fields of EnterIconConfig and the classes
        // below must match the JSON keys. Keys that are absent leave fields at their defaults.
        return JsonUtility.FromJson<EnterIconConfig>(json);
    }

    //通过WWW来更换Icon图片  需要在协同程序中调用该方法
    public static IEnumerator LoadSDKButtonIcon(string path, GameObject button, int IconSize = 180)
    {
        WWW www = new WWW(path);
        yield return www;//加载外部图片

        // On an error only the message is logged and the button keeps its current sprite.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log(www.error);
        }
        else
        {
            if (www.isDone)
            {
                // The texture starts at IconSize x IconSize (default 180) and takes the image's
                // size on loading; the sprite covers the whole texture with a bottom-left pivot.
                Texture2D texture = new Texture2D(IconSize, IconSize);
                // The texture takes the downloaded image's own size, so the sprite rectangle below
                // is read from the texture and not from IconSize.
                www.LoadImageIntoTexture(texture);
                Sprite newPic = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                // The button must carry an Image component, because the GetComponent result is
                // used without a check.
                button.GetComponent<Image>().sprite = newPic;
            }
        }
    }

    public static string GetStreamingAssetFilePath(string foldPath, string fileName, string fileFormat, bool wwwFlag = true)
    {

        string path = GetStreamingPath(wwwFlag);
        string filePath;
        if (!String.IsNullOrEmpty(foldPath))
        {
            // Example: foldPath "icons", fileName "config" and fileFormat "json" give
            // "<streamingAssetsPath>/icons/config.json". A null or empty foldPath drops the middle
            // segment.
            filePath = path + "/" + foldPath + "/" + fileName + "." + fileFormat;
        }
        else
        {
            filePath = path + "/" + fileName + "." + fileFormat;
        }

        return filePath;
    }

    private static string GetStreamingPath(bool wwwFlag = true)
    {
        if (!wwwFlag)
        {
            return Application.streamingAssetsPath;
        }
        else
        {
            return "" + Application.streamingAssetsPath;
        }

    }
}

[Serializable]
public class EnterIconConfig
{
    /// <summary>
    /// Each element is filled from one JSON object in the itemsList array, and its nested objects
    /// map onto the classes below by field name.
    /// </summary>
    public ItemsList[] itemsList;
}

[Serializable]
public class ItemsList
{
    public ItemFilePath filePath;
    public string fileName;
    public string fileFormat;
    public string assetName;
    public ItemsLocation itemsLocation;
    public ItemsSize itemsSize;
    public string itemsRelativeLocation;
    public ItemMethod method;
}

[Serializable]
public class ItemFilePath
{
    public string android;
    public string ios;
}

[Serializable]
public class ItemsLocation
{
    public int x;
    public int y;
}

[Serializable]
public class ItemsSize
{
    public int width;
    public int height;
}

[Serializable]
public class ItemMethod
{
    public string ios;
    public string android;
}
