using UnityEngine;
using Sirenix.OdinInspector;

/// <summary>
/// Обнуление всех PlayerPrefs.
/// </summary>
public class Delete_Keys : MonoBehaviour {
    [ContextMenu("go")]
    void go() {
        // Clears every stored setting, not just this app's drawing data; run from the component's
        // context menu.
        PlayerPrefs.DeleteAll();
    }
}
