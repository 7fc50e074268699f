using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Byte versions of ColorPalette. RGBA4444 gives multiples of 17, which the 4-bit packing
    /// then keeps exactly.
    /// </summary>
    public static class Color32Palette
    {
        private static byte Level(byte v, int levels)
        {
            return (byte)Mathf.RoundToInt(Mathf.RoundToInt(v * levels / 255f) * 255f / levels);
        }

        public static Color32 RGBA4444(Color32 c)
        {
            return new Color32(Level(c.r, 15), Level(c.g, 15), Level(c.b, 15), Level(c.a, 15));
        }

        public static Color32 RGB565(Color32 c)
        {
            return new Color32(Level(c.r, 31), Level(c.g, 63), Level(c.b, 31), c.a);
        }
    }
}
