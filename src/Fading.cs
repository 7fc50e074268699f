/*
 * Each OnGUI call draws a full-screen texture whose alpha moves by direction * fadeSpeed *
 * deltaTime and is clamped to 0..1. Alpha starts at 1 with direction -1, so the screen fades in
 * from opaque. Every scene load resets the direction to -1. BeginFade and EndFade let callers
 * reverse it, and the static instance gives them access.
 */
using UnityEngine;

/// <summary>
/// Затемнение экрана и его плавное исчезновение при смене сцены.
/// </summary>
public class Fading : MonoBehaviour {
    public float fadeSpeed = 0.5f;
    /// <summary>
    /// GUI.depth draws lower values on top, so -1000 keeps the overlay above other OnGUI drawing.
    /// </summary>
    int _drawDepth = -1000;
    float _alpha = 1.0f;
    int _fadeDir = -1;
    public Texture2D fadeOutTexture;

    public static Fading instance;
    void Awake() {
        // Only the first Fading to wake becomes the instance, and later ones leave it unchanged.
        if (!instance)
            instance = this;

        // a default active texture
        if (!fadeOutTexture)
            fadeOutTexture = Texture2D.whiteTexture;
    }

    void OnGUI() {
        // With fadeSpeed 0.5, going from 1 to 0 takes about two seconds of accumulated deltaTime.
        _alpha += _fadeDir * fadeSpeed * Time.deltaTime;
        _alpha = Mathf.Clamp01(_alpha);

        // Only alpha changes, so any tint already set on GUI.color is kept.
        GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, _alpha);
        GUI.depth = _drawDepth;
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeOutTexture);
    }

    public float BeginFade(int direction) {
        _fadeDir = direction;
        // Returns the speed, not a duration: with 0.5 a full fade lasts 1 / 0.5 = 2 seconds.
        return fadeSpeed;
    }

    // SUPPORT FUCTIONS
    private void OnEnable() {
        // This is paired with the removal in OnDisable, so a disabled object gets no scene-load
        // callbacks.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable() {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {
        BeginFade(-1);
    }

    // Запуск затемнения в заданном направлении.
    public void EndFade(int direction) {
        BeginFade(direction);
    }
}
