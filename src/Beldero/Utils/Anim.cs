using UnityEngine;

namespace Beldero.Utils
{
    public static class Anim
    {
        /// <summary>
        /// Plays the object's clip at speed (negative plays backward) with the sound of the same
        /// name, when Resources has one; null when the object has no such clip.
        /// </summary>
        public static AnimBasic PlayWithSound(GameObject obj, string clip, float speed)
        {
            var basic = AnimBasic.Create(obj, clip);
            if (basic == null)
            {
                return null;
            }
            basic.Play(speed, false);
            Audio.PlaySound(clip, 1f, Mathf.Abs(speed));
            return basic;
        }
    }
}
