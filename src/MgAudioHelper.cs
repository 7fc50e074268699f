using UnityEngine;

public static class MgAudioHelper {

    private static AudioSource _source;

    /// <summary>
    /// Plays the UI click set in AppSettings (Resources AppSettings.ui.uriClick) on a source that
    /// survives scene loads; without the clip nothing plays.
    /// </summary>
    public static void Click() {
        var clip = Resources.Load<AudioClip>(AppSettings.instance.ui.uriClick);
        if (clip == null) {
            return;
        }
        if (_source == null) {
            var go = new GameObject(AppConfig.prefixAutoObject + "AudioClick");
            Object.DontDestroyOnLoad(go);
            _source = go.AddComponent<AudioSource>();
        }
        _source.PlayOneShot(clip);
    }
}
