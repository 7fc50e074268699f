/*
 * Finds every component of a type in loaded objects, inactive ones optionally included.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Components found anywhere in the loaded scenes.
/// </summary>
public static class SceneObjects {

    public static IEnumerable<T> Components<T>(bool includeInactive = false) where T : Component {
        // FindObjectsOfTypeAll also returns prefab and asset components outside any scene.
        return includeInactive ? Resources.FindObjectsOfTypeAll<T>() : Object.FindObjectsOfType<T>();
    }

    public static T FirstComponent<T>(bool includeInactive = false) where T : Component {
        // Null when none is found.
        return Components<T>(includeInactive).FirstOrDefault();
    }
}
