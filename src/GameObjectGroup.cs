using System.Collections.Generic;
using System.Text.RegularExpressions;
using Beldero.Utils;
using UnityEngine;

/// <summary>
/// Stands for a set of its children in scenario commands: those whose name (or path below this
/// object, with FilterPath) contains FilterName (is matched by it, with FilterRegex), whose tag is
/// FilterTag and whose layer is in FilterLayers; all descendants with FilterChildren, else direct
/// children; the others instead with FilterInverse. Empty filters let everything through.
/// </summary>
public class GameObjectGroup : MonoBehaviour {
    public string FilterName = "";
    public string FilterTag = "";
    public LayerMask FilterLayers = ~0;
    public bool FilterChildren;
    public bool FilterInverse;
    public bool FilterRegex;
    public bool FilterPath;

    public IEnumerable<Transform> FilteredChildren() {
        var found = new List<Transform>();
        Collect(transform, "", found);
        return found;
    }

    private void Collect(Transform parent, string path, List<Transform> found) {
        foreach (Transform child in parent) {
            var child_path = path + "/" + child.name;
            if (Passes(child, child_path) != FilterInverse) {
                found.Add(child);
            }
            if (FilterChildren) {
                Collect(child, child_path, found);
            }
        }
    }

    private bool Passes(Transform t, string path) {
        var text = FilterPath ? path : t.name;
        bool name_ok = string.IsNullOrEmpty(FilterName) || (FilterRegex ? Regex.IsMatch(text, FilterName) : text.Contains(FilterName));
        bool tag_ok = string.IsNullOrEmpty(FilterTag) || t.CompareTag(FilterTag);
        bool layer_ok = (FilterLayers.value & (1 << t.gameObject.layer)) != 0;
        return name_ok && tag_ok && layer_ok;
    }
}
