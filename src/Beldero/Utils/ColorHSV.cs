using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// A colour as hue, saturation and value (all 0..1) with alpha; converts to and from Color.
    /// </summary>
    public struct ColorHSV
    {
        public float h, s, v, a;

        public static explicit operator ColorHSV(Color c)
        {
            float h, s, v;
            Color.RGBToHSV(c, out h, out s, out v);
            return new ColorHSV { h = h, s = s, v = v, a = c.a };
        }

        public static explicit operator Color(ColorHSV c)
        {
            var rgb = Color.HSVToRGB(c.h, c.s, c.v);
            rgb.a = c.a;
            return rgb;
        }

        public static explicit operator ColorHSV(Color32 c)
        {
            return (ColorHSV)(Color)c;
        }

        public static explicit operator Color32(ColorHSV c)
        {
            return (Color)c;
        }

        /// <summary>
        /// Brings the parts back in range after edits: hue wraps around, the others clamp.
        /// </summary>
        public void Sanitize()
        {
            h = Mathf.Repeat(h, 1f);
            s = Mathf.Clamp01(s);
            v = Mathf.Clamp01(v);
            a = Mathf.Clamp01(a);
        }
    }
}
