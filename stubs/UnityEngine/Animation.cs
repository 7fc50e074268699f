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

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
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
        public void Play() => m_started = Time.time;
        public void Stop() => m_started = -1f;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }
}
