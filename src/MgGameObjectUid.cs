/*
 * Gives each component instance a random GUID string and removes extra copies added to one object.
 */
using System;
using UnityEngine;

public class MgGameObjectUid: MonoBehaviour {
    [HideInInspector]
    public string uid = Guid.NewGuid().ToString();

    void Reset() {
        if(GetComponents<MgGameObjectUid>().Length > 1) {
            Invoke("DestroyThis", 0);
        }
    }

    private void DestroyThis() {
        DestroyImmediate(this);
    }
}
