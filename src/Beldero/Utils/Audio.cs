using System.Linq;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Plays, finds and stops sounds through AudioController, by clip or by Resources path, in
    /// the sound, voice and music groups.
    /// </summary>
    public static class Audio
    {
        public const string GroupName_Sound = "sound";
        public const string GroupName_Voice = "voice";
        public const string GroupName_Music = "music";

        public static float SoundVolume
        {
            get { return AudioController.GetGroup(GroupName_Sound).volume; }
            set { AudioController.GetGroup(GroupName_Sound).volume = value; }
        }

        public static float VoiceVolume
        {
            get { return AudioController.GetGroup(GroupName_Voice).volume; }
            set { AudioController.GetGroup(GroupName_Voice).volume = value; }
        }

        public static float MusicVolume
        {
            get { return AudioController.GetGroup(GroupName_Music).volume; }
            set { AudioController.GetGroup(GroupName_Music).volume = value; }
        }

        /// <summary>
        /// The clip at a Resources path; null and nothing played when there is none.
        /// </summary>
        public static AudioController.Sound PlaySound(string name, float volume = 1f, float speed = 1f, bool forceTime = false, bool loop = false, float? time_start = null, string group = null)
        {
            var clip = Resources.Load<AudioClip>(name);
            return clip == null ? null : PlaySound(clip, volume, speed, forceTime, loop, time_start, group);
        }

        /// <summary>
        /// speed is the pitch; with forceTime it is the reciprocal of the time the whole clip
        /// should take, e.g. 0.5 plays it in 2 s. A sound with no group is in the sound group.
        /// </summary>
        public static AudioController.Sound PlaySound(AudioClip clip, float volume = 1f, float speed = 1f, bool forceTime = false, bool loop = false, float? time_start = null, string group = null)
        {
            if (clip == null) return null;
            float pitch = forceTime ? clip.length * speed : speed;
            return AudioController.Play(clip, string.IsNullOrEmpty(group) ? GroupName_Sound : group, volume, pitch, loop, time_start ?? 0f);
        }

        public static AudioController.Sound FindSound(string name)
        {
            return AudioController.AllSounds().FirstOrDefault(s => s.clip.name == name || s.clip.name == System.IO.Path.GetFileName(name));
        }

        public static AudioController.Sound FindSound(AudioClip clip)
        {
            return AudioController.AllSounds().FirstOrDefault(s => s.clip == clip);
        }

        /// <summary>
        /// Stops every sound of the clip with that name.
        /// </summary>
        public static void AbortSound(string name)
        {
            foreach (var s in AudioController.AllSounds().Where(s => s.clip.name == name || s.clip.name == System.IO.Path.GetFileName(name)))
            {
                s.Stop();
            }
        }
    }
}
