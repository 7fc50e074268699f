/*
 * Base class for JSON-backed data built on Unity's JsonUtility. Its type parameter names the
 * derived class itself, so the static factories return the concrete type. CreateFromFile and
 * CreateFromString build a new instance, while LoadFromFile and LoadFromString overwrite fields of
 * an existing one. SaveToFile and SaveToString write indented JSON. Every method except
 * SaveToString catches any exception, logs its message and source between timestamped red banners,
 * and reports failure through its return value instead of throwing.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class MgBaseJSONData<T>
    where T : MgBaseJSONData<T>, new()
{
    public static T CreateFromFile(string uriFile) {
        try {
            return JsonUtility.FromJson<T>(File.ReadAllText(uriFile));
        } catch (Exception exception) {
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b> === MTK EXCEPTION: ===</b></color></size>"));
            Debug.LogError("<size=12><color=yellow><b>message: </b></color></size>" + exception.Message);
            Debug.LogError("<size=12><color=teal><b>source: </b></color></size>" + exception.Source);
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b>===================</b></color></size>"));
            // T is a class, so failure returns null; callers must check before use.
            return default(T);
        }
    }

    public static T CreateFromString(string jsonString) {
        try {
            return JsonUtility.FromJson<T>(jsonString);
        } catch (Exception exception) {
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b> === MTK EXCEPTION: ===</b></color></size>"));
            Debug.LogError("<size=12><color=yellow><b>message: </b></color></size>" + exception.Message);
            Debug.LogError("<size=12><color=teal><b>source: </b></color></size>" + exception.Source);
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b>===================</b></color></size>"));
            return default(T);
        }
    }

    public virtual bool SaveToFile(string uriFile, bool noBackupFlag = true) {
        try {
            // Passing true to ToJson gives indented, human-readable JSON; only fields JsonUtility
            // serializes are written.
            File.WriteAllText(uriFile, JsonUtility.ToJson(this, true));
            return true;
        } catch (Exception exception) {
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b> === MTK EXCEPTION: ===</b></color></size>"));
            Debug.LogError("<size=12><color=yellow><b>message: </b></color></size>" + exception.Message);
            Debug.LogError("<size=12><color=teal><b>source: </b></color></size>" + exception.Source);
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b>===================</b></color></size>"));
            return false;
        }
    }

    public virtual bool LoadFromString(string jsonString) {
        try {
            // Overwriting keeps the existing instance, so fields missing from the JSON keep their
            // current values rather than being reset.
            JsonUtility.FromJsonOverwrite(jsonString, this);
            return true;
        } catch (Exception exception) {
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b> === MTK EXCEPTION: ===</b></color></size>"));
            Debug.LogError("<size=12><color=yellow><b>message: </b></color></size>" + exception.Message);
            Debug.LogError("<size=12><color=teal><b>source: </b></color></size>" + exception.Source);
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b>===================</b></color></size>"));
            return false;
        }
    }

    public virtual bool LoadFromFile(string uriFile) {
        try {
            // A read or parse failure returns false; a parse error leaves the instance as
            // JsonUtility left it, not rolled back.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(uriFile), this);
            return true;
        } catch (Exception exception) {
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b> === MTK EXCEPTION: ===</b></color></size>"));
            Debug.LogError("<size=12><color=yellow><b>message: </b></color></size>" + exception.Message);
            Debug.LogError("<size=12><color=teal><b>source: </b></color></size>" + exception.Source);
            Debug.LogError(MgUnityExtension.AddTime("<size=12><color=red><b>===================</b></color></size>"));
            return false;
        }
    }

    public virtual string SaveToString() {
        // Unlike the other methods this has no catch, so any serialization exception reaches the
        // caller.
        return JsonUtility.ToJson(this, true);
    }
}
