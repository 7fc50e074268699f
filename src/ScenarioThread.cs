/// <summary>
/// One running block of a scenario, with its stop and goto state.
/// </summary>
public class ScenarioThread {
    public string tag;
    public ScenarioStages.Stage root_stage;
    /// <summary>
    /// Set by a "^" line: every enclosing block of the thread finishes.
    /// </summary>
    public bool stop_scenario;
    /// <summary>
    /// The label a goto searches for; empty when no search is running.
    /// </summary>
    public string goto_label = "";
    public bool goto_loop;

    public ScenarioThread(string tag, ScenarioStages.Stage root) {
        this.tag = tag;
        root_stage = root;
    }

    public void SetGoto(string label, bool loop) {
        goto_label = label;
        goto_loop = loop;
    }
}
