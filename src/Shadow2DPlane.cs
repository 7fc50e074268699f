/*
 * A shadow plane: a quad on this object, plus a Camera on the same object that renders the
 * registered casters while they are switched into shadow form. The manager calls UpdatePlane every
 * LateUpdate, which gathers the casters' projected bounds, fits the camera's orthographic window
 * and texture size to them, and moves the object to follow the main camera. Around this camera's
 * render, OnPreCull calls ToShadow on the casters and OnPostRender calls FromShadow. When no
 * RenderTexture is used, OnPostRender also copies the rendered pixels into a Texture2D. In filter
 * mode no texture is kept, and the quad uses FilterMaterial.
 */
using UnityEngine;
using Beldero.Utils;
using System.Collections.Generic;

public class Shadow2DPlane : MonoBehaviour {
	[HideInInspector]
	public HashSet<Shadow2DCaster> Casters = new HashSet<Shadow2DCaster>();
	public Camera cam { get; private set; }

	public Color ShadowColor = new Color( 0, 0, 0, 0.5f );
	private Texture2D tex_2d;
	private RenderTexture tex_rt;
	public float MaxResolution = 1.0f;
	public bool use_rt;
	public bool Fullscreen;
	private Renderer plane_renderer;
	private MeshFilter plane_meshfilter;
	public Mesh PlaneMesh { get {
			return plane_meshfilter != null ? plane_meshfilter.sharedMesh : null;
		} }
	public Shader CasterShader;
	public string CasterShaderTag;

	private Material TexturedMaterial;
	private Material FilterMaterial;

	Vector3[] plane_vertices = new Vector3[4];

	public void AddCaster( Shadow2DCaster caster  ) {
		Casters.Add( caster );
	}

	public void RemoveCaster( Shadow2DCaster caster  ) {
		Casters.Remove( caster );
	}

	/// <summary>
	/// Runs once: a non-null plane_renderer marks setup as done. The mesh starts as a 2x2 quad
	/// around the origin, and UpdatePlaneVertices later replaces its vertices.
	/// </summary>
	void SetupRenderer( Shadow2DManager shadow_manager ) {
		if (plane_renderer != null) {
			return;
		}
		shadow_manager.CheckShaders ();
		TexturedMaterial = new Material (shadow_manager.PlaneShader);
		FilterMaterial = new Material (shadow_manager.FilterShader);
		plane_meshfilter = gameObject.EnsureComponent<MeshFilter> ();
		plane_meshfilter.sharedMesh = MeshUtils.SpriteMesh (new Rect (-1, -1, 2, 2), false);
		plane_renderer = gameObject.EnsureComponent<MeshRenderer> ();
	}

	/// <summary>
	/// A texture of the wrong size is destroyed and false is returned so the caller recreates it.
	/// Null also returns false.
	/// </summary>
	bool ValidateTexture( Texture tex, int width, int height ) {
		if( tex == null ) {
			return false;
		}
		if( tex.width == width && tex.height == height ) {
			return true;
		}
		UnityEngine.Object.Destroy( tex );
		return false;
	}

	/// <summary>
	/// A texture is kept only when a positive size is requested outside filter mode; otherwise both
	/// kinds are released. Setup(0,0) from Awake therefore leaves the material untextured and the
	/// camera rendering to the screen.
	/// </summary>
	void SetupTexture( Shadow2DManager shadow_manager, int width, int height ) {
		if (width > 0 && height > 0 && !shadow_manager.AsFilter) {
			if (use_rt) {
				if (!ValidateTexture (tex_rt, width, height)) {
					tex_rt = new RenderTexture (width, height, 24, RenderTextureFormat.ARGB32);
					if (tex_rt) {
						tex_rt.wrapMode = TextureWrapMode.Clamp;
						ClearRenderTexture (tex_rt);
					}
				}
				// If the RenderTexture could not be created, use_rt is switched off and the
				// Texture2D path below takes over.
				use_rt = tex_rt != null;
			}

			if (!use_rt && !ValidateTexture (tex_2d, width, height)) {
				tex_2d = new Texture2D (width, height, TextureFormat.ARGB32, false);
				tex_2d.wrapMode = TextureWrapMode.Clamp;
			}

			// Only the kind of texture in use is kept; the other is disposed.
			if (use_rt) {
				if (tex_2d != null) {
					tex_2d = ObjectUtils.Dispose (tex_2d);
				}
			} else {
				if (tex_rt != null) {
					tex_rt = ObjectUtils.Dispose (tex_rt);
				}
			}
		} else {
			if (tex_2d != null) {
				tex_2d = ObjectUtils.Dispose (tex_2d);
			}
			if (tex_rt != null) {
				tex_rt = ObjectUtils.Dispose (tex_rt);
			}
		}

		var texture = use_rt ? (Texture)tex_rt : tex_2d;
		TexturedMaterial.mainTexture = texture;
		// On the Texture2D path the camera has no target texture, and OnPostRender copies from the
		// current target. pixelRect matches the texture size, so the region read starts at 0,0.
		cam.targetTexture = use_rt ? tex_rt : null;
		if (texture != null) {
			cam.pixelRect = new Rect ( 0, 0, texture.width, texture.height );
		}
	}

	/// <summary>
	/// Clears both colour and depth of the new target to transparent, then restores the previously
	/// active target.
	/// </summary>
	static void ClearRenderTexture( RenderTexture rt ) {
		var save_rt = RenderTexture.active;
		RenderTexture.active = rt;
		GL.Clear( true, true, Color.clear );
		RenderTexture.active = save_rt;
	}

	void Setup( int width = 0, int height = 0 ) {
		var shadow_manager = Shadow2DManager.Instance;
		if (cam == null) {
			cam = this.EnsureComponent<Camera> ();
		}
		SetupRenderer( shadow_manager );
		SetupTexture( shadow_manager, width, height );
	}

	/// <summary>
	/// Releases the textures, both materials, the quad mesh and the renderer's GameObject.
	/// </summary>
	void Cleanup() {
		if (tex_rt != null) {
			tex_rt = ObjectUtils.Dispose (tex_rt);
		}
		if (tex_2d != null) {
			tex_2d = ObjectUtils.Dispose (tex_2d);
		}
		TexturedMaterial = ObjectUtils.Dispose (TexturedMaterial);
		FilterMaterial = ObjectUtils.Dispose (FilterMaterial);
		ObjectUtils.Dispose (PlaneMesh);
		if (plane_renderer != null) {
			ObjectUtils.Dispose (plane_renderer.gameObject);
			plane_renderer = null;
		}
	}

	void OnEnable() {
		var shadow_manager = Shadow2DManager.Instance;
		if (shadow_manager != null) {
			shadow_manager.AddPlane (this);
		}
	}

	void OnDisable() {
		var shadow_manager = Shadow2DManager.Instance;
		if (shadow_manager != null) {
			shadow_manager.RemovePlane (this);
		}
	}

	void Awake () {
		Setup (0, 0);
	}

	void OnDestroy() {
		var shadow_manager = Shadow2DManager.Instance;
		if (shadow_manager != null) {
			shadow_manager.RemovePlane (this);
		}
		Cleanup ();
	}

	/// <summary>
	/// Casters update proj_bounds and planes by ref. planes stays -1 for a full-screen plane
	/// (Fullscreen or filter mode), which uses the main camera's whole pixelRect. Otherwise a
	/// screen rect under half a pixel wide or high hides the plane.
	/// </summary>
	public bool UpdatePlane( Shadow2DManager shadow_manager, float z_min, float z_max ) {
		var main_cam = Camera.main;
		var proj_bounds = new Bounds ();
		var planes = Fullscreen || shadow_manager.AsFilter ? -1 : 0;
		var proj = main_cam.projectionMatrix * main_cam.worldToCameraMatrix;
		var shadow_alpha = shadow_manager.AsFilter ? ShadowColor.a : 1.0f;
		var pz = transform.position.z;
		var visible = false;
		foreach (var caster in Casters) {
			visible |= caster.ShadowPossible (z_min, z_max, pz, shadow_alpha, shadow_manager, ref proj_bounds, ref planes, proj);
		}
		var screen_bounds = main_cam.pixelRect;
		if (planes >= 0) {
			screen_bounds = ProjToScreenBounds (main_cam, proj_bounds);
			visible &= screen_bounds.width > 0.5f & screen_bounds.height > 0.5f;
		}

		// The camera and renderer are enabled only while the plane is visible.
		cam.enabled = visible;
		plane_renderer.enabled = visible;

		if (!visible) {
			return visible;
		}

		if (planes >= 0) {
			var minmax = ScreenBoundsToPlanes (main_cam, screen_bounds);
			var near = 0.0f;
			var far = shadow_manager.ShadowSpaceDepth;
			// An orthographic window over the world-unit area of screen_bounds, with depth 0 to
			// ShadowSpaceDepth. OnPostRender resets it after one render.
			cam.projectionMatrix = Matrix4x4.Ortho (minmax.x, minmax.y, minmax.z, minmax.w, near, far);
		}

		CalculateSizes (main_cam, screen_bounds);
		plane_renderer.sharedMaterial = shadow_manager.AsFilter ? FilterMaterial : TexturedMaterial;
		plane_renderer.sharedMaterial.color = ShadowColor;
		return visible;
	}

	/// <summary>
	/// Maps proj_bounds from the -1..1 range to pixels, rounding outward and clamping to the
	/// screen. For example, with an 800-pixel width, min.x -0.5 gives floor(0.5*400)=200 and max.x
	/// 0.25 gives ceil(1.25*400)=500.
	/// </summary>
	Rect ProjToScreenBounds( Camera main_cam, Bounds proj_bounds ) {
		var width = (float)main_cam.pixelWidth;
		var height = (float)main_cam.pixelHeight;
		var xmin = Mathf.Floor( (proj_bounds.min.x + 1) * width * 0.5f );
		var ymin = Mathf.Floor( (proj_bounds.min.y + 1) * height * 0.5f );
		var xmax = Mathf.Ceil( (proj_bounds.max.x + 1) * width * 0.5f );
		var ymax = Mathf.Ceil( (proj_bounds.max.y + 1) * height * 0.5f );
		xmin = Mathf.Max( xmin, 0.0f );
		ymin = Mathf.Max( ymin, 0.0f );
		xmax = Mathf.Min( xmax, width );
		ymax = Mathf.Min( ymax, height );
		return new Rect( xmin, ymin, xmax - xmin, ymax - ymin );
	}

	/// <summary>
	/// Turns the pixel rect back into world-unit offsets from the main camera's centre, using the
	/// orthographic half-height and the aspect ratio. At 800x600 with orthographicSize 5, hsize is
	/// 6.667, and xMin 200 maps to (0.5-1)*6.667 = -3.33.
	/// </summary>
	Vector4 ScreenBoundsToPlanes( Camera main_cam, Rect screen_bounds ) {
		var width = (float)main_cam.pixelWidth;
		var height = (float)main_cam.pixelHeight;
		var ratio = width / height;
		var hsize = main_cam.orthographicSize * ratio;
		var vsize = main_cam.orthographicSize;
		var xmin = ((screen_bounds.xMin) / width * 2.0f - 1.0f) * hsize;
		var xmax = ((screen_bounds.xMax) / width * 2.0f - 1.0f) * hsize;
		var ymin = ((screen_bounds.yMin) / height * 2.0f - 1.0f) * vsize;
		var ymax = ((screen_bounds.yMax) / height * 2.0f - 1.0f) * vsize;
		return new Vector4( xmin, xmax, ymin, ymax );
	}

	/// <summary>
	/// Scales the rect so its longer side fits the budget. With a budget of 960, a 1600x800 rect
	/// gives ratio 0.6 and a 960x480 texture, while a 400x200 rect stays 400x200.
	/// </summary>
	void CalculateSizes( Camera main_cam, Rect screen_bounds ) {
		var xsize = Mathf.CeilToInt( screen_bounds.width );
		var ysize = Mathf.CeilToInt( screen_bounds.height );
		var maxv = Mathf.Max( xsize, ysize );
		var resolution = Mathf.Min( ResolutionBudget( main_cam ), maxv );
		var ratio = (float)resolution / maxv;
		var width = Mathf.Min( Mathf.CeilToInt( ratio * xsize ), resolution );
		var height = Mathf.Min( Mathf.CeilToInt( ratio * ysize ), resolution );

		Setup( width, height );
		// The object takes the main camera's position and rotation but keeps its own local z, so
		// the plane stays at its depth while its camera shares the main camera's view axis.
		var my_transform = transform;
		var save_z = my_transform.localPosition.z;
		var main_cam_transform = main_cam.transform;
		my_transform.position = main_cam_transform.position;
		my_transform.rotation = main_cam_transform.rotation;
		my_transform.localPosition = new Vector3( my_transform.localPosition.x, my_transform.localPosition.y, save_z );
	}

	/// <summary>
	/// A MaxResolution above 1 is a pixel count; otherwise it is a fraction of the larger screen
	/// side. Either way the result is capped at that side: at 1920x1080, 0.5 gives 960 and 4096
	/// gives 1920.
	/// </summary>
	int ResolutionBudget( Camera main_cam ) {
		var width = Mathf.Max( main_cam.pixelWidth, main_cam.pixelHeight );
		return Mathf.CeilToInt( Mathf.Min( MaxResolution > 1.0f ? MaxResolution : MaxResolution * width, width ) );
	}

	/// <summary>
	/// Projects the shadow camera's viewport corners, at the plane's distance from the main camera,
	/// into plane-local space, so the quad covers what that camera rendered. dz becomes their local
	/// z.
	/// </summary>
	void UpdatePlaneVertices( float dz = 0 ) {
		var main_cam = Camera.main;
		var plane_transform = transform;
		var dcz = plane_transform.position.z - main_cam.transform.position.z;

		plane_vertices [0] = ProjectVertex( main_cam, plane_transform, 0f, 0f, dcz, dz );
		plane_vertices [1] = ProjectVertex( main_cam, plane_transform, 0f, 1f, dcz, dz );
		plane_vertices [2] = ProjectVertex( main_cam, plane_transform, 1f, 1f, dcz, dz );
		plane_vertices [3] = ProjectVertex( main_cam, plane_transform, 1f, 0f, dcz, dz );
		plane_meshfilter.sharedMesh.vertices = plane_vertices;
		plane_meshfilter.sharedMesh.bounds = new Bounds();
	}

	Vector3 ProjectVertex( Camera main_cam, Transform tfm, float x, float y, float z, float dz ) {
		var point = cam.ViewportToWorldPoint (new Vector3 (x, y, z)); // point in world
		point = tfm.InverseTransformPoint (point);                   // point in plane coordinates
		point.z = dz;
		return point;
	}

	Transform save_parent;
	/// <summary>
	/// OnPreCull and OnPostRender bracket this object's camera render. The parent is detached here
	/// and restored in OnPostRender.
	/// </summary>
	void OnPreCull() {
		var shadow_manager = Shadow2DManager.Instance;
		save_parent = transform.parent;
		transform.parent = null;

		var shadow_alpha = shadow_manager.AsFilter ? ShadowColor.a : 1.0f;
		var pz = transform.position.z;
		foreach (var caster in Casters) {
			if( caster.CanCast ) {
				caster.ToShadow( pz, shadow_alpha, shadow_manager );
			}
		}

		// While the casters render, the quad's vertices sit at negative infinity on local z.
		// OnPostRender puts them back at 0.
		UpdatePlaneVertices (float.NegativeInfinity);
		// Global shader values are reset to white for shaders that read these names.
		Shader.SetGlobalColor ("_Color", Color.white);
		Shader.SetGlobalTexture ("_MainTex", Texture2D.whiteTexture);
		Shader.SetGlobalTexture ("_AlphaMap", Texture2D.whiteTexture);
		Shader.SetGlobalTexture ("_MainTex_Alpha", Texture2D.whiteTexture);
	}

	void OnPostRender() {
		if (tex_2d != null) {
			// Copies the just-rendered pixels from the active target into tex_2d, then uploads
			// them with Apply.
			tex_2d.ReadPixels (new Rect (0.0f, 0.0f, tex_2d.width, tex_2d.height), 0, 0, false);
			tex_2d.Apply (false);
		}
		UpdatePlaneVertices ();
		foreach (var caster in Casters) {
			if( caster.CanCast ) {
				caster.FromShadow( true );
			}
		}
		transform.parent = save_parent;
		// Rect and matrices are reset after each render; UpdatePlane sets the projection again
		// next frame.
		cam.rect = new Rect(0, 0, 1, 1);
		cam.ResetProjectionMatrix ();
		cam.ResetWorldToCameraMatrix ();
	}
}
