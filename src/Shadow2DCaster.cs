using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sprite that casts a shadow on the Shadow2DPlanes behind it. It registers with every plane of
/// the Shadow2DManager; while a plane's camera renders, the caster is moved onto the plane's depth,
/// shifted away from the light by ShadowShifting in proportion to its distance from the plane,
/// and put back afterwards.
/// </summary>
public class Shadow2DCaster : MonoBehaviour {

    private readonly HashSet<Shadow2DPlane> _planes = new HashSet<Shadow2DPlane>();
    private Vector3 _savedPosition;
    private bool _inShadow;

    public bool CanCast {
        get {
            var rndr = GetComponent<Renderer>();
            return isActiveAndEnabled && rndr != null && rndr.enabled;
        }
    }

    private void Update() {
        var manager = Shadow2DManager.Instance;
        if (manager == null) {
            return;
        }
        foreach (var plane in manager.Planes) {
            if (plane != null && _planes.Add(plane)) {
                plane.AddCaster(this);
            }
        }
    }

    private void OnDisable() {
        foreach (var plane in _planes) {
            if (plane != null) {
                plane.RemoveCaster(this);
            }
        }
        _planes.Clear();
    }

    /// <summary>
    /// Whether the caster lies between the camera's near and far depths, in front of the plane at
    /// pz. When planes is not negative, its screen box is added to proj_bounds through proj and
    /// planes counts it.
    /// </summary>
    public bool ShadowPossible(float z_min, float z_max, float pz, float shadow_alpha, Shadow2DManager shadow_manager, ref Bounds proj_bounds, ref int planes, Matrix4x4 proj) {
        float z = transform.position.z;
        if (!CanCast || z < z_min || z > z_max || z >= pz) {
            return false;
        }
        if (planes >= 0) {
            var box = GetComponent<Renderer>().bounds;
            var min = proj.MultiplyPoint(box.min);
            var max = proj.MultiplyPoint(box.max);
            var screen = new Bounds((min + max) * 0.5f, Vector3.zero);
            screen.Encapsulate(min);
            screen.Encapsulate(max);
            if (planes == 0) proj_bounds = screen; else proj_bounds.Encapsulate(screen);
            planes++;
        }
        return true;
    }

    public void ToShadow(float pz, float shadow_alpha, Shadow2DManager shadow_manager) {
        _savedPosition = transform.position;
        _inShadow = true;
        float depth = pz - _savedPosition.z;
        var shift = shadow_manager.ShadowShifting * depth;
        transform.position = new Vector3(_savedPosition.x + shift.x, _savedPosition.y + shift.y, pz - shadow_manager.ShadowSpaceDepth * 0.5f);
    }

    /// <summary>
    /// Puts the caster back where it was before ToShadow, when restore is set.
    /// </summary>
    public void FromShadow(bool restore) {
        if (restore && _inShadow) {
            transform.position = _savedPosition;
        }
        _inShadow = false;
    }
}
