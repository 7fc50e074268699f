using Beldero.Utils;
using UnityEngine;

/// <summary>
/// Settings and helpers the scenario commands and the drawing screen share.
/// </summary>
public static class ScenarioUtils {

    /// <summary>
    /// Scales the speed of every clip the scenario plays; "animspeed" sets it.
    /// </summary>
    public static float AnimSpeed = 1f;

    /// <summary>
    /// Seconds over which a new voice line fades out the earlier ones; negative keeps them.
    /// </summary>
    public static float VoiceFadeTime = 0f;

    public static AudioController.Sound PlaySound(AudioClip clip, float volume = 1f) {
        return Audio.PlaySound(clip, volume);
    }

    public static AnimBasic PlayWithSound(GameObject obj, string clip, float speed) {
        return Anim.PlayWithSound(obj, clip, speed);
    }
}
