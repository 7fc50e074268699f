using System;
using System.Collections.Generic;

/// <summary>
/// One line of a scenario: its text, an optional object and the lines nested under it.
/// </summary>
[Serializable]
public class ScenarioEntry {
    public string val_data = "";
    public UnityEngine.Object obj_data;
    public List<ScenarioEntry> subentries = new List<ScenarioEntry>();

    public int subentries_count {
        get { return subentries.Count; }
    }
}
