using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Quantisers to the levels a half-depth texture format keeps, for dithering before a save.
    /// </summary>
    public static class ColorPalette
    {
        private static float Level(float v, float levels)
        {
            return Mathf.Round(Mathf.Clamp01(v) * levels) / levels;
        }

        public static Color RGBA4444(Color c)
        {
            return new Color(Level(c.r, 15), Level(c.g, 15), Level(c.b, 15), Level(c.a, 15));
        }

        /// <summary>
        /// The format has no alpha, so alpha is kept as it is.
        /// </summary>
        public static Color RGB565(Color c)
        {
            return new Color(Level(c.r, 31), Level(c.g, 63), Level(c.b, 31), c.a);
        }
    }
}
