/*
 * Plays clips on their own child objects under a root, made on first use, that survives scene
 * loads, and tracks them by named group. Play makes the child, adds a Sound, starts its
 * AudioSource and lists it in the group; the group's volume multiplies each sound's own volume.
 * Each Sound advances any fade every frame and destroys its object once its source stops playing.
 * Groups drop destroyed sounds the next time they are listed. Groups live in a static table, so a
 * volume set on a group before any sound plays still applies later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Owns the playing sounds: each on its own object under this one, which survives scene loads.
    /// A sound belongs to a named group whose volume scales it; a finished sound removes itself.
    /// </summary>
    public class AudioController : MonoBehaviour
    {
        /// <summary>
        /// One playing clip.
        /// </summary>
        public class Sound : MonoBehaviour
        {
            private AudioSource source;
            private float base_volume = 1f;
            /// <summary>
            /// A fade_time below zero means no fade is running; fade_start is the Time.time at
            /// which the fade began.
            /// </summary>
            private float fade_from, fade_to, fade_start, fade_time = -1f;
            private bool stop_after_fade;

            public Group group { get; private set; }
            public AudioClip clip { get { return source.clip; } }
            public bool loop { get { return source.loop; } }
            public bool isPlaying { get { return source.isPlaying; } }
            public float time { get { return source.time; } }

            /// <summary>
            /// The sound's own volume; its group's volume scales it.
            /// </summary>
            public float volume
            {
                get { return base_volume; }
                set
                {
                    base_volume = value;
                    source.volume = base_volume * group.volume;
                }
            }

            /// <summary>
            /// The group must be set before the volume, whose setter reads group.volume, and the
            /// source must exist first because the setter writes to it; the start time is set after
            /// Play.
            /// </summary>
            internal void Init(AudioClip clip, Group group, float volume, float pitch, bool loop, float start)
            {
                this.group = group;
                source = gameObject.AddComponent<AudioSource>();
                source.clip = clip;
                source.loop = loop;
                source.pitch = pitch;
                this.volume = volume;
                source.Play();
                source.time = start;
            }

            /// <summary>
            /// Moves the volume to target over time seconds; a negative target fades to silence
            /// and then stops the sound.
            /// </summary>
            public void Fade(float time, float target)
            {
                stop_after_fade = target < 0f;
                fade_from = base_volume;
                // A negative target fades to zero, and a time of zero or less reaches the target
                // on the next frame.
                fade_to = Mathf.Max(target, 0f);
                fade_start = Time.time;
                fade_time = Mathf.Max(time, 0f);
            }

            public void Stop()
            {
                Destroy(gameObject);
            }

            private void Update()
            {
                if (fade_time >= 0f)
                {
                    // Fraction of the fade done: fading from 1 to 0.2 over 2 s, after 1 s t is 0.5
                    // and the volume 0.6; Lerp clamps t above 1.
                    float t = fade_time > 0f ? (Time.time - fade_start) / fade_time : 1f;
                    volume = Mathf.Lerp(fade_from, fade_to, t);
                    if (t >= 1f)
                    {
                        fade_time = -1f;
                        if (stop_after_fade) Stop();
                    }
                }
                // A clip that ends, or a source stopped elsewhere, removes the sound; a looping
                // source keeps playing.
                if (!source.isPlaying) Stop();
            }
        }

        /// <summary>
        /// Sounds of one kind, such as voice, with a shared volume.
        /// </summary>
        public class Group
        {
            private float group_volume = 1f;
            internal readonly List<Sound> sounds = new List<Sound>();

            public float volume
            {
                get { return group_volume; }
                set
                {
                    group_volume = value;
                    // Reassigning each sound's own volume makes its setter apply it again times
                    // the new group volume.
                    foreach (var s in Sounds()) s.volume = s.volume;
                }
            }

            internal IEnumerable<Sound> Sounds()
            {
                // Destroyed sounds compare equal to null under Unity's rules and are dropped here;
                // the returned copy lets callers loop while the list changes.
                sounds.RemoveAll(s => s == null);
                return sounds.ToArray();
            }

            public void FadeAll(float time, float target)
            {
                foreach (var s in Sounds()) s.Fade(time, target);
            }
        }

        private static AudioController instance;
        private static readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();

        private static AudioController Instance
        {
            get
            {
                // Also true after the root has been destroyed, so a new one is made then.
                if (instance == null)
                {
                    var go = new GameObject("AudioController");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<AudioController>();
                }
                return instance;
            }
        }

        public static Group GetGroup(string name)
        {
            Group group;
            // A null name shares the empty-string group, and a missing group is created on first
            // request.
            if (!groups.TryGetValue(name ?? string.Empty, out group))
            {
                groups[name ?? string.Empty] = group = new Group();
            }
            return group;
        }

        /// <summary>
        /// Fades every sound of every group.
        /// </summary>
        public static void FadeAll(float time, float target)
        {
            foreach (var group in groups.Values) group.FadeAll(time, target);
        }

        internal static IEnumerable<Sound> AllSounds()
        {
            var all = new List<Sound>();
            foreach (var group in groups.Values) all.AddRange(group.Sounds());
            return all;
        }

        internal static Sound Play(AudioClip clip, string group_name, float volume, float pitch, bool loop, float start)
        {
            var go = new GameObject("Sound:" + clip.name);
            // Parenting to the root keeps the sound across scene loads; it joins its group only
            // after Init has started it.
            go.transform.SetParent(Instance.transform);
            var sound = go.AddComponent<Sound>();
            var group = GetGroup(group_name);
            sound.Init(clip, group, volume, pitch, loop, start);
            group.sounds.Add(sound);
            return sound;
        }
    }
}
