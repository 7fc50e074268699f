// Stand-in for the Unity player loop (UnityEngine): the host API that the start and the tests
// call, and the lifecycle, coroutines, invokes, scene loading and destruction that it runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        class InvokeEntry { public MonoBehaviour owner; public string method; public float due, repeat; }

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
        static readonly Dictionary<string, MethodInfo[]> s_methods = new Dictionary<string, MethodInfo[]>();
        static List<GameObject> s_building;
        static int s_activeScene = -1, s_pendingScene = -1;

        internal static int CurrentSceneHandle => s_activeScene;
        internal static string SceneName(int handle) => handle >= 0 && handle < s_scenes.Count ? s_scenes[handle].Key : null;
        internal static int SceneIndex(string name) => s_scenes.FindIndex(s => s.Key == name);

        /// <summary>URLs passed to Application.OpenURL, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>The player's log: every Debug message, in order.</summary>
        public static readonly List<string> Log = new List<string>();
        /// <summary>Messages logged with Debug.LogError and Debug.LogException.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Forgets every object, scene, resource, setting and input, and restarts time.</summary>
        public static void Reset() {
            // The last run ends as a quitting player ends: every object is destroyed.
            foreach (var go in s_objects.Where(g => !g.m_destroyed && g.transform.parent == null).ToList()) DestroyNow(go);
            Object.s_generation++;
            s_objects.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            s_scenes.Clear();
            s_building = null;
            s_activeScene = s_pendingScene = -1;
            OpenedUrls.Clear();
            Log.Clear();
            Errors.Clear();
            QuitRequested = false;
            Time.Reset();
            Screen.Reset();
            Input.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            SceneManager.Reset();
        }

        /// <summary>Registers a scene in build order; build creates its objects.</summary>
        public static void AddScene(string name, Action build) => s_scenes.Add(new KeyValuePair<string, Action>(name, build));

        /// <summary>Loads scene 0 and runs the [RuntimeInitializeOnLoadMethod] methods, as the player does.</summary>
        public static void Boot() {
            try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
            var methods = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => new { m, a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() })
                .Where(x => x.a != null).ToList();
            foreach (var x in methods.Where(x => x.a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) Invoke(x.m, null);
            LoadNow(0);
            foreach (var x in methods.Where(x => x.a.loadType != RuntimeInitializeLoadType.BeforeSceneLoad)) Invoke(x.m, null);
        }

        public static void Frames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) Frame(dt); }
        public static void Seconds(float seconds, float dt = 1f / 60f) { for (float t = 0; t < seconds - 1e-6f; t += dt) Frame(dt); }

        /// <summary>One frame of the player loop, dt seconds long.</summary>
        public static void Frame(float dt = 1f / 60f) {
            Time.Advance(dt);
            if (s_pendingScene >= 0) { int s = s_pendingScene; s_pendingScene = -1; LoadNow(s); }
            Input.BeginFrame();
            foreach (var mb in Behaviours().Where(b => !b.m_started).ToList()) {
                if (!mb.isActiveAndEnabled || mb.m_destroyed) continue;
                mb.m_started = true;
                Call(mb, "Start");
            }
            // FixedUpdate runs exactly once per frame here, whatever dt is, whereas Unity runs it
            // zero or more times per frame to keep pace with its fixed timestep.
            foreach (var mb in Behaviours().Where(b => b.m_started).ToList()) if (mb.isActiveAndEnabled) Call(mb, "FixedUpdate");
            foreach (var mb in Behaviours().Where(b => b.m_started).ToList()) if (mb.isActiveAndEnabled) Call(mb, "Update");
            RunInvokes();
            foreach (var co in s_coroutines.ToList()) if (!co.atEndOfFrame && Ready(co)) Step(co);
            foreach (var mb in Behaviours().Where(b => b.m_started).ToList()) if (mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            Render();
            foreach (var co in s_coroutines.Where(c => c.atEndOfFrame).ToList()) { co.atEndOfFrame = false; Step(co); }
            s_coroutines.RemoveAll(c => c.done);
            // Queued destroys happen here after rendering and the end-of-frame coroutines, while
            // Unity finishes destruction after the current Update loop but before rendering.
            foreach (var d in s_destroyQueue.Where(d => d.Value <= Time.time).ToList()) { s_destroyQueue.Remove(d); DestroyNow(d.Key); }
            Input.EndFrame();
        }

        // Each camera's scripts get their render callbacks, then every script its OnGUI.
        static void Render() {
            foreach (var cam in Camera.All().ToList()) {
                Camera.current = cam;
                var scripts = cam.GetComponents<MonoBehaviour>().Where(m => m.isActiveAndEnabled).ToList();
                foreach (var message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                    foreach (var mb in scripts) Call(mb, message);
            }
            Camera.current = null;
            // OnGUI is called once per frame here, whereas Unity calls it at least once per GUI
            // event, such as layout and repaint, so it often runs several times a frame.
            foreach (var mb in Behaviours().ToList()) if (mb.isActiveAndEnabled && mb.m_awoken) Call(mb, "OnGUI");
        }

        // ---- input, set by the host and read by the game through Input ----

        public static void MouseDown(Vector2 screenPoint) => TouchDown(0, screenPoint);
        public static void MouseMove(Vector2 screenPoint) => TouchMove(0, screenPoint);
        public static void MouseUp(Vector2 screenPoint) => TouchUp(0, screenPoint);
        /// <summary>A finger on the screen; finger 0 is also the mouse.</summary>
        public static void TouchDown(int finger, Vector2 screenPoint) => Input.Press(finger, screenPoint);
        public static void TouchMove(int finger, Vector2 screenPoint) => Input.Move(finger, screenPoint);
        public static void TouchUp(int finger, Vector2 screenPoint) => Input.Release(finger, screenPoint);
        /// <summary>A press, a move to the end point over the given frames and a release.</summary>
        public static void Swipe(Vector2 from, Vector2 to, int frames = 6) {
            MouseDown(from);
            Frame();
            for (int i = 1; i <= frames; i++) { MouseMove(Vector2.Lerp(from, to, (float)i / frames)); Frame(); }
            MouseUp(to);
            Frame();
        }
        /// <summary>A press and a release at one point, a frame each.</summary>
        public static void Tap(Vector2 screenPoint) { MouseDown(screenPoint); Frame(); MouseUp(screenPoint); Frame(); }
        public static void KeyDown(KeyCode key) => Input.SetKey(key, true);
        public static void KeyUp(KeyCode key) => Input.SetKey(key, false);

        /// <summary>The app goes to the background for the given real seconds, then comes back.</summary>
        public static void PauseApp(float seconds) {
            foreach (var go in AllGameObjects()) if (go.activeInHierarchy) Send(go, "OnApplicationPause", true);
            Time.AdvanceRealtime(seconds);
            foreach (var go in AllGameObjects()) if (go.activeInHierarchy) Send(go, "OnApplicationPause", false);
        }

        /// <summary>Makes obj loadable with Resources.Load(path).</summary>
        public static void AddResource(string path, Object obj) => Resources.Add(path, obj);

        /// <summary>
        /// A prefab at a Resources path: build fills its root object, which stays out of every
        /// scene and never wakes; Instantiate makes live copies.
        /// </summary>
        public static GameObject AddPrefab(string path, Action<GameObject> build) {
            var outer = s_building;
            s_building = new List<GameObject>();
            var root = new GameObject(System.IO.Path.GetFileName(path));
            try { build(root); }
            finally {
                foreach (var go in s_building) s_objects.Remove(go);
                s_building = outer;
            }
            Resources.Add(path, root);
            return root;
        }

        // ---- objects ----

        internal static void Register(GameObject go) {
            s_objects.Add(go);
            if (s_building != null) s_building.Add(go);
        }
        internal static IEnumerable<GameObject> AllGameObjects() => s_objects.Where(g => !g.m_destroyed).ToList();
        static IEnumerable<MonoBehaviour> Behaviours() => s_objects.Where(g => !g.m_destroyed).SelectMany(g => g.m_components.OfType<MonoBehaviour>());

        // A new object wakes at once, or when the scene being built is complete.
        internal static void Activate(GameObject go) {
            if (s_building != null) return;
            foreach (var t in go.transform.SelfAndDescendants()) t.gameObject.m_building = false;
            foreach (var t in go.transform.SelfAndDescendants())
                if (t.gameObject.activeInHierarchy) foreach (var mb in t.gameObject.m_components.OfType<MonoBehaviour>().ToList()) Wake(mb);
            // A source set to play on awake starts when its object comes into the scene.
            foreach (var source in go.GetComponentsInChildren<AudioSource>()) if (source.playOnAwake && source.enabled && source.clip != null) source.Play();
        }

        internal static void Wake(MonoBehaviour mb) {
            if (mb.m_destroyed) return;
            if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && !mb.m_onEnabled && mb.gameObject.activeInHierarchy && !mb.m_destroyed) { mb.m_onEnabled = true; Call(mb, "OnEnable"); }
        }

        internal static void EnabledChanged(MonoBehaviour mb) {
            if (!mb.m_awoken || ReferenceEquals(mb.gameObject, null) || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
        }

        internal static List<KeyValuePair<GameObject, bool>> ActiveStates(GameObject go) =>
            go.transform.SelfAndDescendants().Select(t => new KeyValuePair<GameObject, bool>(t.gameObject, t.gameObject.activeInHierarchy)).ToList();

        internal static void ApplyActivation(List<KeyValuePair<GameObject, bool>> before) {
            foreach (var p in before) {
                var go = p.Key;
                bool now = go.activeInHierarchy;
                if (now == p.Value) continue;
                foreach (var mb in go.m_components.OfType<MonoBehaviour>().ToList()) {
                    if (now) Wake(mb);
                    else {
                        if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
                        StopCoroutines(mb, c => true);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj, float t) => s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

        internal static void DestroyNow(Object obj) {
            if (obj.m_destroyed) return;
            if (obj is GameObject go) {
                var all = go.transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
                foreach (var g in all) foreach (var c in g.m_components.ToList()) DestroyComponent(c);
                go.transform.parent?.m_children.Remove(go.transform);
                foreach (var g in all) { g.m_destroyed = true; s_objects.Remove(g); }
            } else if (obj is Component c) {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                DestroyComponent(c);
                c.gameObject.m_components.Remove(c);
            } else {
                if (obj is ScriptableObject) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                obj.m_destroyed = true;
            }
        }

        static void DestroyComponent(Component c) {
            if (c is MonoBehaviour mb) {
                if (mb.m_onEnabled) { mb.m_onEnabled = false; Call(mb, "OnDisable"); }
                if (mb.m_awoken) Call(mb, "OnDestroy");
                StopCoroutines(mb, co => true);
                CancelInvoke(mb, null);
            }
            c.m_destroyed = true;
        }

        // ---- scenes ----

        internal static void RequestScene(int index) {
            if (index < 0 || index >= s_scenes.Count) {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_pendingScene = index;
        }

        static void LoadNow(int index) {
            if (index < 0 || index >= s_scenes.Count) { Debug.LogError("No scene " + index + " registered."); return; }
            foreach (var go in s_objects.Where(g => !g.m_destroyed && g.transform.parent == null && !g.m_dontDestroy).ToList()) DestroyNow(go);
            s_activeScene = index;
            s_building = new List<GameObject>();
            try { s_scenes[index].Value?.Invoke(); }
            finally {
                var built = s_building;
                s_building = null;
                foreach (var go in built) go.m_building = false;
                foreach (var go in built.Where(g => !g.m_destroyed && g.transform.parent == null)) Activate(go);
            }
            SceneManager.RaiseSceneLoaded(new Scene(index));
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int argc) {
            return FindMethods(type, name).FirstOrDefault(m => m.GetParameters().Length == argc);
        }

        static MethodInfo[] FindMethods(Type type, string name) {
            string key = type.FullName + ":" + name;
            if (!s_methods.TryGetValue(key, out var found)) {
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
                s_methods[key] = found = list.ToArray();
            }
            return found;
        }

        internal static void Call(Object obj, string name) {
            var m = FindMethod(obj.GetType(), name, 0);
            if (m == null) return;
            var result = Invoke(m, obj);
            if (result is IEnumerator routine && obj is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        static object Invoke(MethodInfo m, object target, params object[] args) {
            try { return m.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // SendMessage reaches every script of go, enabled or not; true when one had the method.
        internal static bool Send(GameObject go, string name, object value) {
            bool received = false;
            foreach (var mb in go.m_components.OfType<MonoBehaviour>().ToList()) {
                if (mb.m_destroyed) continue;
                var methods = FindMethods(mb.GetType(), name);
                var m = methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                    ?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
                if (m == null) continue;
                received = true;
                var r = m.GetParameters().Length == 1 ? Invoke(m, mb, value) : Invoke(m, mb);
                if (r is IEnumerator routine && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
            }
            return received;
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (routine == null) return null;
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static bool Ready(Coroutine co) {
            if (co.done) return false;
            if (co.waitingOn != null) return co.waitingOn.done;
            return Time.frameCount > co.resumeFrame && Time.time >= co.resumeTime;
        }

        static void Step(Coroutine co) {
            co.waitingOn = null;
            co.resumeTime = 0;
            while (true) {
                if (co.stopped || co.owner.m_destroyed) { co.done = true; return; }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!moved) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                var y = top.Current;
                co.resumeFrame = Time.frameCount;
                switch (y) {
                    case WaitForSeconds w: co.resumeTime = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: co.atEndOfFrame = true; return;
                    case Coroutine other: if (!other.done) co.waitingOn = other; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: return;
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (var co in s_coroutines) if (co.owner == (object)owner && which(co)) co.stopped = co.done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));

        static void RunInvokes() {
            foreach (var e in s_invokes.Where(e => e.due <= Time.time).ToList()) {
                if (e.repeat > 0) e.due += e.repeat; else s_invokes.Remove(e);
                if (e.owner.m_destroyed) { s_invokes.Remove(e); continue; }
                Call(e.owner, e.method);
            }
        }
    }

    /// <summary>
    /// Only two load types exist in this stub, while Unity also offers SubsystemRegistration,
    /// AfterAssembliesLoaded and BeforeSplashScreen.
    /// </summary>
    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
