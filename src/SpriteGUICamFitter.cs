/*
 * Before its camera culls, narrows the camera's viewport by the edges of optional GUI widgets seen
 * through GUI_Camera. It then moves and resizes the orthographic camera so that TargetRect fills
 * the vertical span of what remains. Nothing happens without a camera, a GUI_Camera or a non-zero
 * TargetRect.
 */
using UnityEngine;
using Beldero.Utils;

public class SpriteGUICamFitter : MonoBehaviour {
	public SpriteGUIWidget AnchorUp;
	public SpriteGUIWidget AnchorDown;
	public SpriteGUIWidget AnchorLeft;
	public SpriteGUIWidget AnchorRight;

	public float MarginUp = 1.0f;
	public float MarginDown = 1.0f;
	public float MarginLeft = 1.0f;
	public float MarginRight = 1.0f;

	public Camera GUI_Camera;
	public Rect TargetRect;

	private Camera cam;

	void Start () {
		cam = GetComponent<Camera> ();
	}

	void OnPreCull () {
		FitCam ();
	}

	void FitCam() {
		if (!cam) {
			return;
		}
		if (!GUI_Camera) {
			return;
		}
		if (TargetRect.size.magnitude <= float.Epsilon) {
			return;
		}

		// Anchors can only shrink cr. A margin of -1 picks the widget's lower or left edge and +1
		// its upper or right edge; other values scale from the widget's centre.
		var cr = cam.rect;
		if (AnchorUp) {
			cr.yMax = Mathf.Min (cr.yMax, CalcBorderPos (AnchorUp, -MarginUp).y);
		}
		if (AnchorDown) {
			cr.yMin = Mathf.Max (cr.yMin, CalcBorderPos (AnchorDown, MarginDown).y);
		}
		if (AnchorRight) {
			cr.xMax = Mathf.Min (cr.xMax, CalcBorderPos (AnchorRight, -MarginRight).x);
		}
		if (AnchorLeft) {
			cr.xMin = Mathf.Max (cr.xMin, CalcBorderPos (AnchorLeft, MarginLeft).x);
		}

		// The bottom and top centres of the full rect, expressed relative to cr. With cr spanning
		// 0.2 to 0.8, they become -0.333 and 1.333.
		var cr_y0 = new Vector2 (cam.rect.center.x, cam.rect.yMin);
		var cr_y1 = new Vector2 (cam.rect.center.x, cam.rect.yMax);
		var cr_y0_rel = (cr_y0 - cr.position).Div (cr.size);
		var cr_y1_rel = (cr_y1 - cr.position).Div (cr.size);

		// Mapped onto TargetRect's current viewport rect, these give where the full viewport edges
		// must fall for TargetRect to fill cr. The camera is centred between them, with half their
		// distance as its orthographic size.
		var rect = ProjectBounds (TargetRect.ToBounds (0, 0), Matrix4x4.identity, cam).ToRect ();
		cr_y0 = cr_y0_rel.Mul (rect.size) + rect.position;
		cr_y1 = cr_y1_rel.Mul (rect.size) + rect.position;

		Vector3 bounds_min = cam.ViewportToWorldPoint (cr_y0);
		Vector3 bounds_max = cam.ViewportToWorldPoint (cr_y1);
		transform.position = (bounds_max + bounds_min) * 0.5f;
		cam.orthographicSize = (bounds_max - bounds_min).magnitude * 0.5f;
	}

	Vector3 Proj( Vector2 v ) {
		return cam.ViewportToWorldPoint( v );
	}

	Vector3 CalcBorderPos( SpriteGUIWidget widget, float margin ) {
		var trs = widget.transform.localToWorldMatrix;
		var bounds = widget.GetBounds();
		var proj_bounds = ProjectBounds( bounds, trs, GUI_Camera );
		return proj_bounds.center + proj_bounds.extents * margin;
	}

	/// <summary>
	/// The first corner sets the centre instead of being encapsulated into a default Bounds, so the
	/// origin is not pulled into the result.
	/// </summary>
	Bounds ProjectBounds( Bounds b, Matrix4x4 m, Camera c ) {
		var proj_bounds = new Bounds ();
		for( int iz = 0; iz <= 1; iz++ ) {
			for (int iy = 0; iy <= 1; iy++) {
				for (int ix = 0; ix <= 1; ix++) {
					var point_orig = m.MultiplyPoint3x4 (b.vertex (ix, iy, iz));
					var vp_pt = c.WorldToViewportPoint( point_orig );
					if( ix == 0 & iy == 0 & iz == 0 ) {
						proj_bounds.center = vp_pt;
					} else {
						proj_bounds.Encapsulate( vp_pt );
					}
				}
			}
		}
		return proj_bounds;
	}
}
