// Stand-in for the Unity engine's services (UnityEngine): Time, Screen, Input, Application,
// PlayerPrefs, Debug and the serialization attributes. The host sets what a device would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        /// <summary>
        /// This moves only when the host advances it, not with the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;

        internal static void Reset() {
            time = deltaTime = unscaledTime = smoothDeltaTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
        }

        internal static void AdvanceRealtime(float seconds) => realtimeSinceStartup += seconds;

        internal static void Advance(float dt) {
            frameCount++;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static float dpi { get; set; }
        static Screen() { Reset(); }
        public static Resolution[] resolutions => new[] { new Resolution { width = width, height = height } };

        internal static void Reset() { width = 1024; height = 768; dpi = 132f; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Fingers and keys as the host sets them; finger 0 drives the mouse, as touches do on a device.
    public static class Input
    {
        static bool s_down, s_up;
        static readonly Queue<Action> s_events = new Queue<Action>();
        static readonly SortedDictionary<int, Touch> s_touches = new SortedDictionary<int, Touch>();
        static readonly HashSet<KeyCode> s_keysUp = new HashSet<KeyCode>();
        static Vector3 s_mouse;

        public static Vector3 mousePosition => s_mouse;
        /// <summary>
        /// Setting this to false doesn't cut the touches down to one in this stub, as it does in
        /// Unity.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool touchPressureSupported => false;
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.Values.ToArray();
        /// <summary>
        /// Only button 0 is ever pressed here, so buttons 1 and 2, right and middle in Unity,
        /// always read false.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_touches.TryGetValue(0, out var t) && t.phase != TouchPhase.Ended;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_up;
        public static bool GetKeyUp(KeyCode key) => s_keysUp.Contains(key);
        public static void ResetInputAxes() { s_down = s_up = false; s_keysUp.Clear(); }

        internal static void Reset() { s_mouse = Vector3.zero; s_touches.Clear(); s_events.Clear(); ResetInputAxes(); }

        // Host events are queued and take effect at the start of the next frame.
        internal static void Press(int finger, Vector2 p) => s_events.Enqueue(() => {
            s_touches[finger] = new Touch { fingerId = finger, position = p, phase = TouchPhase.Began };
            if (finger == 0) { s_mouse = p; s_down = true; }
        });
        internal static void Move(int finger, Vector2 p) => s_events.Enqueue(() => {
            if (finger == 0) s_mouse = p;
            if (!s_touches.TryGetValue(finger, out var t)) return;
            t.deltaPosition += p - t.position;
            t.position = p;
            if (t.phase != TouchPhase.Began) t.phase = TouchPhase.Moved;
            s_touches[finger] = t;
        });
        internal static void Release(int finger, Vector2 p) => s_events.Enqueue(() => {
            if (finger == 0) { s_mouse = p; s_up = true; }
            if (!s_touches.TryGetValue(finger, out var t)) return;
            t.deltaPosition += p - t.position;
            t.position = p;
            t.phase = TouchPhase.Ended;
            s_touches[finger] = t;
        });
        /// <summary>
        /// A press is dropped in this stub and only a release is kept, for GetKeyUp.
        /// </summary>
        internal static void SetKey(KeyCode k, bool down) => s_events.Enqueue(() => {
            if (!down) s_keysUp.Add(k);
        });
        internal static void BeginFrame() { while (s_events.Count > 0) s_events.Dequeue()(); }
        internal static void EndFrame() {
            ResetInputAxes();
            foreach (var t in s_touches.Values.ToList()) {
                if (t.phase == TouchPhase.Ended) { s_touches.Remove(t.fingerId); continue; }
                var n = t;
                n.phase = TouchPhase.Stationary;
                n.deltaPosition = Vector2.zero;
                s_touches[t.fingerId] = n;
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WSAPlayerX86 = 19, WSAPlayerX64 = 20, WSAPlayerARM = 21, tvOS = 31
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string s_dataPath;

        static Application() { Reset(); }

        public static RuntimePlatform platform { get; set; }
        public static SystemLanguage systemLanguage { get; set; }
        public static string identifier { get; set; }
        public static string version { get; set; }
        public static string productName { get; set; }
        public static string unityVersion => "2019.4.40f1";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // A folder of its own under the temp folder, emptied by EngineHost.Reset.
        public static string persistentDataPath {
            get {
                if (s_dataPath == null) {
                    s_dataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
                    Directory.CreateDirectory(s_dataPath);
                }
                return s_dataPath;
            }
        }

        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
        /// <summary>
        /// This only sets the host's QuitRequested flag in this stub, where Unity's player begins
        /// shutting down.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;

        internal static void Reset() {
            platform = RuntimePlatform.Android;
            systemLanguage = SystemLanguage.English;
            identifier = "com.example.game";
            version = "1.0";
            productName = "Game";
            targetFrameRate = -1;
            if (s_dataPath != null && Directory.Exists(s_dataPath)) Directory.Delete(s_dataPath, true);
            s_dataPath = null;
        }
    }

    // In memory; Save writes the values to a file under persistentDataPath.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();

        static T Get<T>(string key, T defaultValue) => s_values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => s_values[key] = value;
        public static void SetFloat(string key, float value) => s_values[key] = value;
        public static void SetString(string key, string value) => s_values[key] = value;
        public static bool HasKey(string key) => s_values.ContainsKey(key);
        public static void DeleteAll() => s_values.Clear();
        public static void Save() =>
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), s_values.Select(p => p.Key + "=" + p.Value));

        internal static void Reset() => s_values.Clear();
    }

    public static class Debug
    {
        /// <summary>
        /// This is fixed at true here, while in Unity it is true only in development builds and the
        /// editor.
        /// </summary>
        public static bool isDebugBuild => true;
        // Messages go to the player's log, which the host keeps; errors also go to stderr.
        public static void Log(object message) => EngineHost.Log.Add(message?.ToString());
        public static void LogError(object message) {
            EngineHost.Log.Add("Error: " + message);
            EngineHost.Errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }
        public static void LogException(Exception exception) => LogError(exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
