/*
 * Builds delay coroutines that run a callback after seconds, frames or the end of the frame, and
 * starts coroutines on a lazily created hidden host object. The Wait helpers only return
 * enumerators, so they do nothing until passed to StartCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class MgCoroutineHelper {
    public static IEnumerator WaitThenCallback(float time, Action callback) {
        // WaitForSeconds uses scaled time, so Time.timeScale stretches or pauses the delay.
        yield return new WaitForSeconds(time);
        if (callback != null) callback();
    }

    /// <summary>
    /// Overload choice follows the literal type: WaitThenCallback(1, cb) waits one frame,
    /// WaitThenCallback(1f, cb) one second. With zero or negative frames the callback runs inside
    /// the starting call.
    /// </summary>
    public static IEnumerator WaitThenCallback(int frame, Action callback) {
        for (int i = 0; i < frame; i++) {
            yield return null;
        }

        if (callback != null) callback();
    }

    public static IEnumerator WaitEndOfFrameThenCallback(Action callback) {
        yield return new WaitForEndOfFrame();
        if (callback != null) callback();
    }
    private static VoidBehaviour coroutineHandler;

    public static Coroutine StartCoroutine(IEnumerator coroutine) {
        if(coroutineHandler == null) {
            var ownerObject = new GameObject("__coroutineHandler");
            // The host survives scene loads, so coroutines started here are not stopped by a scene
            // change.
            MonoBehaviour.DontDestroyOnLoad(ownerObject);
            coroutineHandler = ownerObject.AddComponent<VoidBehaviour>();
        }
        return coroutineHandler.StartCoroutine(coroutine);
    }

    private class VoidBehaviour: MonoBehaviour {}
}
