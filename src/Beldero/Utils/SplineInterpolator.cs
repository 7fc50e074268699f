using UnityEngine;

namespace Beldero.Utils
{
    public enum SplineType
    {
        Linear,
        Hermite
    }

    /// <summary>
    /// Basis weights of points p0..p3 at t in [0, 1] on the segment from p1 to p2. Hermite is the
    /// Kochanek-Bartels form with tension and bias; Linear blends p1 and p2 only.
    /// </summary>
    public class SplineInterpolator
    {
        public SplineType spline_type;
        public float tension;
        public float bias;

        public SplineInterpolator(SplineType spline_type)
        {
            this.spline_type = spline_type;
        }

        public Vector4 this[float t]
        {
            get
            {
                if (spline_type == SplineType.Linear)
                {
                    return new Vector4(0f, 1f - t, t, 0f);
                }
                float t2 = t * t, t3 = t2 * t;
                float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
                // Tangents: m1 = a (p1 - p0) + b (p2 - p1), m2 = a (p2 - p1) + b (p3 - p2).
                float k = (1f - tension) * 0.5f;
                float a = k * (1f + bias), b = k * (1f - bias);
                return new Vector4(
                    -h10 * a,
                    h00 + h10 * (a - b) - h11 * a,
                    h01 + h10 * b + h11 * (a - b),
                    h11 * b);
            }
        }
    }
}
