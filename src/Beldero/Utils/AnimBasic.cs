using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Plays one clip of its object's Animation component, forward or backward, at a speed or in
    /// a set number of runs a second.
    /// </summary>
    public class AnimBasic : MonoBehaviour
    {
        private Animation anim;
        private string clip_name;

        /// <summary>
        /// The player of the clip on the object, made on first use; null when the object's
        /// Animation has no such clip.
        /// </summary>
        public static AnimBasic Create(GameObject obj, string clip)
        {
            var anim = obj.GetComponent<Animation>();
            if (anim == null || anim[clip] == null)
            {
                return null;
            }
            foreach (var existing in obj.GetComponents<AnimBasic>())
            {
                if (existing.clip_name == clip) return existing;
            }
            var basic = obj.AddComponent<AnimBasic>();
            basic.anim = anim;
            basic.clip_name = clip;
            return basic;
        }

        private AnimationState State
        {
            get { return anim[clip_name]; }
        }

        public WrapMode wrapMode
        {
            get { return State.wrapMode; }
            set { State.wrapMode = value; }
        }

        public float time
        {
            get { return State.time; }
            set { State.time = value; }
        }

        public float length
        {
            get { return State.length; }
        }

        /// <summary>
        /// Whether the clip can show: the player and its Animation are enabled and active.
        /// </summary>
        public bool isActive
        {
            get { return enabled && anim.enabled && gameObject.activeInHierarchy; }
        }

        public bool isPlaying
        {
            get { return anim.IsPlaying(clip_name); }
        }

        /// <summary>
        /// A negative speed plays backward from the end. With forceTime, speed is runs a second,
        /// so 0.5 plays the clip over 2 s whatever its length.
        /// </summary>
        public void Play(float speed, bool forceTime)
        {
            var state = State;
            state.speed = forceTime && state.length > 0 ? speed * state.length : speed;
            anim.Play(clip_name);
            state.time = speed < 0 ? state.length : 0f;
        }

        public void Stop()
        {
            anim.Stop(clip_name);
        }
    }
}
