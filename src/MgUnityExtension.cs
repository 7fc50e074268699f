/*
 * Extension methods that map Unity platform and system-language values to the program's own
 * platform and UI-language enums and string codes, walk GameObject hierarchies, format and parse
 * time strings, and help with dictionaries and enums. The dictionary helpers come in Dictionary
 * and IDictionary pairs with identical bodies; the concrete overload is picked when the static
 * type is Dictionary. The language-code methods fall back to ConvertToString, so their default
 * codes are enum member names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Globalization;

public static class MgUnityExtension {

    /// <summary>
    /// Code returned by ToISO639_1 for CyreDorUILang.none in place of a language code.
    /// </summary>
    public const string LangCodeToUniAssets = "uni";

    /// <summary>
    /// Groups the three WSA player architectures under one value; every platform not listed,
    /// including standalone players, maps to unityeditor.
    /// </summary>
    public static CyreDorPlatform ToCyreDorPlatform(this RuntimePlatform value) {
        switch (value) {
            case RuntimePlatform.Android:
                return CyreDorPlatform.android;

            case RuntimePlatform.IPhonePlayer:
                return CyreDorPlatform.ios;

            case RuntimePlatform.tvOS:
                return CyreDorPlatform.tvos;

            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerARM:
                return CyreDorPlatform.wsa;

            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.OSXEditor:
                return CyreDorPlatform.unityeditor;

            default:
                return CyreDorPlatform.unityeditor;
        }
    }

    /// <summary>
    /// Several system languages share one UI language, such as Chinese and ChineseSimplified to zh;
    /// any language not listed gives none.
    /// </summary>
    public static CyreDorUILang ToCyreDorUILang(this SystemLanguage value) {
        switch (value) {
            case SystemLanguage.English:
                return CyreDorUILang.en;
            case SystemLanguage.German:
                return CyreDorUILang.de;
            case SystemLanguage.French:
                return CyreDorUILang.fr;
            case SystemLanguage.Italian:
                return CyreDorUILang.it;
            case SystemLanguage.Portuguese:
                return CyreDorUILang.pt;
            case SystemLanguage.Spanish:
                return CyreDorUILang.es;
            case SystemLanguage.Russian:
                return CyreDorUILang.ru;
            case SystemLanguage.Ukrainian:
                return CyreDorUILang.uk;
            // Belarusian has no UI language of its own and is shown in Russian.
            case SystemLanguage.Belarusian:
                return CyreDorUILang.ru;
            case SystemLanguage.Turkish:
                return CyreDorUILang.tr;

            case SystemLanguage.Japanese:
                return CyreDorUILang.ja;
            case SystemLanguage.Korean:
                return CyreDorUILang.ko;

            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                return CyreDorUILang.zh;
            case SystemLanguage.ChineseTraditional:
                return CyreDorUILang.zhTW;
        }
        return CyreDorUILang.none;
    }
    /// <summary>
    /// Regional variants collapse to their base language, e.g. enGB and enAU to English.
    /// </summary>
    public static SystemLanguage ToSystemLanguage(this CyreDorUILang value) {
        switch (value) {
            case CyreDorUILang.en:
            case CyreDorUILang.enGB:
            case CyreDorUILang.enAU:
                return SystemLanguage.English;
            case CyreDorUILang.de:
            case CyreDorUILang.deAT:
                return SystemLanguage.German;
            case CyreDorUILang.fr:
                return SystemLanguage.French;
            case CyreDorUILang.it:
                return SystemLanguage.Italian;
            case CyreDorUILang.pt:
            case CyreDorUILang.ptBR:
                return SystemLanguage.Portuguese;
            case CyreDorUILang.es:
            case CyreDorUILang.esMX:
                return SystemLanguage.Spanish;
            case CyreDorUILang.ru:
                return SystemLanguage.Russian;
            case CyreDorUILang.uk:
                return SystemLanguage.Ukrainian;
            case CyreDorUILang.tr:
                return SystemLanguage.Turkish;
            case CyreDorUILang.ja:
                return SystemLanguage.Japanese;
            case CyreDorUILang.ko:
                return SystemLanguage.Korean;
            case CyreDorUILang.zh:
                return SystemLanguage.Chinese;
            case CyreDorUILang.zhTW:
                return SystemLanguage.ChineseTraditional;
            case CyreDorUILang.id:
                return SystemLanguage.Indonesian;
        }
        // none and any value without a case fall back to English.
        return SystemLanguage.English;
    }

    /// <summary>
    /// Produces a language_REGION code where the enum member name differs from it; e.g. zh becomes
    /// zh_CN while ru falls through to "ru".
    /// </summary>
    public static string ToNameLocalization(this CyreDorUILang value) {
        switch (value) {
            // none is localized as English here, unlike ToISO639_1, which returns the uni code for
            // it.
            case CyreDorUILang.none:
                return "en";
            case CyreDorUILang.enGB:
                return "en_GB";
            case CyreDorUILang.zh:
                return "zh_CN";
            case CyreDorUILang.zhTW:
                return "zh_TW";
            case CyreDorUILang.esMX:
                return "es_MX";
            case CyreDorUILang.enAU:
                return "en_AU";
            case CyreDorUILang.ptBR:
                return "pt_BR";
            case CyreDorUILang.deAT:
                return "de_AT";
            // ms and msMY share one localization code.
            case CyreDorUILang.ms:
            case CyreDorUILang.msMY:
                return "ms_MY";
        }
        // Members not listed above use their own name as the code, so en gives "en".
        return value.ConvertToString();
    }

    public static string ToISO639_1(this CyreDorUILang value) {
        // Returns the enum member name for every value except none.
        return value == CyreDorUILang.none ? LangCodeToUniAssets : value.ConvertToString();
    }

    public static void ForComponentsInChildren<T>(this GameObject gameObject, Action<T> callback) {
        // Passing true includes components on inactive objects; the object's own components are
        // included too.
        var components = gameObject.GetComponentsInChildren<T>(true);
        foreach(var component in components) {
            callback(component);
        }
    }

    /// <summary>
    /// Depth-first search: checks this object, then each child's whole subtree in transform order,
    /// returning the first match by name, or null.
    /// </summary>
    public static GameObject FindChild(this GameObject rootObject, string nameObject) {
        if(nameObject == rootObject.name)
            return rootObject;
        foreach (var tChild in rootObject.transform) {
            var child = (Transform)tChild;
            if (child != null) {
                var _out = child.gameObject.FindChild(nameObject);
                if (_out != null)
                    return _out;
            }
        }
        return null;
    }

    /// <summary>
    /// Prepends each ancestor's name, so a Button under Panel under Root gives "Root/Panel/Button".
    /// </summary>
    public static string GetFullName(this GameObject gameObject) {
        var sb = new StringBuilder(gameObject.name);
        var parent = gameObject.transform.parent;
        while (parent != null) {
            sb.Insert (0, parent.name + "/");
            parent = parent.parent;
        }
        return sb.ToString ();
    }

    /// <summary>
    /// Climbs to the topmost ancestor and returns its name; an object with no parent returns its
    /// own name.
    /// </summary>
    public static string GetRootName(this GameObject gameObject) {
        var _name = gameObject.name;
        var parent = gameObject.transform.parent;
        while (parent != null) {
            _name = parent.name;
            parent = parent.parent;
        }
        return _name;
    }

    /// <summary>
    /// Same climb as GetRootName but returns the top GameObject itself.
    /// </summary>
    public static GameObject GetRootInstance(this GameObject gameObject) {
        var rootInstance = gameObject;
        var parent = gameObject.transform.parent;
        while (parent != null) {
            rootInstance = parent.gameObject;
            parent = parent.parent;
        }
        return rootInstance;
    }

    /// <summary>
    /// Fields are not zero-padded: 9 h 5 min 3 s 7 ms with "hi" gives "9:5:3.7: hi".
    /// </summary>
    public static string AddTime(this string message) {
        var now = DateTime.Now;
        return string.Format("{0}:{1}:{2}.{3}: {4}", now.Hour, now.Minute, now.Second, now.Millisecond, message);
    }

    /// <summary>
    /// Parses the exact pattern with invariant culture and treats the result as UTC with zero
    /// offset.
    /// </summary>
    public static DateTimeOffset ToUtcDateTime(this string strDateTime) {
        DateTime dt;
        DateTimeOffset result;
        if (DateTime.TryParseExact(strDateTime, "yyyy.MM.dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dt)) {
            result = new DateTimeOffset(dt, TimeSpan.Zero);
        } else {
            // Any string not matching the pattern, including null, yields the current UTC time
            // instead of an error.
            result = DateTimeOffset.UtcNow;
        }
        return result;
    }

    /// <summary>
    /// Replaces the platform's main separator with the alternate one; on Windows backslashes become
    /// forward slashes, elsewhere both are usually '/' and the path is unchanged.
    /// </summary>
    public static string GetUnityStylePath(this string path) {
        return path.Replace(Convert.ToString(System.IO.Path.DirectorySeparatorChar), Convert.ToString(System.IO.Path.AltDirectorySeparatorChar));
    }

    /// <summary>
    /// Analytics values get "none" in place of null or empty strings.
    /// </summary>
    public static string ToUnityAnalytics(this string value) {
        return string.IsNullOrEmpty(value) ? "none" : value;
    }
    /// <summary>
    /// Inserts or overwrites, so unlike Add it never fails on an existing key; the value defaults
    /// to default(TValue) when omitted.
    /// </summary>
    public static void SafeSet<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TValue val = default(TValue)) {
        if (dic.ContainsKey(key))
            dic[key] = val;
        else
            dic.Add(key, val);
    }

    public static void SafeSet<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue val = default(TValue)) {
        if (dic.ContainsKey(key))
            dic[key] = val;
        else
            dic.Add(key, val);
    }

    /// <summary>
    /// On a miss this stores defVal under the key before returning it, so a read changes the
    /// dictionary and later reads find that value.
    /// </summary>
    public static TValue SafeGet<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TValue defVal = default(TValue)) {
        TValue value;
        if (!dic.TryGetValue(key , out value)) {
            dic.Add(key, defVal);
            return defVal;
        }
        return value;
    }
    public static TValue SafeGet<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TValue defVal = default(TValue)) {
        TValue value;
        if (!dic.TryGetValue(key, out value)) {
            dic.Add(key, defVal);
            return defVal;
        }
        return value;
    }
    /// <summary>
    /// Tries key first, then defKey; TryGetValue leaves value at default(TValue) on failure, so
    /// that is returned after the error is logged when neither key exists.
    /// </summary>
    public static TValue SafeGetByDefKey<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key, TKey defKey) {
        TValue value;
        value = default(TValue);
        if(!dic.TryGetValue(key, out value)) {
            if(!dic.TryGetValue(defKey, out value)) {
                Debug.LogError("Unexpected error: instance ".AddTime() + dic.GetType().Name + " not contain default key: " + defKey);
            }
        }
        return value;
    }
    public static TValue SafeGetByDefKey<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey key, TKey defKey) {
        TValue value;
        value = default(TValue);
        if (!dic.TryGetValue(key, out value)) {
            if (!dic.TryGetValue(defKey, out value)) {
                Debug.LogError("Unexpected error: instance ".AddTime() + dic.GetType().Name + " not contain default key: " + defKey);
            }
        }
        return value;
    }

    /// <summary>
    /// Adds one entry per enum member and returns the same dictionary for chaining. Add throws if
    /// any member is already a key, so call this on a dictionary without those keys.
    /// </summary>
    public static IDictionary<EnumKey, TValue> DefValueForEnumKey<EnumKey, TValue>(this IDictionary<EnumKey, TValue> dic, TValue defVal = default(TValue), bool createInstance=false) {
        if (typeof(EnumKey).IsEnum) {
            foreach (var key in (EnumKey[])Enum.GetValues(typeof(EnumKey))) {
                // createInstance gives each key its own new TValue through its parameterless
                // constructor rather than one shared defVal.
                if (createInstance) {
                    dic.Add(key, Activator.CreateInstance<TValue>());
                } else {
                    dic.Add(key, defVal);
                }
            }
        } else {
            // Non-enum key types add nothing; only an error is logged.
            Debug.LogError("Bad EnumKey: " + typeof(EnumKey).Name);
        }
        return dic;
    }
    public static Dictionary<EnumKey, TValue> DefValueForEnumKey<EnumKey, TValue>(this Dictionary<EnumKey, TValue> dic, TValue defVal = default(TValue), bool createInstance = false) {
        if (typeof(EnumKey).IsEnum) {
            foreach (var key in (EnumKey[])Enum.GetValues(typeof(EnumKey))) {
                if (createInstance) {
                    dic.Add(key, Activator.CreateInstance<TValue>());
                } else {
                    dic.Add(key, defVal);
                }
            }
        } else {
            Debug.LogError("Bad EnumKey: " + typeof(EnumKey).Name);
        }
        return dic;
    }

    /// <summary>
    /// Being an extension method, this works on a null reference, which counts as empty.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IList<T> list) {
        return list == null || list.Count < 1;
    }

    public static bool IsNullOrEmpty<T, U>(this IDictionary<T, U> dic) {
        return dic == null || dic.Count < 1;
    }

    /// <summary>
    /// Enum.GetName returns null for values with no matching member, such as combined flags or
    /// undefined numbers.
    /// </summary>
    public static string ConvertToString(this Enum enumValue) {
        var enumType = enumValue.GetType();
        return Enum.GetName(enumType, enumValue);
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here and throws on an unknown name or on null; numeric strings
    /// are accepted as underlying values.
    /// </summary>
    public static TEnum ConvertToEnum<TEnum>(this string enumValue) {
        return (TEnum)Enum.Parse(typeof(TEnum), enumValue);
    }

    /// <summary>
    /// Never throws for bad text: null or empty returns defaultValue at once, and parse failures
    /// are logged and also return defaultValue.
    /// </summary>
    public static TEnum ConvertToEnum<TEnum>(this string enumValue, TEnum defaultValue) {
        if (string.IsNullOrEmpty(enumValue)) {
            return defaultValue;
        }
        try {
            return (TEnum)Enum.Parse(typeof(TEnum), enumValue);
        } catch (Exception ex) {
            Debug.Log("Can not convert '" + enumValue + "' to " + typeof(TEnum) + " Message:" + ex.Message);
        }
        return defaultValue;
    }

    /// <summary>
    /// std resolves to google; every other store value is returned unchanged.
    /// </summary>
    public static CyreDorStore AutoDetect(this CyreDorStore enumValue) {
        var _platform = enumValue;
        if (_platform == CyreDorStore.std) {
            _platform = CyreDorStore.google;
        }
        return _platform;
    }
}
