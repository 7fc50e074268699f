// Stand-in for the Unity engine's Resources, TextAsset and JsonUtility (UnityEngine). Resources
// come from a registry the host fills and from the Resources folder copied beside the program;
// JsonUtility keeps Unity's field rules and hands the parsing on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_bytes);
        public byte[] bytes => m_bytes;
        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_registry = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset() { s_registry.Clear(); s_loaded.Clear(); }
        internal static void Add(string path, Object obj) { obj.name = Path.GetFileName(path); s_registry[path] = obj; }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) {
            if (s_registry.TryGetValue(path, out var obj) && type.IsInstanceOfType(obj)) return obj;
            string key = type.FullName + ":" + path;
            if (s_loaded.TryGetValue(key, out obj) && obj) return obj;
            var dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            obj = file == null ? null : FromFile(file, type);
            if (obj != null) s_loaded[key] = obj;
            return obj;
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            var prefix = path.TrimEnd('/');
            var found = s_registry.Where(p => (prefix == "" || p.Key.StartsWith(prefix + "/")) && p.Value is T).Select(p => (T)p.Value).ToList();
            var dir = Path.Combine(Root, prefix);
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f)) {
                    var rel = Path.GetRelativePath(Root, file);
                    var asset = Load(Path.Combine(Path.GetDirectoryName(rel), Path.GetFileNameWithoutExtension(rel)).Replace('\\', '/'), typeof(T)) as T;
                    if (asset != null && !found.Contains(asset)) found.Add(asset);
                }
            return found.ToArray();
        }

        // A .json file is a ScriptableObject asset of the asked type; any file is a TextAsset.
        static Object FromFile(string file, Type type) {
            Object obj = null;
            // Only ScriptableObjects from .json files and TextAssets come from files in this stub,
            // so a texture, prefab or other asset type gives null unless the host registered it,
            // unlike Unity.
            if (file.EndsWith(".json") && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) {
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                obj = so;
            } else if (type.IsAssignableFrom(typeof(TextAsset))) {
                obj = new TextAsset(File.ReadAllBytes(file));
            }
            if (obj != null) obj.name = Path.GetFileNameWithoutExtension(file);
            return obj;
        }

        /// <summary>
        /// Empty in this stub, so the load cache keeps every asset, unlike Unity, which unloads
        /// assets nothing references.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        /// <summary>Every loaded object of the type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            EngineHost.AllGameObjects().SelectMany(g => g.GetComponents<T>()).Concat(EngineHost.AllGameObjects().OfType<T>()).ToArray();
    }

    public static class JsonUtility
    {
        // Unity's rules: public fields and [SerializeField] fields, no properties, no statics.
        class UnityContractResolver : DefaultContractResolver
        {
            /// <summary>
            /// Fields holding engine objects are skipped here, while Unity's JsonUtility writes
            /// them as instance IDs.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                Object.SerializedFields(objectType).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType)).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            // Only arrays, List<T> and the serializable dictionaries are collections to Unity; other
            // enumerable types are objects.
            protected override JsonContract CreateContract(Type objectType) {
                // Any IDictionary, Dictionary<,> included, is treated as a collection and written
                // as a JSON object here, while Unity's JsonUtility skips dictionary fields.
                bool list = objectType.IsArray || objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)
                    || typeof(System.Collections.IDictionary).IsAssignableFrom(objectType);
                if (!list && objectType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType) {
                var c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    c.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return c;
            }
        }

        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, s_settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }
    }
}
