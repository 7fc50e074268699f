using UnityEngine;

/// <summary>
/// A chain of cubic Bezier curves in this object's space: curve i runs from points[3i] to
/// points[3i+3] with points[3i+1] and points[3i+2] as its handles.
/// </summary>
public class BezierSpline : MonoBehaviour {

    private const int lengthSteps = 20;

    public Vector3[] points = new Vector3[0];

    public int CurveCount {
        get { return Mathf.Max(0, (points.Length - 1) / 3); }
    }

    /// <summary>
    /// The world point at t in [0, 1] along the curve.
    /// </summary>
    public Vector3 GetPoint(int curve, float t) {
        curve = Mathf.Clamp(curve, 0, CurveCount - 1);
        int i = curve * 3;
        t = Mathf.Clamp01(t);
        float u = 1f - t;
        var p = points[i] * (u * u * u) + points[i + 1] * (3f * u * u * t) + points[i + 2] * (3f * u * t * t) + points[i + 3] * (t * t * t);
        return transform.TransformPoint(p);
    }

    /// <summary>
    /// The curve's length along a polyline through it.
    /// </summary>
    public float GetPolylineLength(int curve) {
        float length = 0f;
        var prev = GetPoint(curve, 0f);
        for (int s = 1; s <= lengthSteps; s++) {
            var next = GetPoint(curve, (float)s / lengthSteps);
            length += (next - prev).magnitude;
            prev = next;
        }
        return length;
    }
}
