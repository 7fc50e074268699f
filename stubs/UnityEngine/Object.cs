// Stand-in for the Unity engine's Object (UnityEngine): names, the fake null of destroyed
// objects, Destroy, and Instantiate as a deep copy with references inside the copied tree remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId = 1;
        // Objects made before the host's last Reset count as destroyed.
        internal static int s_generation;
        readonly int m_id = s_nextId++;
        readonly int m_generation = s_generation;
        internal bool m_destroyed;
        internal string m_name = "";

        public string name {
            get => this is Component c ? c.gameObject.m_name : m_name;
            set { if (this is Component c) c.gameObject.m_name = value; else m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed || o.m_generation != s_generation;

        public static bool operator ==(Object x, Object y) {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : (other == null && IsNull(this));
        public override int GetHashCode() => m_id;
        /// <summary>
        /// In this stub the short type name is used, for example "Cube (GameObject)", whereas Unity
        /// prints the namespace-qualified name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        // Destruction happens at the end of the current frame, as in Unity.
        public static void Destroy(Object obj, float t = 0f) {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) {
            if (IsNull(obj)) return;
            EngineHost.DestroyNow(obj);
        }
        public static void DestroyObject(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // In this stub a child object marks its whole root hierarchy as kept, whereas Unity
            // warns that DontDestroyOnLoad only works for root GameObjects or components on them.
            if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) {
            var result = new List<Object>();
            foreach (var go in EngineHost.AllGameObjects()) {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (var c in go.m_components)
                    if (type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var copy = Instantiate(original);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static Object Instantiate(Object original) {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component)) {
                var map1 = new Dictionary<object, object>();
                var so = (Object)CloneObject(original, map1);
                CopyFields(original, so, map1);
                so.m_name = original.name + "(Clone)";
                return so;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var clone = CloneTree(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            var ct = clone.transform;
            var st = srcGo.transform;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation; ct.localScale = st.localScale;
            EngineHost.Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        // Builds the copied hierarchy, inactive; the components are created without running Awake.
        static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
            var go = new GameObject(src.name, true);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.m_components) {
                if (c is Transform) continue;
                var nc = (Component)CloneObject(c, map);
                go.AttachComponent(nc);
            }
            foreach (Transform child in src.transform) {
                var cgo = CloneTree(child.gameObject, map);
                var t = cgo.transform;
                t.SetParent(go.transform, false);
                t.localPosition = child.localPosition; t.localRotation = child.localRotation; t.localScale = child.localScale;
            }
            return go;
        }

        static object CloneObject(Object src, Dictionary<object, object> map) {
            var copy = (Object)Activator.CreateInstance(src.GetType(), true);
            map[src] = copy;
            return copy;
        }

        // Unity copies the serialized fields only: public ones and [SerializeField] ones.
        internal static IEnumerable<FieldInfo> SerializedFields(Type type) {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    yield return f;
                }
            }
        }

        // Unity's serializer gives a new script no null serialized field: strings, arrays, lists
        // and [Serializable] classes start empty, down to a depth of 7, inside those the script made itself too.
        internal static void InitSerializedFields(object obj, int depth = 0) {
            if (depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType())) {
                var t = f.FieldType;
                var v = f.GetValue(obj);
                if (v == null) {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                        && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
                        v = Activator.CreateInstance(t);
                    if (v != null) f.SetValue(obj, v);
                }
                if (t.IsClass && v != null && !(v is Object || v is string) && v.GetType().IsDefined(typeof(SerializableAttribute), false))
                    InitSerializedFields(v, depth + 1);
            }
        }

        // A copy takes the serialized fields of the game's scripts and every field of the
        // engine's own components, but not the object's identity or lifecycle state.
        static void CopyFields(object src, object dst, Dictionary<object, object> map) {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
            for (var t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
                if (t.Assembly != typeof(Object).Assembly || t == typeof(MonoBehaviour) || t == typeof(Component)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
            }
        }

        static object CopyValue(object v, Type type, Dictionary<object, object> map) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || v is string || vt.IsValueType && vt.Namespace == "UnityEngine") return v;
            if (v is Array arr) {
                var na = Array.CreateInstance(vt.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), vt.GetElementType(), map), i);
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
                var nl = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, vt.GetGenericArguments()[0], map));
                return nl;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt)) {
                if (vt.IsValueType) { var boxed = Activator.CreateInstance(vt); CopyFields(v, boxed, map); return boxed; }
                var nc = Activator.CreateInstance(vt, true);
                CopyFields(v, nc, map);
                return nc;
            }
            return vt.IsValueType ? v : null;
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
