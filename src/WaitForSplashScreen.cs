/*
 * Freezes time and hides listed objects until Unity's splash screen ends, then restores both.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class WaitForSplashScreen : MonoBehaviour {

    public	bool		alwaysEnable = false;

    public	GameObject[]	objects;
    private	bool[]		states;

    void Awake () {
        // Parallel to objects, holding each object's active state so Update can restore it; null
        // entries are skipped.
        this.states = new bool[objects.Length];
        Time.timeScale = 0;
        for (int i = 0;i < objects.Length;i++) {
            GameObject obj = objects[i];
            if (obj) {
                this.states[i] = obj.activeSelf;
                obj.SetActive(false);
            }
        }
    }

    void Update () {
        if (! SplashScreen.isFinished) { return; }

    	Time.timeScale = 1;
        for (int i = 0;i < objects.Length;i++) {
            GameObject obj = objects[i];
            if (obj) {
                // alwaysEnable turns every object on, even those that started inactive.
                obj.SetActive(alwaysEnable || this.states[i]);
            }
        }
        // Turning itself off makes the restore run only once.
        this.enabled = false;
    }
}
