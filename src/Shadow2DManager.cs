/*
 * Each LateUpdate, orders the registered shadow planes by z, lets each plane decide whether it has
 * anything to show, and sets up the cameras that render the planes relative to Camera.main. Planes
 * join and leave through AddPlane and RemovePlane, and the visible ones are packed into the reused
 * PlaneSlices list. Every plane camera gets a depth just below the main camera's, so shadows
 * render before the main view. In filter mode, extra slice cameras render the main scene in z
 * bands between consecutive planes, and the main camera's far clip is cut back to the last plane.
 * Leaving filter mode restores the main camera's saved clear flags and far clip.
 */
using UnityEngine;
using Beldero.Utils;
using System.Collections.Generic;
using System.Linq;

[MonoBehaviourSingletonAttribute (OnlyActive = false, AutoCreate = true)]
public class Shadow2DManager : MonoBehaviourSingleton<Shadow2DManager> {
	[HideInInspector]
	public List<Shadow2DPlane> Planes = new List<Shadow2DPlane> ();
	public float ShadowFading;
	public float ShadowSpaceDepth = 0.01f;
	public Transform LightObject;
	public Vector2 ShadowShifting = Vector2.one;
	public LayerMask ShadowLayers = ~0;

	/// <summary>
	/// WasFilter, farClipDistance and clear_flags keep the main camera's settings from before
	/// filter mode. They are saved only on the frame filter mode is entered, so they hold the
	/// original values rather than the ones this class writes every frame.
	/// </summary>
	private bool WasFilter = false;
	private float farClipDistance = -1;
	private CameraClearFlags clear_flags = CameraClearFlags.SolidColor;
	public bool AsFilter;
	public Shader FilterShader;
	public Shader AlphaClearShader;
	public Shader PlaneShader;
	public Shader CasterShader;
	public string CasterShaderTag;
	private Material AlphaClearMaterial = null;
	/// <summary>
	/// The list grows but never shrinks. Entries past the current visible count are emptied each
	/// frame and their slice cameras disabled, so cameras are reused instead of created again.
	/// </summary>
	private List<PlaneSlice> PlaneSlices = new List<PlaneSlice>();

	public void AddPlane( Shadow2DPlane plane ) {
		Planes.Add( plane );
	}

	public void RemovePlane( Shadow2DPlane plane ) {
		Planes.Remove( plane );
	}

	private class PlaneSlice {
		public Shadow2DPlane plane;
		public Camera slice_cam;
	}

	private Camera CreateSliceCamera() {
		var go = new GameObject("SliceCamera");
		go.transform.ResetToParent( this.transform );
		return go.AddComponent<Camera>();
	}

	private bool shaders_checked = false;
	/// <summary>
	/// Looks up by name any shader left unassigned in the inspector, once only. Later calls return
	/// at once, even if Find found nothing.
	/// </summary>
	public void CheckShaders() {
		if ( shaders_checked ) {
			return;
		}
		if (!FilterShader) {
			FilterShader = Shader.Find ("Shadow2D/Filter");
		}

		if (!AlphaClearShader) {
			AlphaClearShader = Shader.Find ("Shadow2D/AlphaClear");
		}

		if(!PlaneShader) {
			PlaneShader = Shader.Find ("Shadow2D/Plane");
		}

		if(!CasterShader) {
			CasterShader = Shader.Find( "Shadow2D/Caster" );
		}

		shaders_checked = true;
	}

	void LateUpdate() {
		CheckShaders ();
		if (AlphaClearMaterial == null) {
			AlphaClearMaterial = new Material (AlphaClearShader);
		}
		var main_cam = Camera.main;
		var main_cam_pos = main_cam.transform.position;
		var main_cam_rot = main_cam.transform.rotation;
		float zNear, zFar;
		if (!AsFilter) {
			if (WasFilter) {
				main_cam.clearFlags = clear_flags;
				main_cam.farClipPlane = farClipDistance;
			}
			zNear = main_cam_pos.z + main_cam.nearClipPlane;
			zFar = main_cam_pos.z + main_cam.farClipPlane;
		} else {
			if (!WasFilter) {
				clear_flags = main_cam.clearFlags;
				farClipDistance = main_cam.farClipPlane;
			}
			zNear = main_cam_pos.z + main_cam.nearClipPlane;
			// In filter mode the main camera's far clip is overwritten at the end of every frame,
			// so the saved original gives zFar.
			zFar = main_cam_pos.z + farClipDistance;
		}
		WasFilter = AsFilter;

		// Largest z first, so slice 0 is the plane with the greatest z.
		Planes.Sort((p0, p1) => -p0.transform.position.z.CompareTo( p1.transform.position.z ));

		var plane_slice_amount = 0;
		for (int i = 0; i < Planes.Count; i++) {
			var plane = Planes [i];
			// Planes that report nothing visible get no slice and no camera setup this frame.
			if (plane.UpdatePlane (this, zNear, zFar)) {
				if (PlaneSlices.Count <= plane_slice_amount) {
					PlaneSlices.Add (new PlaneSlice ());
				}
				PlaneSlices [plane_slice_amount].plane = plane;
				plane_slice_amount++;
			}
		}
		for (int i = plane_slice_amount; i < PlaneSlices.Count; i++) {
			var slice = PlaneSlices [i];
			slice.plane = null;
			if (slice.slice_cam != null) {
				slice.slice_cam.enabled = false;
			}
		}

		var lastClipPlane = zNear;
		var farClipPlane = zFar;
		for (int i = 0; i < plane_slice_amount; i++) {
			// index counts backwards, so the first slice gets the lowest depth and renders first.
			// With 3 visible planes, i=0 gets index 2 and depth main-0.75, and i=2 gets index 0
			// and depth main-0.25. Every depth stays below the main camera's.
			var index = plane_slice_amount - ( i + 1 );
			var slice = PlaneSlices [i];
			var plane = slice.plane;
			var cam = plane.cam;

			cam.backgroundColor = Color.clear;
			cam.clearFlags = AsFilter ? CameraClearFlags.Nothing : CameraClearFlags.SolidColor;
			cam.cullingMask = (int)ShadowLayers;
			cam.nearClipPlane = 0;
			cam.farClipPlane = ShadowSpaceDepth;
			cam.orthographic = true;
			cam.orthographicSize = main_cam.orthographicSize;
			cam.aspect = main_cam.aspect;
			if (AsFilter) {
				cam.rect = main_cam.rect;
			}
			cam.depth = main_cam.depth - ((index + 1) / (plane_slice_amount + 1.0f));

			// A plane's own shader and tag override the manager's. A replacement is applied only
			// if either one is set.
			var shadowShader = plane.CasterShader != null ? plane.CasterShader : CasterShader;
			var tag = string.IsNullOrEmpty(plane.CasterShaderTag) ? CasterShaderTag : plane.CasterShaderTag;
			if ( shadowShader != null || !string.IsNullOrEmpty(tag) ) {
				cam.SetReplacementShader(shadowShader, tag);
			}else{
				cam.ResetReplacementShader();
			}

			// The slice camera renders the main layers between this plane's z and the previous
			// plane's z, or zFar for the first plane, expressed as distances from the main camera.
			lastClipPlane = cam.transform.position.z;
			var slice_cam = slice.slice_cam;
			if (AsFilter) {
				if (slice_cam == null) {
					slice_cam = CreateSliceCamera ();
					slice.slice_cam = slice_cam;
					slice_cam.gameObject.AddComponent<Shadow2DAlphaClearer> ().AlphaClearMaterial = AlphaClearMaterial;
				}
				slice_cam.transform.position = main_cam_pos;
				slice_cam.transform.rotation = main_cam_rot;
				slice_cam.enabled = true;
				slice_cam.backgroundColor = main_cam.backgroundColor;
				// Only the first slice clears, using the main camera's original flags; later
				// slices draw over it.
				slice_cam.clearFlags = i == 0 ? clear_flags : CameraClearFlags.Nothing;
				slice_cam.cullingMask = main_cam.cullingMask;
				slice_cam.nearClipPlane = lastClipPlane - main_cam_pos.z;
				slice_cam.farClipPlane = farClipPlane - main_cam_pos.z;
				slice_cam.orthographic = true;
				slice_cam.orthographicSize = main_cam.orthographicSize;
				slice_cam.aspect = main_cam.aspect;
				slice_cam.rect = main_cam.rect;
				// The extra 0.5 places each slice camera just before its plane camera. With 2
				// planes: slice 0 at d-0.833, plane 0 at d-0.667, slice 1 at d-0.5, plane 1 at
				// d-0.333.
				slice_cam.depth = main_cam.depth - ((index + 1.5f) / (plane_slice_amount + 1.0f));
			} else {
				if (slice_cam != null) {
					slice_cam.enabled = false;
				}
			}
			farClipPlane = lastClipPlane;
		}

		// The main camera then draws only what lies in front of the last plane, without clearing.
		// With no visible planes, lastClipPlane is still zNear.
		if (AsFilter) {
			main_cam.clearFlags = CameraClearFlags.Nothing;
			main_cam.farClipPlane = lastClipPlane - main_cam_pos.z;
		}
	}
}
