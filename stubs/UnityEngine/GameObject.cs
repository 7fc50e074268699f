// Stand-in for the Unity engine's GameObject and Component (UnityEngine): active flags, tags,
// layers, components and the messages sent to them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroy;
        internal bool m_building;
        readonly Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { EngineHost.Activate(this); }
        // A GameObject under construction: its components do not wake until it is activated.
        internal GameObject(string name, bool building) {
            m_name = name;
            m_building = building;
            m_transform = new Transform();
            AttachComponent(m_transform);
            EngineHost.Register(this);
        }

        public Transform transform => m_transform;
        /// <summary>
        /// In this stub any string can be set as a tag, unlike Unity, which reports an error for a
        /// tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// In this stub any int is accepted as a layer, unlike Unity, which rejects a layer outside
        /// 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_building && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (m_activeSelf == value) return;
            var before = EngineHost.ActiveStates(this);
            m_activeSelf = value;
            EngineHost.ApplyActivation(before);
        }

        internal void AttachComponent(Component c) {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour) InitSerializedFields(c);
            AttachComponent(c);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineHost.Wake(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed);
        public Component GetComponent(string type) => m_components.FirstOrDefault(c => c.GetType().Name == type && !c.m_destroyed);
        public T[] GetComponents<T>() => m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }
        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result) {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) CollectInChildren(child.gameObject, includeInactive, result);
        }
        /// <summary>
        /// In this stub inactive objects on the way up are searched too, unlike Unity, where this
        /// overload returns only components on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (var t = m_transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // Messages reach every script of the object, non-public methods too.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            if (!EngineHost.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public static GameObject Find(string name) {
            foreach (var go in EngineHost.AllGameObjects()) {
                if (!go.activeInHierarchy) continue;
                if (name.Contains("/") ? PathMatches(go, name.TrimStart('/'), name.StartsWith("/")) : go.name == name) return go;
            }
            return null;
        }
        static bool PathMatches(GameObject go, string path, bool rooted) {
            var parts = path.Split('/');
            var t = go.transform;
            for (int i = parts.Length - 1; i >= 0; i--) {
                if (t == null || t.name != parts[i]) return false;
                t = t.parent;
            }
            return !rooted || t == null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineHost.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        /// <summary>
        /// In this stub an undefined tag simply compares unequal, whereas Unity reports an error
        /// for it.
        /// </summary>
        public bool CompareTag(string t) => m_gameObject.tag == t;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_gameObject.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled {
            get => m_enabled;
            set {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) EngineHost.EnabledChanged(mb);
            }
        }
        public bool isActiveAndEnabled => m_enabled && !ReferenceEquals(m_gameObject, null) && m_gameObject.activeInHierarchy;
    }
}
