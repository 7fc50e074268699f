// Stand-in for the Unity engine's animation and particle components (UnityEngine): state
// holders only; nothing is animated or emitted.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

        public float length { get; set; }
        public AnimationEvent[] events { get => m_events.ToArray(); set { m_events.Clear(); if (value != null) m_events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) => m_events.Add(evt);
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    // A clip's play state: its time runs with game time times speed, wrapped by its mode.
    public sealed class AnimationState
    {
        float m_time, m_started;
        bool m_playing;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length => clip.length;
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }

        float Raw => m_playing ? m_time + (Time.time - m_started) * speed : m_time;
        public float time {
            get {
                float t = Raw, len = length;
                if (len <= 0) return 0;
                switch (wrapMode) {
                    case WrapMode.Loop: return (t % len + len) % len;
                    case WrapMode.PingPong: { float p = (t % (2 * len) + 2 * len) % (2 * len); return p <= len ? p : 2 * len - p; }
                    default: return Mathf.Clamp(t, 0, len);
                }
            }
            set { m_time = value; m_started = Time.time; }
        }
        public bool enabled {
            get {
                if (!m_playing) return false;
                if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return true;
                float t = Raw;
                return speed >= 0 ? t < length : t > 0;
            }
            set { if (value) { m_time = Raw; m_started = Time.time; } else m_time = Raw; m_playing = value; }
        }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] => m_states.Find(s => s.name == name);
        public System.Collections.IEnumerator GetEnumerator() => m_states.ToArray().GetEnumerator();
        public void AddClip(AnimationClip clip, string newName) {
            m_states.RemoveAll(s => s.name == newName);
            m_states.Add(new AnimationState { name = newName, clip = clip, wrapMode = wrapMode });
        }
        /// <summary>
        /// Only the named state starts here, while Unity's Play by default also stops the other
        /// animations in its layer.
        /// </summary>
        public bool Play(string name) {
            var state = this[name];
            if (state == null) return false;
            state.enabled = true;
            return true;
        }
        public void Stop(string name) { var state = this[name]; if (state != null) { state.enabled = false; state.time = 0; } }
        public bool IsPlaying(string name) => this[name]?.enabled ?? false;
    }

    public class Avatar : Object { }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public AnimatorUpdateMode updateMode { get; set; }
        public bool applyRootMotion { get; set; }
        public Avatar avatar { get; set; }
        public Vector3 bodyPosition { get; set; }
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;
        public AnimatorCullingMode cullingMode { get; set; }
        public bool fireEvents { get; set; } = true;
        public Vector3 rootPosition { get; set; }
        public Quaternion rootRotation { get; set; } = Quaternion.identity;
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        /// <summary>
        /// Any name is stored here, and GetBool gives false for an unknown one without a word,
        /// while Unity warns that the Animator parameter does not exist.
        /// </summary>
        public void SetBool(string name, bool value) => m_parameters[name] = value;
        public bool GetBool(string name) => m_parameters.TryGetValue(name, out var v) && v is bool b && b;
    }

    public class ParticleSystem : Component
    {
        float m_started = -1f;

        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public bool isPlaying => m_started >= 0 && (loop || Time.time - m_started < duration);
        /// <summary>
        /// Only the start time is recorded here: nothing is emitted and children are not played,
        /// while Unity's Play plays child systems by default.
        /// </summary>
        public void Play() => m_started = Time.time;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }
}
