using UnityEngine;

namespace Beldero.Utils
{
    public static class ColorExt
    {
        /// <summary>
        /// The colour with another alpha.
        /// </summary>
        public static Color SetA(this Color c, float a)
        {
            c.a = a;
            return c;
        }

        public static Color32 SetA(this Color32 c, byte a)
        {
            c.a = a;
            return c;
        }
    }
}
