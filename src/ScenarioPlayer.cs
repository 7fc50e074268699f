using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs the scenario tree held in scenario: on start it makes the root block its first thread,
/// then updates every thread each frame while enabled (disabling it pauses the scenario). The
/// variables shared by all scenarios and the clock the stages sync to are static.
/// </summary>
public class ScenarioPlayer : MonoBehaviour {

    /// <summary>
    /// The root: its own text is not run, its subentries are.
    /// </summary>
    public ScenarioEntry scenario = new ScenarioEntry();
    public bool PrintTrace;
    public bool UseBracketComments = true;

    public List<ScenarioThread> threads = new List<ScenarioThread>();

    public static Dictionary<string, string> global_vars = new Dictionary<string, string>();
    public static Dictionary<string, Object> global_obj_vars = new Dictionary<string, Object>();

    public static bool SyncTimeRealtime;
    public static AudioSource SyncTimeSound;

    /// <summary>
    /// The time the stages sync to: the sync sound's play time when there is one, else real or
    /// game time.
    /// </summary>
    public static float SyncTime {
        get {
            if (SyncTimeSound != null) return SyncTimeSound.time;
            return SyncTimeRealtime ? Time.realtimeSinceStartup : Time.time;
        }
    }

    private static string Key(string name, bool add_brackets, string open, string close) {
        return add_brackets ? open + name + close : name;
    }

    public static bool GetBoolVar(string name, bool dflt = false, bool add_brackets = false) {
        string val;
        int i;
        if (!global_vars.TryGetValue(Key(name, add_brackets, "[", "]"), out val)) return dflt;
        return int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i != 0 : dflt;
    }

    public static void SetBoolVar(string name, bool v, bool add_brackets = false) {
        global_vars[Key(name, add_brackets, "[", "]")] = v ? "1" : "0";
    }

    public static void SetIntVar(string name, int v, bool add_brackets = false) {
        global_vars[Key(name, add_brackets, "[", "]")] = v.ToString(CultureInfo.InvariantCulture);
    }

    public static void SetFloatVar(string name, float v, bool add_brackets = false) {
        global_vars[Key(name, add_brackets, "[", "]")] = v.ToString(CultureInfo.InvariantCulture);
    }

    public static Object GetObjVar(string name, Object dflt = null, bool add_brackets = false) {
        Object val;
        return global_obj_vars.TryGetValue(Key(name, add_brackets, "{", "}"), out val) ? val : dflt;
    }

    public static void SetObjVar(string name, Object v, bool add_brackets = false) {
        global_obj_vars[Key(name, add_brackets, "{", "}")] = v;
    }

    private void Start() {
        foreach (var info in ScenarioStages.StageInfos.Values) {
            if (info.OnScenarioInit != null) {
                info.OnScenarioInit();
            }
        }
        var root = ScenarioStages.Stage_Nested.Create(null, scenario);
        root.scenario_player = this;
        root.substitutes = new Dictionary<string, string>();
        root.obj_substitutes = new Dictionary<string, Object>();
        root.scenario_thread = new ScenarioThread(name, root);
        threads.Add(root.scenario_thread);
    }

    private void Update() {
        // Threads added by a block while this loop runs get their first update in this frame.
        for (int i = 0; i < threads.Count; i++) {
            threads[i].root_stage.Update();
        }
        threads.RemoveAll(t => t.root_stage.is_finished);
    }

    private void OnGUI() {
        foreach (var thread in threads.ToArray()) {
            thread.root_stage.OnGUI();
        }
    }

    private void OnEnable() {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable() {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        foreach (var info in ScenarioStages.StageInfos.Values) {
            if (info.OnLevelWasLoaded != null) {
                info.OnLevelWasLoaded();
            }
        }
    }
}
