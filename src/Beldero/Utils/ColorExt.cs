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

        public static bool SameAs(this Color32 c, ref Color32 other)
        {
            return c.r == other.r && c.g == other.g && c.b == other.b && c.a == other.a;
        }

        /// <summary>
        /// Per channel a * b / 255: a tint.
        /// </summary>
        public static Color32 Multiply(this Color32 a, Color32 b)
        {
            return new Color32((byte)(a.r * b.r / 255), (byte)(a.g * b.g / 255), (byte)(a.b * b.b / 255), (byte)(a.a * b.a / 255));
        }

        /// <summary>
        /// The colour packed in an int as r, g, b, a from the high byte down.
        /// </summary>
        public static int ToRGBA(this Color32 c)
        {
            return (c.r << 24) | (c.g << 16) | (c.b << 8) | c.a;
        }

        public static Color32 FromRGBA(int rgba)
        {
            return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
        }
    }
}
