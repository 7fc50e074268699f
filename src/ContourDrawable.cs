using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.EventSystems;
using System.IO;
using System.Collections.Generic;
using System;
using System.Threading;
using Beldero.Utils;

public class ContourDrawable : MonoBehaviour {

	/// <summary>
	/// The painter queue is one above the drawing zone queue, so canvas tiles render after the zone
	/// and strokes appear on top of it.
	/// </summary>
	public const int RenderQueue_DrawingZone = 5000;
	public const int RenderQueue_Painter = 5001;
	
	/// <summary>
	/// Read directly by nearly every member (template material, metadata, mode flags), so it must
	/// be assigned before any drawing, baking or saving call.
	/// </summary>
	public ContourDerivativeInfo deriv_info;
	 
	public Material ZoneMaterialOverride;
	/// <summary>
	/// An assigned override wins; otherwise the material comes from the settings singleton, and
	/// BakeTextures reads its _ColorR/_ColorG/_ColorB/_ColorA colours.
	/// </summary>
	public Material ZoneMaterial { get {
		if (ZoneMaterialOverride) return ZoneMaterialOverride;
		return  MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance.DrawingZoneMaterial;
	} }
	
	public float SpatialResolution = 1.0f;

	/// <summary>
	/// Cache of FinalSpatialResolution; a value of zero or below means not computed yet, and
	/// neither Dispose nor ResetDrawable clears it, so the first result sticks for this instance.
	/// </summary>
	float _FinalSpatialResolution = -1.0f;
	public float FinalSpatialResolution {
		get {
			// The formula is chosen once per instance depending on whether performance has been
			// measured, and the result is always clamped to the settings' minimum and maximum.
			if (_FinalSpatialResolution <= 0.0f) {
				var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
				if (ContourAnalyzisSettings.PerformanceMeasured)
					_FinalSpatialResolution = CalcSpatialResolution_Auto(cas);
				else
					_FinalSpatialResolution = CalcSpatialResolution_Old(cas);
				_FinalSpatialResolution = Mathf.Clamp(_FinalSpatialResolution,cas.SpatialResolutionMin,cas.SpatialResolutionMax);
			}
			return _FinalSpatialResolution;
		}
	}
	/// <summary>
	/// Uses the larger of the global automatic factor and how many times the zone's screen-size
	/// pixel count exceeds the baking budget. Example: zone projects to 2000x1500 = 3,000,000
	/// pixels with a budget of 1,000,000, so size_factor is 3; with AutoSpatialResolution 2 the
	/// result is SpatialResolution*3.
	/// </summary>
	float CalcSpatialResolution_Auto(ContourAnalyzisSettings cas) {
		float total_mips = ContourAnalyzisSettings.AutoSpatialResolution;
		float max_mips = ContourAnalyzisSettings.MaxBakingPixels;
		// A budget of zero or less falls back to the screen's pixel count.
		if (max_mips <= 0.0f) max_mips = Screen.width*Screen.height;
		CalcRequiredTextureSize(out int w,out int h,out float scaledW,out float scaledH,1.0f);
		float size_factor = Mathf.Max(1.0f,w*h/max_mips);
		return SpatialResolution * Mathf.Max(total_mips,size_factor);
	}
	/// <summary>
	/// Multiplies the local and global factors, then divides by the display density ratio capped at
	/// 1. Example: ppc 40 against a platform value of 80 gives current_scale 0.5, so sr doubles; a
	/// ppc at or above the platform value leaves sr unchanged.
	/// </summary>
	float CalcSpatialResolution_Old(ContourAnalyzisSettings cas) {
		var sr = SpatialResolution * cas.SpatialResolution;
		var ppc = cas.PixelsPerCm;
		// An override of zero or more replaces the settings value; a ppc of zero or less skips the
		// density correction entirely.
		if (deriv_info.PixelsPerCmOverride >= 0.0f) ppc = deriv_info.PixelsPerCmOverride;
		if (ppc > 0.0f) {
			float current_scale = ppc / PlatformUtils.PixelsPerCm;
			sr /= Mathf.Min(current_scale,1.0f);
		}
		return sr;
	}
	
	/// <summary>
	/// Static, so one subscriber hears strokes from every instance; x and y are canvas pixels
	/// multiplied by the canvas object's x scale, which MyDraw divides back out.
	/// </summary>
	public static event EventHandler<PainterDrawEventArgs> OnPainterDraw;
	
	public class PainterDrawEventArgs : EventArgs {
		public float x;
		public float y;
		public int brushId;
		public Color32 brushColor;
	}
	
	public static event EventHandler<PainterDrawEventArgs> OnPainterErase;
	/// <summary>
	/// Raised by PaintNow after a stroke frame changed pixels (only when completeness is not
	/// computed nonstop) and by AutoWin before each point.
	/// </summary>
	public static event Action OnPencilDrew;

	public float Completeness { get; set; }
	public bool IsComplete { get; set; }
	public bool CompletenessIsCalculated { get; private set; }
	public bool NextOnComplete { get; private set; }
	
	public float FadeAlpha { get; private set; }
	public int FadeDirection { get; set; }
	public bool IgnoreContourRadius { get; set; }
	
	public float TimeSinceMousePress { get; set; }
	
	/// <summary>
	/// Both counters are set from the worker's ref_count and are compared with the metadata totals
	/// in Update; they are serialized so they survive in the scene.
	/// </summary>
	[SerializeField]
	int ContourWeight;

	[SerializeField]
	int ContourCount;

	/// <summary>
	/// True when either this component's AutoDraw flag or the template's own reproduction flag is
	/// set.
	/// </summary>
	public bool ReproductionMode { get { return AutoDraw || deriv_info.ReproductionMode; } }

	/// <summary>
	/// The serialized sums hold alpha-weighted colour totals, so the getter returns their weighted
	/// mean per channel. Example: pixels r=200,a=255 and r=100,a=0 give sumRA/sumA = 200. It
	/// returns clear only while sumA is zero or below.
	/// </summary>
	public Color32 AverageColor {
		get {
			if (sumA <= 0.0f) return Color.clear;
			byte r = (byte)Mathf.Clamp(sumRA/sumA,0,255);
			byte g = (byte)Mathf.Clamp(sumGA/sumA,0,255);
			byte b = (byte)Mathf.Clamp(sumBA/sumA,0,255);
			return new Color32(r,g,b,255);
		}
		set {
			// Stores the byte values with a weight of 1, so the getter hands back the same r, g
			// and b bytes.
			AssignAverageColor(value.r,value.g,value.b,1.0f);
		}
	}
	
	public bool RecolorSubstituteFrames = true;
	
	/// <summary>
	/// Besides storing the sums, pushes the resulting colour to sibling objects whose names start
	/// with this object's name plus an underscore, keeping each sibling material's own alpha.
	/// </summary>
	void AssignAverageColor(float r,float g,float b, float a) {
		sumRA = r;
		sumGA = g;
		sumBA = b;
		sumA = a;
		
		if (!RecolorSubstituteFrames) return;
		Transform pt = transform.parent;
		if (pt == null) return;
		string prefix = name + "_";
		var color = (Color)AverageColor;
		for (int i=0;i<pt.childCount;i++) {
			Transform ptc = pt.GetChild(i);
			if (!ptc.name.StartsWith(prefix)) continue;
			var rndr = ptc.GetComponent<Renderer>();
			if (rndr == null) return;
			// Renderer.material gives this renderer its own material instance, so the shared
			// material is left untouched.
			var mat = rndr.material;
			if (!mat.HasProperty("_Color")) continue;
			mat.color = color.SetA(mat.color.a);
		}
	}
	
	public bool LookerStateSave { get; set; }
	
	[SerializeField]
	float sumRA;
	[SerializeField]
	float sumGA;
	[SerializeField]
	float sumBA;
	[SerializeField]
	float sumA;
	
	Mesh DrawingZoneMesh { get { return gameObject.GetMesh(); } }
	/// <summary>
	/// Without a template the bounds are centred on the local origin and sized from the main
	/// camera's visible world area mapped into local space; with a template they are the mesh's
	/// bounds.
	/// </summary>
	public Bounds DrawingZoneBounds { get {
		if (!HasTemplate) {
			// Falls back to Camera.current when no camera is tagged as main.
			var c = Camera.main;
			if (c == null) c = Camera.current;
			var screen_min = c.ScreenToWorldPoint(new Vector3(0,0));
			var screen_max = c.ScreenToWorldPoint(new Vector3(Screen.width,Screen.height));
			var w2l = transform.worldToLocalMatrix;
			var wp = transform.position;
			var lsz_x = new Vector3(screen_max.x-screen_min.x,0.0f,0.0f);
			var lsz_y = new Vector3(0.0f,screen_max.y-screen_min.y,0.0f);
			lsz_x = w2l.MultiplyVector(wp+lsz_x);
			lsz_y = w2l.MultiplyVector(wp+lsz_y);
			var lsz = new Vector3(lsz_x.magnitude,lsz_y.magnitude);
			return new Bounds(Vector3.zero,lsz);
		}
		return DrawingZoneMesh.CalculateBounds();
	} }
	/// <summary>
	/// The template case uses the mesh's FullUVRect extension; without a template the rect is the
	/// screen-sized bounds above.
	/// </summary>
	public Rect DrawingZoneFullRect { get {
		if (!HasTemplate) return DrawingZoneBounds.ToRect();
		return DrawingZoneMesh.FullUVRect();
	} }
	
	/// <summary>
	/// True only between the DrawingZone getter creating the zone object and Update or Dispose
	/// destroying it.
	/// </summary>
	public bool IsLiving { get {
		return _DrawingZone != null;
	} }
		
	public bool HasTemplate { get {
		return deriv_info.DstMat != null;
	} }
	public bool HasMesh { get {
		return DrawingZoneMesh != null;
	} }
	
	bool startedOnWidget = false;
	public bool AutoDraw = false;

	/// <summary>
	/// The pixmap exists in template mode and the canvas object in free mode once drawing has
	/// begun; both are built lazily, so merely reading painter or PaintingPixmap makes this true.
	/// </summary>
	public bool IsDrawingInitialized { get {
		return _PaintingPixmap != null || _canvas_coodrsys != null;
	} }
	/// <summary>
	/// Divides the zone rect by the texture size to get one pixel's local extent, converts it to
	/// world space and divides the diagonal length by sqrt 2. Example: rect 10x10, texture 100x100
	/// and unit scale give (0.1,0.1), length 0.1414, so 0.1.
	/// </summary>
	public float PixelSize { get {
		if (!IsDrawingInitialized) return 1.0f;
		var dzr = DrawingZoneFullRect;
		var tz = PaintingTextureSize;
		var pcs = dzr.size().Div((Vector2)tz);
		return transform.TransformDirection(pcs.To3D()).magnitude/Mathf.Sqrt(2.0f);
	} }
	
	/// <summary>
	/// Captured once in Update after drawing is initialised: the main camera's orthographic size in
	/// painting pixels and its offset from this object.
	/// </summary>
	public float CameraSize { get; private set; }
	public Vector3 CameraDiff { get; private set; }	// in world units
	bool CameraSizeInitialized = false;
	
	bool WasLoadedFromSave = false;
	
	public Material LoadedUserTextureMaterial { get; private set; }
	public bool LoadUserDataAtStart = false;
	
	/// <summary>
	/// Only true when loading at start was requested and a replacement material was actually built.
	/// </summary>
	public bool LoadedUserData { get { return LoadUserDataAtStart && LoadedUserTextureMaterial != null; } }
	public bool UserPaintingExists {
		get {
			// A template painting exists once its texture does; a free painting exists once the
			// tile painter does.
			if (HasTemplate) return PaintingTexture != null;
			return _painter != null;
		}
	}
	
	/// <summary>
	/// Assigning a shader can change the material's render queue, so the queue is saved and written
	/// back, keeping RenderQueue_DrawingZone and RenderQueue_Painter values through shader swaps.
	/// </summary>
	void SetShaderKeepQueue(Material mat,Shader shader) {
		int queue = mat.renderQueue;
		mat.shader = shader;
		mat.renderQueue = queue;
	}
	/// <summary>
	/// Projects the zone rect's width and height edges from the object's origin onto the main
	/// camera's screen and divides their pixel lengths by spatial_resolution. Example: a width edge
	/// spanning 800 screen pixels at resolution 2 gives scaledW 400 and w 400. Integer sizes are
	/// rounded and never below 1.
	/// </summary>
	void CalcRequiredTextureSize(out int w,out int h,out float scaledW,out float scaledH,float spatial_resolution = 1.0f) {
		var cam = Camera.main;
		var rect = DrawingZoneFullRect;
		var ltw = transform.localToWorldMatrix;
		var pos = transform.position;
		var proj_pos = cam.WorldToScreenPoint(pos);
		var sz1 = new Vector3(rect.width,0.0f,0.0f);
		var sz2 = new Vector3(0f,rect.height,0.0f);
		sz1 = ltw.MultiplyVector(sz1);
		sz2 = ltw.MultiplyVector(sz2);
		sz1 = cam.WorldToScreenPoint(pos+sz1) - proj_pos;
		sz2 = cam.WorldToScreenPoint(pos+sz2) - proj_pos;
		scaledW = sz1.To2D().magnitude/spatial_resolution;
		scaledH = sz2.To2D().magnitude/spatial_resolution;
		w = Mathf.Max(1,Mathf.RoundToInt(scaledW));
		h = Mathf.Max(1,Mathf.RoundToInt(scaledH));
	}
	
	/// <summary>
	/// Clears the worker's enabled flag so a running pass stops writing into this component's
	/// arrays.
	/// </summary>
	void OnDestroy() {
		StopProcessingThread();
	}
	void OnApplicationQuit() {
		StopProcessingThread();
	}
	
	public bool ShowHintAnimation = true;
	
	/// <summary>
	/// Runs on every change of DrawingEnabled. Turning off only releases brush collections and
	/// clears NextOnComplete if already complete; turning on builds or resumes drawing and sets the
	/// starting fade.
	/// </summary>
	void InitDrawing() {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (!DrawingEnabled && cas != null)
			cas.ClearBrushCollections(this);
		if (!DrawingEnabled && IsComplete) NextOnComplete = false;
		if (!DrawingEnabled || deriv_info.UseSource) {
			return;
		}
		
		// ResetDrawable clears _DrawingEnabled, so the flag is set back afterwards; the backing
		// field is used to avoid re-entering this method through the setter.
		if (!IsDrawingInitialized) {
			ResetDrawable();
			_DrawingEnabled = true;
		}
		
		// Still uninitialised after the reset means this is a first start, which arms
		// NextOnComplete and the hint animation.
		if (!IsDrawingInitialized) {
			NextOnComplete = true;
			if (ShowHintAnimation) {
				var hint_animator = MonoBehaviourSingleton<DrawableHintAnimator>.Instance;
				if (hint_animator != null) hint_animator.SetDrawable(this);
			}
		}
		// A loaded user texture or missing settings refuse drawing; the flag is cleared through
		// the field so InitDrawing is not run again.
		if (LoadedUserData || cas == null) {
			_DrawingEnabled = false;
			return;
		}
		if (Completeness >= cas.ResetCompletenessAt)
			NextOnComplete = false;
		// This filter mode is static on TextureTile, so it applies to tiles of every drawable.
		CanvasPainter.TextureTile.filter_mode = cas.PaintingFilterMode;
		
		if (NonemptyTiles == null) NonemptyTiles = new Dictionary<Vector2i,bool>();
		// This scenario flag resumes from the saved painting before sizing, so a loaded texture
		// fixes the painting size.
		if (ScenarioPlayer.GetBoolVar("[DontDrawFromScratch]",false)) {
			LoadUserPainting();
		}
		// Sizes the painting from the current camera projection, unless a painting texture already
		// exists, in which case its size wins.
		RecalculatePaintingTextureSize();
		// Marked as calculated so a finished background pass is not applied until a stroke, MySave
		// or the nonstop mode clears this flag.
		CompletenessIsCalculated = true;
		FadeDirection = +1;
		// Template mode swaps in the painting material unless the zone object already exists;
		// reproduction starts fully visible with the marker set to the template's most common
		// colour, while normal drawing starts at alpha 0 and Update fades it in.
		if (HasTemplate) {
			if (!IsLiving)
				GetComponent<Renderer>().sharedMaterial = PaintingMaterial;
			if (deriv_info.ReproductionMode) {
				cas.MarkerColor = deriv_info.MostCommonColor;
				ApplyFadeAlpha(1.0f,1.0f);
			} else ApplyFadeAlpha(0.0f,1.0f);
		} else {
			// Free mode starts at alpha 0 only when tiles already exist, such as after loading;
			// reading painter here creates the tile painter.
			if (deriv_info.ReproductionMode) ApplyFadeAlpha(1.0f,1.0f);
			else if (painter.Tiles.Count != 0) ApplyFadeAlpha(0.0f,1.0f);
			else ApplyFadeAlpha(1.0f,1.0f);
		}
	}
	
	bool started = false;
	
	/// <summary>
	/// Removes this object's collider (the drawing zone gets its own box collider) and disables any
	/// Uni2DSprite before loading a saved painting if requested.
	/// </summary>
	void Start() {
		ObjectUtils.TryDestroy(GetComponent<Collider>());
		var u2dSprite = GetComponent<Uni2DSprite>();
		if (u2dSprite != null) u2dSprite.enabled = false;
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (LoadUserDataAtStart || cas == null) {
			ForceLoadUserPainting();
		}
		// Unity calls OnEnable before Start, so this flag keeps OnEnable from loading until Start
		// has run once.
		started = true;
	}
	
	void OnEnable() {
		if (!started) return;
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (LoadUserDataAtStart || cas == null) {
			ForceLoadUserPainting();
		}
	}
	
	/// <summary>
	/// Shows the saved result without enabling drawing: the save is read into a non-readable GPU
	/// texture, then either an unlit material shows it or, when no save exists, a copy of the
	/// current material is switched to the not-found shader with antialiasing. In template mode
	/// without a live zone the component is then disabled, which stops Update.
	/// </summary>
	public void ForceLoadUserPainting() {
		// Reproduction drawings have no saved painting.
		if (deriv_info.ReproductionMode) return;
		if (!deriv_info.UseSource && LoadedUserTextureMaterial == null) {
			LoadUserPainting(true);
			if (HasTemplate && !IsLiving) {
				if (UserPaintingExists) {
					var mat = new Material(Shader.Find("Unlit/TintedTextureShader")).MarkGC();
					mat.mainTexture = PaintingTexture;
					LoadedUserTextureMaterial = mat;
					GetComponent<Renderer>().sharedMaterial = mat;
					// Recording that user data was loaded makes InitDrawing refuse drawing later.
					LoadUserDataAtStart = true;
				} else {
					var shader = Shader.Find("Custom/UserTexturesNotFound");
					if (shader != null) {
						var mat = GetComponent<Renderer>().sharedMaterial.CopyMaterial().MarkGC();
						SetShaderKeepQueue(mat,shader);
						mat.EnableKeyword("VECTOR_AA");
						mat.DisableKeyword("VECTOR_ON");
						UpdateAA(mat);
						LoadedUserTextureMaterial = mat;
						GetComponent<Renderer>().sharedMaterial = mat;
						// The updater keeps _AA_Size current, presumably as the view changes,
						// through UpdateAA.
						if (UpdateAntialiasing) {
							var aa_updater = this.EnsureComponent<AntialiasUpdater>();
							aa_updater.drawable = this;
						}
					}
				}
				enabled = false;
			}
		}
	}
	/// <summary>
	/// Sets _AA_Size from MaskDFSize divided by the current required texture size, times
	/// 0.003921569 and 2. Example: MaskDFSize (512,512) over (256,256) gives (2,2), length 2.828,
	/// so about 0.0222. BakeTextures uses the same formula.
	/// </summary>
	internal void UpdateAA(Material mat) {
		if (mat.HasProperty("_AA_Size")) {
			CalcRequiredTextureSize(out int w,out int h,out float sw,out float sh);
			var scale = new Vector2(w,h);
			var pix_size = (0.003921569f*deriv_info.MaskDFSize.Div(scale).magnitude)*2.0f;
			mat.SetFloat("_AA_Size",pix_size);
		}
	}
    
	public bool UpdateAntialiasing = false;
	
	/// <summary>
	/// Guards re-entry: the PaintingPixmap getter and the reproduction PaintingMaterial getter both
	/// call this method while they are being built from inside it.
	/// </summary>
	bool UpdatePaintingTexture_RecursionLock = false;
    void UpdatePaintingTexture() {
		if (UpdatePaintingTexture_RecursionLock) return;
		UpdatePaintingTexture_RecursionLock = true;
		
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		var tex_filter = FilterMode.Bilinear;
		if (cas != null) tex_filter = cas.PaintingFilterMode;
		
		// In reproduction mode every tile is copied into the pixmap first. Tiles advance by size-1
		// pixels and share a border. Example: size 65, tx 2 and offset 1 give x = 127.
		if (deriv_info.ReproductionMode && _painter != null) {
			foreach (var it in painter.Tiles) {
				var tile = it.Value;
				var x = tile.tx*(tile.size-1) - (int)canvas_offset.x;
				var y = tile.ty*(tile.size-1) - (int)canvas_offset.y;
				PaintingPixmap.Blit(tile.pixmap,x,y);
			}
		}
		
		// An existing texture is re-uploaded in place; otherwise one is created and bound, as the
		// main texture in reproduction mode or as _PaintingTex when no loaded user material
		// replaced the painting material.
		if (PaintingTexture != null) {
			PaintingPixmap.ToTexture(PaintingTexture);
		} else {
			PaintingTexture = PaintingPixmap.ToTexture(false).MarkGC();
			PaintingTexture.filterMode = tex_filter;
			if (deriv_info.ReproductionMode) {
				_PaintingMaterial.mainTexture = PaintingTexture;
			} else {
				if (cas != null && LoadedUserTextureMaterial == null)
					PaintingMaterial.SetTexture("_PaintingTex",PaintingTexture);
			}
		}
		
		UpdatePaintingTexture_RecursionLock = false;
	}
	
	/// <summary>
	/// Caps the filling alpha given to the shader; SaveUserPainting also blends filling into saved
	/// pixels only when this is above zero.
	/// </summary>
	public float FillingAlphaMax = 1.0f;
	
	/// <summary>
	/// Drives the fade. At exactly alpha 1 the filling shader replaces the painting shader. Fading
	/// in hides the template renderer once alpha reaches 1, leaving the tiles visible; fading out
	/// makes renderer, filling and painting alphas follow the fade. Tile materials and the zone
	/// colour always take the new alpha.
	/// </summary>
	void ApplyFadeAlpha(float new_alpha,float alpha_step) {
		float new_alpha_is1 = new_alpha==1.0f ? 1.0f : 0.0f;
		if (HasTemplate) {
			// When drawing was switched off from full visibility, the pixmap is pushed to the
			// texture before the shader swap so the last strokes are shown.
			if (!DrawingEnabled && FadeAlpha == 1.0f) UpdatePaintingTexture();
			if (!deriv_info.ReproductionMode) {
				var painting_mat = PaintingMaterial;
				if (new_alpha_is1 == 1.0f) {
					SetShaderKeepQueue(painting_mat,FillingShader);
				} else {
					SetShaderKeepQueue(painting_mat,PaintingShader);
				}
				if (FadeDirection >= 0) {
					// A positive step means fading in, which keeps the filling hidden; a zero or
					// negative step shows filling in proportion to how far the zone has faded.
					if (alpha_step > 0.0f) {
						painting_mat.SetFloat("_FillingAlpha",0);
					} else {
						painting_mat.SetFloat("_FillingAlpha",(1.0f - new_alpha)*FillingAlphaMax);
					}
					painting_mat.SetFloat("_PaintingAlpha",1.0f - new_alpha_is1);
					EnableRendererOnAlpha(GetComponent<Renderer>(),1.0f-new_alpha,apply_alpha:true);
				} else {
					EnableRendererOnAlpha(GetComponent<Renderer>(),new_alpha,apply_alpha:true);
					painting_mat.SetFloat("_FillingAlpha",new_alpha * FillingAlphaMax);
					painting_mat.SetFloat("_PaintingAlpha",new_alpha);
				}
				var zone_mat = DrawingZoneMaterial;
				zone_mat.SetColor("_Color",Color.white.SetA(new_alpha));
			}
		}
		// Without a mesh and while fading in, tile alpha never drops below the current value.
		if (!HasMesh && FadeDirection >= 0) new_alpha = Mathf.Max(new_alpha,FadeAlpha);
		// Reading painter here creates it if it does not exist yet.
		foreach (var kv in painter.Tiles) {
			var tile = kv.Value;
			tile.material.SetColor("_Color",Color.white.SetA(new_alpha));
			EnableRendererOnAlpha(tile.tfm.GetComponent<Renderer>(),new_alpha,false);
		}
		
		FadeAlpha = new_alpha;
		
	}
	
    float alpha_before_hide = 1.0f;
    /// <summary>
    /// Hides the renderer at exactly alpha 0 and, for the painting material, remembers its colour
    /// alpha so showing it again restores that alpha rather than the fade value.
    /// </summary>
    void EnableRendererOnAlpha(Renderer rndr,float new_alpha,bool apply_alpha = false) {
		var mat = apply_alpha ? PaintingMaterial : null;
		if (new_alpha == 0.0f) {
			if (rndr.enabled) rndr.enabled = false;
			if (apply_alpha && mat.HasProperty("_Color")) {
				alpha_before_hide = mat.color.a;
				mat.color = mat.color.SetA(0.0f);
			}
		} else {
			if (!rndr.enabled) rndr.enabled = true;
			if (apply_alpha && mat.HasProperty("_Color")) mat.color = mat.color.SetA(alpha_before_hide);
		}
    }
	
	public Material DebugTilesMaterial;
	
	/// <summary>
	/// The first call adds a black LineRenderer outline to each tile; later calls only mirror the
	/// tile renderer's enabled state.
	/// </summary>
	void DisplayDebugTiles() {
		if (_painter == null) return;
		foreach (var kv in _painter.Tiles) {
			var tile = kv.Value;
			var line_renderer = tile.tfm.GetComponent<LineRenderer>();
			if (line_renderer != null) {
				line_renderer.enabled = tile.tfm.GetComponent<Renderer>().enabled;
			} else {
				line_renderer = tile.tfm.gameObject.AddComponent<LineRenderer>();
				if (DebugTilesMaterial == null) {
					DebugTilesMaterial = new Material(Shader.Find("Unlit/TintedTextureShader")).MarkGC();
					DebugTilesMaterial.color = Color.black;	
				}
				line_renderer.sharedMaterial = DebugTilesMaterial;
				line_renderer.useWorldSpace = false;
				line_renderer.startWidth = 2;
				line_renderer.endWidth = 2;
				line_renderer.startColor = Color.black;
				line_renderer.endColor = Color.black;
				var verts = tile.mesh.vertices;
				var vc = tile.mesh.bounds.center;
				int vcnt = verts.Length;
				line_renderer.positionCount = vcnt+1;
				// One extra point wraps to vertex 0 through the modulo, closing the outline.
				for (int i=0;i<vcnt+1;i++) {
					line_renderer.SetPosition(i,vc + (verts[i%vcnt]-vc)*1.0f);
				}
			}
		}
	}
	/// <summary>
	/// Returns early without settings, with a loaded user material, or when the source is used
	/// directly. Otherwise it fades, captures the camera once, paints while enabled and applies
	/// completeness results, or tears down and saves once drawing is off and fully faded out.
	/// </summary>
	void Update() {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (cas == null) return;
		if (cas.DebugTiles) DisplayDebugTiles();
		if (LoadedUserTextureMaterial != null) return;
		if (deriv_info.UseSource) return;
		
		// Nothing to do while disabled and already invisible.
		if (!DrawingEnabled && FadeAlpha == 0.0f) return;
		// Example: ZoneFadeDuration 0.5 and a 0.02 s frame give a step of 0.04, so a full fade
		// takes 25 frames; reproduction mode jumps in one step, and a disabled drawable fades
		// backwards.
		float fade_delta = Time.deltaTime/cas.ZoneFadeDuration;
		if (deriv_info.ReproductionMode) fade_delta = 1.0f;
		if (!DrawingEnabled) fade_delta = -fade_delta;
		float new_alpha = Mathf.Clamp01(FadeAlpha + fade_delta);
		if (new_alpha != FadeAlpha) ApplyFadeAlpha(new_alpha,fade_delta);
		
		if (!CameraSizeInitialized && IsDrawingInitialized) {
			var cam = Camera.main;
			CameraSize = cam.orthographicSize/PixelSize;
			CameraDiff = cam.transform.position - transform.position;
			CameraSizeInitialized = true;
		}
		
		if (DrawingEnabled) {
			PaintNow();
			// After a load the saved contour count is dropped, so progress is rebuilt from the
			// next analysis pass.
			if (WasLoadedFromSave) {
				WasLoadedFromSave = false;
				ContourCount = 0;
				ContourWeight = 0;
			}
			if (HasTemplate && !ReproductionMode && !WasLoadedFromSave) {
				// Nonstop mode restarts the analysis as soon as the previous result has been
				// applied or when none is running.
				if (cas.NonstopCompletenessCalculations && (CompletenessIsCalculated || processingState == null)) {
					StopProcessingThread();
					CompletenessIsCalculated = false;
					StartProcessingThread();
				}
				// A finished pass supplies weighted colour sums (divided by 255 here, which the
				// AverageColor ratio cancels) and the contour count. Outside nonstop mode its
				// nonempty tiles also become the painter's tile set.
				if (processingState != null && processingState.done && !CompletenessIsCalculated) {
					AssignAverageColor(
						(float)processingState.sumRA/255.0f,
						(float)processingState.sumGA/255.0f,
						(float)processingState.sumBA/255.0f,
						(float)processingState.sumA/255.0f
					);
					ContourCount = processingState.ref_count;
					ContourWeight = ContourCount;
					if (!cas.NonstopCompletenessCalculations) {
						NonemptyTiles = processingState.NonemptyTiles;
						painter.IntersectTileSet(NonemptyTiles);
					}
					CompletenessIsCalculated = true;
				}
				// Takes the larger of count and weight progress. Example: 30 contours with
				// TotalCount 100 gives 0.3 and TotalWeight 60 gives 0.5, so Completeness is 0.5.
				float new_progress = (float)ContourCount/(float)deriv_info.Metadata.TotalCount;
				float new_progress2 = (float)ContourWeight/(float)deriv_info.Metadata.TotalWeight;
				Completeness = Mathf.Max(new_progress,new_progress2);
				// Acts as hysteresis: completion needs the sufficient level plus DelayBeforeAccept
				// seconds since the last press, it resets only below ResetCompletenessAt, and
				// values between the two thresholds leave the state unchanged.
				if (Completeness > cas.SufficientCompleteness) {
					if (Time.time > TimeSinceMousePress + cas.DelayBeforeAccept) {
						IsComplete = true;
					}
				} else if (Completeness < cas.ResetCompletenessAt) {
					IsComplete = false;
					NextOnComplete = true;
				}
			}
		} else if (IsLiving && FadeAlpha == 0.0f) {
			painter = null;
			canvas_coodrsys = null;
			DrawingZone = null;
			DrawingZoneMaterial = null;
			StopProcessingThread();
			if (HasTemplate)
				SaveUserPainting();
			if (FadeDirection > 0)
				WasLoadedFromSave = false;
		}
	}
	/// <summary>
	/// Reproduction also paints on the fixed timestep, in addition to the call in Update.
	/// </summary>
	void FixedUpdate() {
		if (!ReproductionMode) return;
		if (DrawingEnabled) PaintNow();
	}
	
	/// <summary>
	/// Casts a ray from the emulated pointer along world forward onto the canvas plane and returns
	/// the hit in canvas pixel coordinates with z zeroed. Left button adds 1 and right subtracts 1,
	/// so both together give 0; a miss leaves mode 0.
	/// </summary>
	void CalculateMouse(out Vector3 mpos,out int paint_mode) {
		var mouse_emu = MonoBehaviourSingleton<MouseEmulator>.Instance;
		paint_mode = 0;
		mpos = Vector3.zero;
		var xform = canvas_coodrsys.transform;
		var mouse_ray = new Ray(mouse_emu.GetPos(),Vector3.forward);
		// Find where Mouse Ray intersects Drawing Zone
		var pl = new Plane(xform.forward,xform.position);
		float pl_dist;
		if (pl.Raycast(mouse_ray,out pl_dist)) {
			var wpos = mouse_ray.GetPoint(pl_dist);
			mpos = xform.worldToLocalMatrix.MultiplyPoint3x4(wpos);
			mpos.z = 0.0f;
			if (mouse_emu.GetButton(1)) paint_mode-=1;
			if (mouse_emu.GetButton(0)) paint_mode+=1;
		}
	}
	
	/// <summary>
	/// Any UI raycast hit at the pointer counts as being over UI.
	/// </summary>
	bool IsPointerOverUIObject() {
		if (!EventSystem.current) return false;
		var ed = new PointerEventData(EventSystem.current);
		ed.position = InputMT.mousePosition;
		var results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(ed,results);
		return results.Count>0;
	}

	/// <summary>
	/// Converts this frame's pointer state into strokes, keeps the brush and sound in step, and on
	/// release ends the stroke and queues a completeness pass.
	/// </summary>
	public void PaintNow() {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		Vector3 mpos = Vector3.zero;
		int paint_mode = 0;
		CalculateMouse(out mpos,out paint_mode);
		
		// With the eraser tool selected the sign flips, so the left button erases and the right
		// button paints.
		if (cas.MarkerIsEraser) paint_mode*=-1;
		if (paint_mode != 0) TimeSinceMousePress = Time.time;
		
		// The widget test only runs on press, so a stroke that began over UI stays suppressed
		// until the buttons are pressed again.
		if (!deriv_info.ReproductionMode) {
			if (InputMT.GetMouseButtonDown(0) || InputMT.GetMouseButtonDown(1)) {
				var sgc = MonoBehaviourSingleton<SpriteGUIController>.Instance;
				if (sgc != null) {
					startedOnWidget = sgc.WidgetUnderMouse != null;
				}
				startedOnWidget |= IsPointerOverUIObject();
			}
			if (startedOnWidget) paint_mode = 0;
		}
		
		// The brush is first sized for the selected tool so sound and preset stay consistent while
		// idle, then resized for the actual stroke direction.
		painter.EraserMode = cas.MarkerIsEraser;
		UpdateBrush();
		painter.PaintMode = cas.PaintMode;
		
		// Reset each frame; Paint adds the distance moved over the mask for UpdatePaintSound.
		stroke_length = 0.0f;
		
		if (paint_mode != 0) {
			painter.EraserMode = paint_mode < 0;
			UpdateBrush();

			int count = 0;
			// Strokes are only taken once the fade-in has finished.
			if (FadeAlpha == 1.0f) {
				painter.Begin();

				float accuracy = 1.0f/FinalSpatialResolution;
				bool ignore_tau = deriv_info.ReproductionMode;
				trajectory_smoother.NewPoint(mpos,accuracy,Paint,ignore_tau);

				count = painter.End();
			}
			// Outside nonstop mode a changed canvas invalidates any running pass; a new one starts
			// when the pointer is released.
			if (count > 0 && !cas.NonstopCompletenessCalculations) {
				if (OnPencilDrew != null) OnPencilDrew();
				StopProcessingThread();
				CompletenessIsCalculated = false;
			}
		} else {
			// Release ends the stroke: free paintings are saved and the smoother forgets its
			// points so the next press starts a fresh stroke.
			if (trajectory_smoother.previous_data) {
				if (!HasTemplate)
					SaveUserPainting();
				trajectory_smoother.previous_data = false;
			}
			// Called on every idle frame, but it returns at once while a pass is already running.
			StartProcessingThread();
		}
		
		UpdatePaintSound();
	}
		
	Vector2 last_paint_pos = Vector2.zero;
	float paint_length = 0.0f;
	float stroke_length = 0.0f;
	float interval_scale = 1.0f;

    void UpdatePaintSound() {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		cas.ActiveBrushPreset(painter.EraserMode).UpdateSound(painter.EraserMode,stroke_length);
    }
	
	/// <summary>
	/// Chooses the brush diameter. Free mode or IgnoreContourRadius divides the marker scale by the
	/// spatial resolution; template mode scales it by the template's average radius and the
	/// pixmap's shorter side. Example: MarkerScale 0.5, AverageRadius 0.01 and a 400x300 pixmap
	/// give 1.5, so diameter 3.
	/// </summary>
	void UpdateBrush() {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		var sr = FinalSpatialResolution;
		
		var marker_scale = painter.EraserMode ? cas.EraserScale : cas.MarkerScale;
		if (IgnoreContourRadius || !HasTemplate) {
			marker_scale /= sr;
		} else if (HasTemplate) {
			marker_scale *= deriv_info.Metadata.AverageRadius;
			marker_scale *= PaintingPixmap.size.min;
		}
		var s = marker_scale*2.0f;
		var col0 = painter.EraserMode ? (Color32)Color.white : cas.MarkerColor;
		// Pressure and pen tilt (altitude normalised from radians to 0..1) scale radius, opacity
		// and stamp spacing. Example: an interval factor of 2 halves the spacing to interval_scale
		// 0.5; factors up to 1 leave it at 1.
		if (Input.touchPressureSupported) {
			float pressure = InputMT.touchPressure;
			float altitude = InputMT.touchAltitude/(Mathf.PI/2.0f);
			float rscale = cas.PenPressureRadius.Evaluate(pressure) * cas.PenAngleRadius.Evaluate(altitude);
			float alpha = cas.PenPressureOpacity.Evaluate(pressure) * cas.PenAngleOpacity.Evaluate(altitude);
			float iscale = cas.PenPressureInterval.Evaluate(pressure) * cas.PenAngleInterval.Evaluate(altitude);
			s *= rscale;
			col0.a = (byte)Mathf.Clamp(col0.a * alpha,0,255);
			interval_scale = iscale <= 1.0f ? 1.0f : 1.0f/iscale;
		}
		var active_preset = cas.ActiveBrushPreset(painter.EraserMode);
		var bc = active_preset.GetBrushCollection(this);

		bc.Update(s*active_preset.scale,col0);
	}

	/// <summary>
	/// Receives integer canvas pixels from the smoother. The first point of a stroke always stamps;
	/// later points stamp only after the travelled distance reaches the preset interval times brush
	/// size times interval_scale. Example: interval 0.25 and brush size 8 give 2 pixels, about
	/// every fourth 0.5-pixel sample.
	/// </summary>
	void Paint(Vector2i p,bool first_point) {
		int x=p.x;
		int y=p.y;

		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		var active_preset = cas.ActiveBrushPreset(painter.EraserMode);
		var bc = active_preset.GetBrushCollection(this);
		var br = bc.current_brush;

		if (first_point) {
			paint_length = 0.0f;
			painter.Brush = br;
		} else {
			var pos_diff = (Vector2)p - last_paint_pos;

			bool passes_falloff_at = true;
			// Distance only counts toward the stroke sound where the baked mask's green channel is
			// nonzero.
			if (BakedMaskPixmap != null) {
				var mask_color = BakedMaskPixmap.Get(x,y,Color.clear);
				passes_falloff_at = mask_color.g != 0;
			}

			if (passes_falloff_at) {
				stroke_length += pos_diff.magnitude;
			}

			paint_length += pos_diff.magnitude;
			float paint_interval = active_preset.interval * br.BrushSize * interval_scale;
			if (paint_length >= paint_interval) {
				paint_length = 0.0f;
				var current_id = bc.current_id;
				int count = 1;
				int range = bc.brushes.Length;
				// Random presets skip ahead by 1 up to range-2 brushes (the upper bound of
				// Random.Range is exclusive); otherwise the next brush in order is used, wrapping
				// around.
				if (active_preset.random) {
					count = UnityEngine.Random.Range(1,range-1);
				}
				bc.current_id = (current_id + count) % range;

				painter.Brush = bc.current_brush;
			} else {
				// A null brush lets painter.Paint run without stamping, and no event is raised.
				painter.Brush = null;
			}
		}
		last_paint_pos = (Vector2)p;

		painter.Paint(x,y);

		if (painter.Brush != null) {

			float scale = canvas_coodrsys.transform.localScale.x;
			if (painter.EraserMode) {
				if (OnPainterErase != null) OnPainterErase(this,new PainterDrawEventArgs {
					x = x*scale,
					y = y*scale,
					brushId = bc.current_id
				});
			} else {
				if (OnPainterDraw != null) OnPainterDraw(this,new PainterDrawEventArgs {
					x = x*scale,
					y = y*scale,
					brushId = bc.current_id,
					brushColor = painter.Brush.BrushColor
				});
			}
		}
	}
	
	/// <summary>
	/// Replays a stamp received from OnPainterDraw: divides out the canvas scale, forces the global
	/// marker colour and non-eraser mode, and uses the exact brush index.
	/// </summary>
	public void MyDraw(float x,float y,Color32 color,int brushId) {
		painter.Begin();
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		cas.MarkerColor = color;
		cas.MarkerIsEraser = false;
		painter.EraserMode = false;
		UpdateBrush();
		var bc = cas.ActiveBrushPreset(painter.EraserMode).GetBrushCollection(this);
		painter.Brush = bc.brushes[brushId];
		float scale = canvas_coodrsys.transform.localScale.x;
		painter.Paint(x/scale,y/scale);
		painter.End();
	}
	
	/// <summary>
	/// Eraser counterpart of MyDraw; it also switches the global settings to eraser mode.
	/// </summary>
	public void MyDrawEraser(float x,float y,int brushId) {
		painter.Begin();
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		cas.MarkerIsEraser = true;
		painter.EraserMode = true;
		UpdateBrush();
		var bc = cas.ActiveBrushPreset(painter.EraserMode).GetBrushCollection(this);
		painter.Brush = bc.brushes[brushId];
		float scale = canvas_coodrsys.transform.localScale.x;
		painter.Paint(x/scale,y/scale);
		painter.End();
	}
	
	/// <summary>
	/// Discards any running pass and starts a fresh one, whose result Update applies because the
	/// flag is cleared.
	/// </summary>
	public void MySave() {
		StopProcessingThread();
		CompletenessIsCalculated = false;
		StartProcessingThread();
	}
	
	/// <summary>
	/// Paints every metadata point, mapping it from reference-map coordinates to pixmap coordinates
	/// plus the canvas offset. Example: RefMap 100 wide, pixmap 400 wide and x 10 give 40 + 1 = 41.
	/// </summary>
	public void AutoWin() {
		if (!HasTemplate) return;
		var rr = deriv_info.Metadata.RefMap;
		float scale_x = (float)PaintingPixmap.w/(float)rr.w;
		float scale_y = (float)PaintingPixmap.h/(float)rr.h;
		painter.EraserMode = false;
		UpdateBrush();
		bool begin_painting = true;
		painter.Begin();
		foreach (var point in deriv_info.Metadata.Points) {
			float x = point.x*scale_x+canvas_offset.x;
			float y = point.y*scale_y+canvas_offset.y;
			if (OnPencilDrew != null) { OnPencilDrew(); UpdateBrush(); }
			Paint((Vector2i)new Vector2(x,y),begin_painting);
			begin_painting = false;
		}
		painter.End();
		StopProcessingThread();
		CompletenessIsCalculated = false;
		StartProcessingThread();
	}
	
	void OnDrawGizmosSelected() {
		DrawPaintPathGizmo();
	}
	
	public bool PaintPath_HasOrder { get { return !string.IsNullOrEmpty(PaintPath_Order); } }

	bool _DrawingEnabled = false;
	/// <summary>
	/// Setting the same value is ignored; each real change runs InitDrawing.
	/// </summary>
	public bool DrawingEnabled {
		get { return _DrawingEnabled; }
		set {
			if (_DrawingEnabled == value) return;
			_DrawingEnabled = value;
			InitDrawing();
		}
	}
	
	TrajectorySmoother _trajectory_smoother;
	/// <summary>
	/// The constructor's tau is replaced by the settings value on every NewPoint call.
	/// </summary>
	TrajectorySmoother trajectory_smoother { get {
		if (_trajectory_smoother == null) {
			var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			_trajectory_smoother = new TrajectorySmoother(cas.MarkerTau);
		}
		return _trajectory_smoother;
	} }
	
	public Texture2D PaintingTexture { get; set; }
	
	Vector2i _PaintingTextureSize;
	/// <summary>
	/// An existing texture's size wins; otherwise the size is computed once and cached. An override
	/// fixes the longer side and scales the other by the aspect ratio. Example: 800x400 with
	/// override 512 gives 512x256.
	/// </summary>
	Vector2i PaintingTextureSize { get {
		if (PaintingTexture != null) return new Vector2i(PaintingTexture.width,PaintingTexture.height);
		if (_PaintingTextureSize.max <= 0) {
			int w,h;
			float sw,sh;
			CalcRequiredTextureSize(out w,out h,out sw,out sh,FinalSpatialResolution);
			var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			if (cas.DrawableResolutionOverride > 0) {
				var ar = sw/sh;
				w = (int)(cas.DrawableResolutionOverride * Mathf.Min(1.0f,ar));
				h = (int)(cas.DrawableResolutionOverride * Mathf.Min(1.0f,1.0f/ar));
			}
			_PaintingTextureSize = new Vector2i(w,h);
		}
		return _PaintingTextureSize;
	} }
	
	/// <summary>
	/// Zeroing the cache forces the getter to recompute unless a painting texture exists.
	/// </summary>
	void RecalculatePaintingTextureSize() {
		_PaintingTextureSize = new Vector2i(0,0);
		_PaintingTextureSize = PaintingTextureSize;
	}
	
	Shader PaintingShader = null;
	Shader FillingShader = null;
	Material _PaintingMaterial = null;
	/// <summary>
	/// Reproduction copies the template material. Otherwise the filling-and-drawing material is
	/// copied with the template texture as main and the painting texture in _PaintingTex, both
	/// alphas starting at 0; baking replaces the main texture with the baked mask and turns the
	/// vector keyword off. The two shaders are remembered for ApplyFadeAlpha swaps.
	/// </summary>
	Material PaintingMaterial { get {
		if (_PaintingMaterial != null) return _PaintingMaterial;
		if (deriv_info.ReproductionMode) {
			_PaintingMaterial = new Material(deriv_info.DstMat).MarkGC();
			UpdatePaintingTexture();
		} else {
			var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			_PaintingMaterial = new Material(cas.FillingAndDrawingMaterial).MarkGC();
			_PaintingMaterial.mainTexture = deriv_info.DstMat.mainTexture;
			_PaintingMaterial.SetTexture("_PaintingTex",PaintingTexture);
			
			_PaintingMaterial.SetFloat("_FillingAlpha",0.0f);
			_PaintingMaterial.SetFloat("_PaintingAlpha",0.0f);
			deriv_info.SetVectorKeyword(_PaintingMaterial);
			
			if (BakeIsPossible) {
				_PaintingMaterial.mainTexture = BakedMaskTexture;
				ContourDerivativeInfo.SetVectorKeyword(_PaintingMaterial,enable: false);
			}

			PaintingShader = _PaintingMaterial.shader;
			FillingShader = Shader.Find("Custom/FillingShader");
		}
		return _PaintingMaterial;
	} }
	
	Pixmap<Color32> _PaintingPixmap;
	/// <summary>
	/// Converted from an existing texture, or created transparent white at the computed size, then
	/// uploaded at once.
	/// </summary>
	Pixmap<Color32> PaintingPixmap { get {
		if (_PaintingPixmap == null) {
			if (PaintingTexture != null) {
				_PaintingPixmap = (Pixmap<Color32>)PaintingTexture;
			} else {
				var tz = PaintingTextureSize;
				_PaintingPixmap = new Pixmap<Color32>(tz.x,tz.y,((Color32)Color.white.SetA(0.0f)));
			}
			UpdatePaintingTexture();
		}
		return _PaintingPixmap;
	} }
	
	/// <summary>
	/// Offset in pixels between the tile grid and the painting pixmap; tile-to-pixmap mapping
	/// subtracts it and AutoWin adds it.
	/// </summary>
	Vector2 canvas_offset = Vector2.one;
	
	[NonSerialized]
	GameObject _canvas_coodrsys = null;
	/// <summary>
	/// A child object in which one local unit equals one painting pixel, so canvas coordinates are
	/// pixel indices. Its origin is the rect minimum shifted by half a pixel minus canvas_offset.
	/// Example: pixel size 0.1 and offset 1 put it at min - 0.05. The setter only accepts null,
	/// which destroys it.
	/// </summary>
	GameObject canvas_coodrsys { get {
		if (_canvas_coodrsys == null) {
			var dz_fr = DrawingZoneFullRect;
			var pixel_size = dz_fr.size().Div((Vector2)PaintingTextureSize);
			var start_offset = (dz_fr.min() + pixel_size.Mul(Vector2.one*0.5f-canvas_offset)).To3D();
			_canvas_coodrsys = new GameObject("CanvasCoordSystem");
			var tfm = _canvas_coodrsys.transform;
			tfm.parent = transform;
			tfm.localRotation = Quaternion.identity;
			tfm.localPosition = start_offset;
			tfm.localScale = pixel_size.To3D(1.0f);
		}
		return _canvas_coodrsys;
	} set {
		if (value == _canvas_coodrsys) return;
		if (value != null) return;
		Destroy(_canvas_coodrsys);
		_canvas_coodrsys = null;
	} }
	
	int _TileSize = -1;
	/// <summary>
	/// Taken from the settings on first use and left at -1 without them; LoadUserPainting
	/// overwrites it with the saved tile size.
	/// </summary>
	int TileSize { get {
		if (_TileSize <= 0) {
			var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			if (cas != null) _TileSize = cas.TileSize;
		}
		return _TileSize;
	} }
	CanvasPainter_CPU _painter;
	/// <summary>
	/// Built on first use and needs canvas_coodrsys. Masked template mode samples the mask over the
	/// zone rect converted into canvas coordinates, which also creates DrawingZone. An existing
	/// pixmap seeds the tiles, limited to NonemptyTiles. The setter only accepts null, which
	/// disposes it.
	/// </summary>
	CanvasPainter_CPU painter { get {
		if (_painter == null) {
			_painter = new CanvasPainter_CPU();
			_painter.AllowedTiles = AllowedTiles;
			_painter.BackgroundColor = Color.white;
			_painter.TileSize = TileSize;
			_painter.Parent = canvas_coodrsys.transform;
			if (!HasTemplate || deriv_info.ReproductionMode) {
				_painter.CanvasMaterial = CanvasPainter.DefaultCanvasMaterial().MarkGC();
				_painter.CanvasMaterial.renderQueue = RenderQueue_Painter;
			} else {
				_painter.CanvasMaterial = new Material(Shader.Find("Painter/CanvasMaskedShader")).MarkGC();
				_painter.CanvasMaterial.renderQueue = RenderQueue_Painter;
				var cctf = canvas_coodrsys.transform;
				var zdr = DrawingZoneFullRect;
				var dz_min = cctf.InverseTransformPoint(zdr.min().To3D(),DrawingZone.transform);
				var dz_max = cctf.InverseTransformPoint(zdr.max().To3D(),DrawingZone.transform);
				var offset_size = new Vector4(dz_min.x,dz_min.y,(dz_max-dz_min).x,(dz_max-dz_min).y);
				_painter.CanvasMaterial.SetVector("_OffsetSize",offset_size);

				_painter.CanvasMaterial.SetTexture("_MaskTex",DrawingZoneMaterial.mainTexture);

				deriv_info.SetVectorKeyword(_painter.CanvasMaterial);
				if (BakeIsPossible) {
					_painter.CanvasMaterial.SetTexture("_MaskTex",BakedMaskTexture);
					ContourDerivativeInfo.SetVectorKeyword(_painter.CanvasMaterial,enable: false);
				}
			}
			if (HasTemplate && _PaintingPixmap != null) {
				_painter.Begin();
				_painter.InitFromPixmap(_PaintingPixmap,(int)canvas_offset.x,(int)canvas_offset.y,NonemptyTiles);
				_painter.End();
			}
		}
		return _painter;
	} set {
		if (value == _painter) return;
		if (value != null) return;
		_painter.Dispose();
	_painter=null; } }
	
	/// <summary>
	/// AllowedTiles is filled by baking and stays null until then; NonemptyTiles comes from a load
	/// or a finished analysis pass.
	/// </summary>
	Dictionary<Vector2i,bool> AllowedTiles;
	Dictionary<Vector2i,bool> NonemptyTiles;
	
	[NonSerialized]
	Material _DrawingZoneMaterial = null;
	/// <summary>
	/// A copy of ZoneMaterial showing the template texture at the zone queue; baking swaps in an
	/// unlit shader with the baked zone texture. The setter only accepts null, which destroys it.
	/// </summary>
	Material DrawingZoneMaterial { get {
		if (_DrawingZoneMaterial == null) {
			var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			_DrawingZoneMaterial = new Material(ZoneMaterial).MarkGC();
			_DrawingZoneMaterial.mainTexture = deriv_info.DstMat.mainTexture;
			_DrawingZoneMaterial.renderQueue = RenderQueue_DrawingZone;
			deriv_info.SetVectorKeyword(_DrawingZoneMaterial);
			if (BakeIsPossible) {
				SetShaderKeepQueue(_DrawingZoneMaterial,Shader.Find("Unlit/TintedTextureShader"));
				_DrawingZoneMaterial.mainTexture = BakedZoneTexture;
			}
		}
		return _DrawingZoneMaterial;
	} set {
		if (value == _DrawingZoneMaterial) return;
		if (value != null) return;
		Destroy(_DrawingZoneMaterial);
		_DrawingZoneMaterial = null;
	} }
	
	[NonSerialized]
	GameObject _DrawingZone = null;
	/// <summary>
	/// A child copy of this mesh and renderer with a box collider matching the mesh bounds; it is
	/// hidden in reproduction mode. The setter only accepts null, which destroys it.
	/// </summary>
	GameObject DrawingZone { get {
		if (_DrawingZone == null) {
			_DrawingZone = new GameObject("<DrawingZone>");
			_DrawingZone.transform.ResetToParent(transform);
			gameObject.CloneMeshAndRenderer(_DrawingZone);
			var dzbounds = _DrawingZone.GetMesh().CalculateBounds();
			var collider = _DrawingZone.AddComponent<BoxCollider>();
			collider.center = dzbounds.center;
			collider.size = dzbounds.size;
			_DrawingZone.GetComponent<Renderer>().sharedMaterial = DrawingZoneMaterial;
			if (deriv_info.ReproductionMode) _DrawingZone.GetComponent<Renderer>().enabled = false;
		}
		return _DrawingZone;
	} set {
		if (value == _DrawingZone) return;
		if (value != null) return;
		Destroy(_DrawingZone);
		_DrawingZone = null;
	} }
	
	/// <summary>
	/// Baking needs settings, a derived texture rather than the source, and distance fields enabled
	/// both on the template and in the settings.
	/// </summary>
	bool BakeIsPossible { get {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (cas == null) return false;
		if (deriv_info.UseSource) return false;
		return deriv_info.GenerateDistanceFields && cas.BakeDistanceFields;
	} }
	[NonSerialized]
	Pixmap<Color32> BakedMaskPixmap;
	[NonSerialized]
	Texture2D _BakedMaskTexture = null;
	/// <summary>
	/// Either baked texture getter bakes both textures together.
	/// </summary>
	Texture2D BakedMaskTexture { get {
		if (_BakedMaskTexture == null) {
			BakeTextures();
		}
		return _BakedMaskTexture;
	} }
	[NonSerialized]
	Texture2D _BakedZoneTexture = null;
	Texture2D BakedZoneTexture { get {
		if (_BakedZoneTexture == null) {
			BakeTextures();
		}
		return _BakedZoneTexture;
	} }
	
	/// <summary>
	/// Bakes once, then resets the drawable and returns the baked pixel count.
	/// </summary>
	public int BakingPerformanceTest() {
		BakeTextures();
		int res = BakedMaskPixmap.count;
		ResetDrawable();
		return res;
	}
	
	void BakeTextures() {
		// Skips when both textures already exist.
		if (_BakedMaskTexture != null && _BakedZoneTexture != null) return;
		BakeTextures(
			name,
			PaintingTextureSize,
			deriv_info.DstMat.mainTexture,
			deriv_info.MaskDFSize,
			ZoneMaterial,
			ref BakedMaskPixmap,
			ref AllowedTiles,
			ref _BakedMaskTexture,
			ref _BakedZoneTexture
		);
	}
	 
	/// <summary>
	/// Resamples the derived texture to tex_size, sharpens each of its four channels into a mask
	/// pixel, and composites the zone colours into a second pixmap. It fills every ref parameter:
	/// the mask pixmap, allowed tiles and both uploaded textures.
	/// </summary>
	public static void BakeTextures(
		string name,// for debug popus
		Vector2i tex_size,
		Texture deriv_tex,
		Vector2 MaskDFSize,
		Material ZoneMaterial,
		ref Pixmap<Color32> BakedMaskPixmap,
		ref Dictionary<Vector2i,bool> AllowedTiles,
		ref Texture2D _BakedMaskTexture,
		ref Texture2D _BakedZoneTexture
	) {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (cas == null) return;
		float t;
		string tstr = "BAKE "+name+": ";
		string tg = "";
		if (!ZoneMaterial) ZoneMaterial = cas.DrawingZoneMaterial;
		tg = "32";
		var colR = (Color32)ZoneMaterial.GetColor("_ColorR");
		var colG = (Color32)ZoneMaterial.GetColor("_ColorG");
		var colB = (Color32)ZoneMaterial.GetColor("_ColorB");
		var colA = (Color32)ZoneMaterial.GetColor("_ColorA");
		int cr_r = colR.r, cr_g = colR.g, cr_b = colR.b, cr_a = colR.a;
		int cg_r = colG.r, cg_g = colG.g, cg_b = colG.b, cg_a = colG.a;
		int cb_r = colB.r, cb_g = colB.g, cb_b = colB.b, cb_a = colB.a;
		int ca_r = colA.r, ca_g = colA.g, ca_b = colA.b, ca_a = colA.a;
		
		// A channel takes part in the zone colour only when its colour has alpha above zero: -1
		// keeps the channel through the later &, 0 removes it.
		int DashBR = cr_a > 0 ? -1 : 0;
		int DashBG = cg_a > 0 ? -1 : 0;
		int DashBB = cb_a > 0 ? -1 : 0;
		int DashBA = ca_a > 0 ? -1 : 0;
		var baking_tex_size = tex_size;
		BakedMaskPixmap = new Pixmap<Color32>(baking_tex_size.x,baking_tex_size.y);
		var BakedZonePixmap = new Pixmap<Color32>(baking_tex_size.x,baking_tex_size.y);
		t = Time.realtimeSinceStartup;
		var deriv_pixmap = (Pixmap<Color32>)deriv_tex;
		
		tstr += "Resize"+tg+" "+baking_tex_size.x+"x"+baking_tex_size.y+" = "+(Time.realtimeSinceStartup-t)+"; ";
		
		int tile_step = cas.TileSize-1;
		var AllowedTiles_pm = new Pixmap<bool>((baking_tex_size.x+1)/tile_step+1,(baking_tex_size.y+1)/tile_step+1);
		
		// Same scale as UpdateAA. The cutoff correction moves each threshold by the settings
		// offset times minus half that scale.
		var pix_size = (0.003921569f*MaskDFSize.Div((Vector2)tex_size)).magnitude*2.0f;

		float scale_cof = 1.0f/pix_size;
		float cutoff_correction = -pix_size*0.5f;
		
		var cas_cutoff = cas.BakeCutoffLevelOffset;
		float cutoff_level = 0.5f+cas_cutoff.x*cutoff_correction;
		float onestep_fill_level = 0.5f+cas_cutoff.y*cutoff_correction;
		float dbstep_fill_level = 0.5f+cas_cutoff.z*cutoff_correction;
		float outer_upper = 0.5f+cas_cutoff.w*cutoff_correction;
		
		// The derived texture is resampled again to the baking size, and this resampled copy is
		// what gets sharpened.
		var cast_baked_mask = deriv_pixmap.Resampled(baking_tex_size.x,baking_tex_size.y);
		t = Time.realtimeSinceStartup;
		
		// Each byte is remapped: at or below the level it becomes 0, above level + 255/smooth - 1
		// it becomes 255, and in between it ramps by (v - level)*scale. Example: scale 32 and
		// level 127 give an upper bound of 133, so 130 becomes 96 and 134 becomes 255.
		int cutoff_level_m8 = (int)(cutoff_level*255.0f);
		int k_onestep_fill_level_m8 = (int)(onestep_fill_level*255.0f);
		int dbstep_fill_level_m8 = (int)(dbstep_fill_level*255.0f);
		int outer_upper_m8 = (int)(outer_upper*255.0f);
		int scale_cof_m8 = Mathf.RoundToInt(scale_cof);
		int smooth_rng_m8 = Mathf.Max(scale_cof_m8,1);
		
		int cutoff_level_m8p = cutoff_level_m8+255/smooth_rng_m8-1;
		int k_onestep_fill_level_m8p = k_onestep_fill_level_m8+255/smooth_rng_m8-1;
		int dbstep_fill_level_m8p = dbstep_fill_level_m8+255/smooth_rng_m8-1;
		int outer_upper_m8p = outer_upper_m8+255/smooth_rng_m8-1;
		
		var cast_baked_mask_pixels = cast_baked_mask.pixels;
		var BakedMaskPixmap_pixels = BakedMaskPixmap.pixels;
		var BakedZonePixmap_pixels = BakedZonePixmap.pixels;
		int count;
		{
			count = cast_baked_mask.count;
			for (int i=0;i<count;i++) {
				var m_pixel = cast_baked_mask_pixels[i];
				int dist = m_pixel.r;
				int quality = m_pixel.g;
				int filling = m_pixel.b;
				// Alpha is mixed toward the blue channel by DashContourRatio: 0 keeps alpha, 1
				// uses blue.
				int bm_alpha = (int)(m_pixel.a + (m_pixel.b - m_pixel.a) * cas.DashContourRatio);
				
				dist = dist <= cutoff_level_m8 ? 0 : dist>cutoff_level_m8p ? 255 : (dist-cutoff_level_m8)*scale_cof_m8;
				quality = quality <= k_onestep_fill_level_m8 ? 0 : quality>k_onestep_fill_level_m8p ? 255 : (quality-k_onestep_fill_level_m8)*scale_cof_m8;
				filling = filling <= dbstep_fill_level_m8 ? 0 : filling>dbstep_fill_level_m8p ? 255 : (filling-dbstep_fill_level_m8)*scale_cof_m8;
				bm_alpha = bm_alpha <= outer_upper_m8 ? 0 : bm_alpha>outer_upper_m8p ? 255 : (bm_alpha-outer_upper_m8)*scale_cof_m8;
				
				m_pixel.r = (byte)dist;
				m_pixel.g = (byte)quality;
				m_pixel.b = (byte)filling;
				m_pixel.a = (byte)bm_alpha;
				dist &= DashBR;
				quality &= DashBG;
				filling &= DashBB;
				bm_alpha &= DashBA;

				// The mask keeps every channel even where its zone colour is disabled.
				BakedMaskPixmap_pixels[i] = m_pixel;
				
				int resr, resg, resb, resa;
				// Layering from top: full alpha shows colour A; partial alpha blends A over B and
				// then adds R or G underneath; otherwise full filling shows B, partial filling
				// mixes R or G with B, nonzero dist shows R, and anything else shows G weighted by
				// quality. R is used when dist is at least quality.
				if (bm_alpha == 255) {
					resa = 255;
					resr = ca_r;
					resg = ca_g;
					resb = ca_b;
				} else if (bm_alpha != 0) {
					int damp = 255-bm_alpha;
					// (x+255)>>8 stands in for division by 255 and keeps the ends exact:
					// 255*255+255 gives 255. Example: 200*128+255 = 25855 gives 100.
					resa = (ca_a*bm_alpha+filling*damp+255)>>8;
					resr = (ca_r*bm_alpha+cb_r*damp+255)>>8;
					resg = (ca_g*bm_alpha+cb_g*damp+255)>>8;
					resb = (ca_b*bm_alpha+cb_b*damp+255)>>8;
					if (resa != 255) {
						filling = resa;
						damp = 255-filling;
						if (dist >= quality) {
							resa = (cr_a*damp+resa*filling+255)>>8;
							resr = (cr_r*damp+resr*filling+255)>>8;
							resg = (cr_g*damp+resg*filling+255)>>8;
							resb = (cr_b*damp+resb*filling+255)>>8;
						} else {
							resa = (cg_a*damp+resa*filling+255)>>8;
							resr = (cg_r*damp+resr*filling+255)>>8;
							resg = (cg_g*damp+resg*filling+255)>>8;
							resb = (cg_b*damp+resb*filling+255)>>8;
						}
					}
				} else if (filling == 255) {
					resa = 255;
					resr = cb_r;
					resg = cb_g;
					resb = cb_b;
				} else if (filling != 0) {
					int fdamp = 255-filling;
					if (dist >= quality) {
						resa = (cr_a*fdamp+cb_a*filling+255)>>8;
						resr = (cr_r*fdamp+cb_r*filling+255)>>8;
						resg = (cr_g*fdamp+cb_g*filling+255)>>8;
						resb = (cr_b*fdamp+cb_b*filling+255)>>8;
					} else {
						resa = (cg_a*fdamp+cb_a*filling+255)>>8;
						resr = (cg_r*fdamp+cb_r*filling+255)>>8;
						resg = (cg_g*fdamp+cb_g*filling+255)>>8;
						resb = (cg_b*fdamp+cb_b*filling+255)>>8;
					}
				} else if (dist != 0) {
					resa = cr_a;
					resr = cr_r;
					resg = cr_g;
					resb = cr_b;
				} else {
					resa = (cg_a*quality+255)>>8;
					resr = cg_r;
					resg = cg_g;
					resb = cg_b;
				}
				
				m_pixel.r = (byte)resr;
				m_pixel.g = (byte)resg;
				m_pixel.b = (byte)resb;
				m_pixel.a = (byte)resa;
				BakedZonePixmap_pixels[i] = m_pixel;
			}
		}
		tstr += "Zone"+tg+" = "+(Time.realtimeSinceStartup-t)+"; ";
		
		// Every cell is marked, so the dictionary lists every tile of the grid. Example: width 400
		// with tile size 65 gives step 64 and 401/64+1 = 7 columns.
		AllowedTiles_pm.Fill(true);
		
		AllowedTiles = new Dictionary<Vector2i,bool>();
		for (int ty=0;ty<AllowedTiles_pm.h;ty++) {
			for (int tx=0;tx<AllowedTiles_pm.w;tx++) {
				if (!AllowedTiles_pm[tx,ty]) continue;
				AllowedTiles[new Vector2i(tx,ty)] = true;
			}
		}

		t = Time.realtimeSinceStartup;
		
		_BakedMaskTexture = MakeBakedTex(BakedMaskPixmap,false,false);
		_BakedZoneTexture = MakeBakedTex(BakedZonePixmap,false,false);
		
		tstr += "TexturesUpload = "+(Time.realtimeSinceStartup-t)+"; ";
	}
	
	/// <summary>
	/// Apply's second argument drops the CPU copy unless readable is requested; textures use clamp
	/// wrapping and the settings' filter mode.
	/// </summary>
	static Texture2D MakeBakedTex(Pixmap<Color32> pm,bool mipmap,bool readable) {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		var tex = new Texture2D(pm.w,pm.h,TextureFormat.RGBA32,mipmap).MarkGC();
		tex.SetPixels32(pm.pixels);
		tex.Apply(mipmap,!readable);
		tex.filterMode = cas.PaintingFilterMode;
		tex.wrapMode = TextureWrapMode.Clamp;
		return tex;
	}
	
	/// <summary>
	/// Raw RGBA32 overload; bytes must hold w*h*4 values.
	/// </summary>
	static Texture2D MakeBakedTex(int w,int h,byte[] bytes,bool mipmap,bool readable) {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		var tex = new Texture2D(w,h,TextureFormat.RGBA32,mipmap).MarkGC();
		tex.LoadRawTextureData(bytes);
		tex.Apply(mipmap,!readable);
		tex.filterMode = cas.PaintingFilterMode;
		tex.wrapMode = TextureWrapMode.Clamp;
		return tex;
	}
	
	/// <summary>
	/// Releases brush collections, tile sets, the painter, canvas object, zone, materials and
	/// textures. The spatial resolution, texture size and tile size caches are kept.
	/// </summary>
	public void Dispose(bool clear_deriv_info = false) {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (cas != null) cas.ClearBrushCollections(this);
		if (clear_deriv_info) deriv_info = null;
		_trajectory_smoother = null;
		AllowedTiles = null;
		NonemptyTiles = null;
		PaintingShader = null;
		FillingShader = null;
		_PaintingMaterial = _PaintingMaterial.Dispose();
		if (_painter != null) _painter.Dispose();
		_painter = null;
		_canvas_coodrsys = _canvas_coodrsys.Dispose();
		_DrawingZoneMaterial = _DrawingZoneMaterial.Dispose();
		_DrawingZone = _DrawingZone.Dispose();
		LoadedUserTextureMaterial = LoadedUserTextureMaterial.Dispose();
		DebugTilesMaterial = DebugTilesMaterial.Dispose();
		BakedMaskPixmap = null;
		_BakedMaskTexture = _BakedMaskTexture.Dispose();
		_BakedZoneTexture = _BakedZoneTexture.Dispose();
		_PaintingPixmap = null;
		PaintingTexture = PaintingTexture.Dispose();
	}
	/// <summary>
	/// Lighter teardown for template paintings without a loaded user material. The painting
	/// material, painting texture and baked mask texture remain, since the renderer's painting
	/// material still refers to them.
	/// </summary>
	public void MakeUndrawable() {
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		if (cas != null) cas.ClearBrushCollections(this);
		DebugTilesMaterial = DebugTilesMaterial.Dispose();
		if (!HasTemplate || deriv_info.ReproductionMode) return;
		if (LoadedUserTextureMaterial != null) return;
		_trajectory_smoother = null;
		AllowedTiles = null;
		NonemptyTiles = null;
		PaintingShader = null;
		FillingShader = null;
		if (_painter != null) _painter.Dispose();
		_painter = null;
		_canvas_coodrsys = _canvas_coodrsys.Dispose();
		_DrawingZoneMaterial = _DrawingZoneMaterial.Dispose();
		_DrawingZone = _DrawingZone.Dispose();
		BakedMaskPixmap = null;
		_BakedZoneTexture = _BakedZoneTexture.Dispose();
		_PaintingPixmap = null;
	}
	/// <summary>
	/// Returns to the template material with all progress, fade and input state zeroed; the
	/// renderer is re-enabled if drawing was on, since the fade may have hidden it.
	/// </summary>
	public void ResetDrawable() {
		if (deriv_info.UseSource) return;
		Dispose(false);
		GetComponent<Renderer>().sharedMaterial = deriv_info.DstMat;
		Completeness = 0.0f;
		IsComplete = false;
		CompletenessIsCalculated = false;
		NextOnComplete = false;
		ContourWeight = 0;
		ContourCount = 0;
		AverageColor = Color.clear;
		FadeAlpha = 0.0f;
		FadeDirection = 0;
		CameraSizeInitialized = false;
		IgnoreContourRadius = false;
		startedOnWidget = false;
		TimeSinceMousePress = 0.0f;
		if (_DrawingEnabled) GetComponent<Renderer>().enabled = true;
		_DrawingEnabled = false;
		WasLoadedFromSave = false;
		LoadUserDataAtStart = false;
		PaintingTexture = null;
		LoadedUserTextureMaterial = null;
		var aa_updater = gameObject.GetComponent<AntialiasUpdater>();
		if (aa_updater != null)
			Destroy(aa_updater);
	}
	
	/// <summary>
	/// Deletes every file under the temporary folder, including subfolders; the folders themselves
	/// remain.
	/// </summary>
	public static void TemporarySaves_Clear() {
		var tmp_path = Application.persistentDataPath + "/TemporaryTextures";
		if (!Directory.Exists(tmp_path)) return;
		string[] paths = Directory.GetFiles(tmp_path,"*",SearchOption.AllDirectories);
		foreach (var path in paths)
			File.Delete(path);
	}
	
	/// <summary>
	/// Moves each temporary file to the same relative path under SavedTextures, creating folders
	/// and replacing existing files.
	/// </summary>
	public static void TemporarySaves_MakeFinal() {
		var tmp_path = Application.persistentDataPath + "/TemporaryTextures";
		if (!Directory.Exists(tmp_path)) return;
		var fin_path = Application.persistentDataPath + "/SavedTextures";
		string[] paths = Directory.GetFiles(tmp_path,"*",SearchOption.AllDirectories);
		foreach (var path in paths) {
			var other_path = fin_path + path.Substring(tmp_path.Length);
			var dir = Path.GetDirectoryName(other_path);
			if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
			if (File.Exists(other_path)) File.Delete(other_path);
			File.Move(path,other_path);
		}
	}
	
	/// <summary>
	/// Template paintings are keyed by the source path; free ones by object name, either in a
	/// shared folder or prefixed with the source path. Example: superdir SavedTextures, SrcPath
	/// Pics/cat and name Ear give SavedTextures/Pics/cat_Ear.painting.
	/// </summary>
	string UserPaintingSavePath(string superdir) {
		string user_id;
		if (HasTemplate) user_id = deriv_info.SrcPath;
		else user_id = (SaveTilesGlobal ? "GlobalTiles/" : (deriv_info.SrcPath+"_")) + name;
		user_id = superdir + "/" + user_id;
		return Application.persistentDataPath + "/" + user_id + ".painting";
	}

	public bool SaveTilesGlobal = false;
	public float SaveScale = 1.0f;
	
	/// <summary>
	/// Reads only from the final folder, in the layout SaveUserPainting writes. With
	/// makeNoLongerReadable the pixels go straight to a GPU-only texture and no pixmap is built.
	/// </summary>
	void LoadUserPainting(bool makeNoLongerReadable = false) {
		if (deriv_info.ReproductionMode) return;
		if (UserPaintingExists) return;
		if (NonemptyTiles == null) NonemptyTiles = new Dictionary<Vector2i,bool>();
		string path = UserPaintingSavePath(SavePath_Final);
		if (File.Exists(path)) {
			var fmem = File.OpenRead(path);
			using var bin = new BinaryReader(fmem);
			// Template layout: tile size, nonempty tile count and short coordinates, short width
			// and height, a format tag, pixels, contour count and packed average colour.
			if (HasTemplate) {
				_TileSize = bin.ReadInt32();
				int n_tiles = bin.ReadInt32();
				for (int i=0;i<n_tiles;i++) {
					int x = bin.ReadInt16();
					int y = bin.ReadInt16();
					NonemptyTiles[new Vector2i(x,y)] = true;
				}
				int width = bin.ReadInt16();
				int height = bin.ReadInt16();
				byte[] pm_bytes;
				const int RGBA4444_TAG = 17476; // just magic
				TextureFormat texf;
				// Only the half-depth tag is recognised; any other tag is read as four bytes per
				// pixel.
				if (bin.ReadInt32()==RGBA4444_TAG) {
					texf = TextureFormat.RGBA4444;
					pm_bytes = bin.ReadBytes(width*height*2);
				} else {
					texf = TextureFormat.RGBA32;
					pm_bytes = bin.ReadBytes(width*height*4);
				}
				if (!makeNoLongerReadable) {
					_PaintingPixmap = new Pixmap<Color32>(width,height);
					_PaintingPixmap.FromBytes(pm_bytes,texf);
					UpdatePaintingTexture();
				} else {
					var tex = new Texture2D(width,height,texf,false).MarkGC();
					tex.LoadRawTextureData(pm_bytes);
					tex.Apply(false,true);
					tex.wrapMode = TextureWrapMode.Clamp;
					PaintingTexture = tex;
				}
				ContourCount = bin.ReadInt32();
				AverageColor = ColorExt.FromRGBA(bin.ReadInt32());
			} else {
				// Free layout: the canvas object's local position and scale are restored first, so
				// the painter created next is parented to it. Each tile record has short
				// coordinates and size plus a tag that is skipped, followed by four bytes per
				// pixel.
				_canvas_coodrsys = new GameObject("CanvasCoordSystem");
				var tfm = _canvas_coodrsys.transform;
				tfm.parent = transform;
				float px = bin.ReadSingle();
				float py = bin.ReadSingle();
				float pz = bin.ReadSingle();
				float kx = bin.ReadSingle();
				float ky = bin.ReadSingle();
				float kz = bin.ReadSingle();
				tfm.localRotation = Quaternion.identity;
				tfm.localPosition = new Vector3(px,py,pz);
				tfm.localScale = new Vector3(kx,ky,kz);
				_TileSize = bin.ReadInt32();
				painter.Begin();
				int tile_cnt = bin.ReadInt32();
				for (int i=0;i<tile_cnt;i++) {
					int tx = bin.ReadInt16();
					int ty = bin.ReadInt16();
					int twidth = bin.ReadInt16();
					int theight = bin.ReadInt16();
					bin.ReadInt32();
					byte[] pm_bytes = bin.ReadBytes(twidth*theight*4);
					painter.TileAction(tx,ty,(tile) => {
						tile.pixmap.FromBytes(pm_bytes);
					});
				}
				painter.End();
			}
			bin.Close();
			// Tells Update to reset the contour counters on its next drawing frame.
			WasLoadedFromSave = true;
		}
	}
	
	/// <summary>
	/// Writes to the temporary folder; TemporarySaves_MakeFinal later moves the file to where
	/// LoadUserPainting reads.
	/// </summary>
	void SaveUserPainting() {
		if (deriv_info.ReproductionMode) return;
		if (!UserPaintingExists) return;
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		string tmp_path = UserPaintingSavePath(SavePath_Temporary);
		var dir = Path.GetDirectoryName(tmp_path);
		if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
		var fmem = File.OpenWrite(tmp_path);
		using var bin = new BinaryWriter(fmem);
		
		if (HasTemplate) {
			bin.Write(TileSize);
			bin.Write(NonemptyTiles.Count);
			foreach (var kv in NonemptyTiles) {
				var k = kv.Key;
				bin.Write((short)k.x);
				bin.Write((short)k.y);
			}
			// Example: SaveScale 0.5, settings scale 1 and resolution 1.5 give 0.75, so the saved
			// image is 75% of the pixmap size; the scale is capped at 1.
			float scale = Mathf.Min(SaveScale*cas.SaveScale*FinalSpatialResolution,1.0f);
			// With a baked mask, the filling colour _ColorR is composited under the strokes
			// wherever the mask's red channel is set. Example: stroke alpha 0 with mask 255 and
			// max 1 gives pure R at alpha 255; stroke alpha 255 leaves the pixel unchanged.
			if (BakedMaskPixmap != null) {
				var vpixels = PaintingPixmap.pixels;
				var mdfpixels = BakedMaskPixmap.pixels;
				int vcount = PaintingPixmap.count;
				var pm = new Pixmap<Color32>(PaintingPixmap.w,PaintingPixmap.h);
				var pixels = pm.pixels;
				Color32 color = ZoneMaterial.GetColor("_ColorR");
				bool has_filling = FillingAlphaMax > 0.0f;
				for (int i=0;i<vcount;i++) {
					var vpix = vpixels[i];
					var mdfpix = mdfpixels[i].r;
					int alpha = vpix.a;
					if (has_filling && mdfpix != 0) {
						int v_aw = 255*alpha;
						int f_aw = ((int)(mdfpix*FillingAlphaMax) * (255-alpha));
						alpha = v_aw + f_aw;
						vpix.r = (byte)((vpix.r * v_aw + color.r * f_aw) / alpha);
						vpix.g = (byte)((vpix.g * v_aw + color.g * f_aw) / alpha);
						vpix.b = (byte)((vpix.b * v_aw + color.b * f_aw) / alpha);
						vpix.a = (byte)((alpha) / 255);
					}
					pixels[i] = vpix;
				}
				WritePixmap(bin,pm,scale,cas.SaveHalfDepth,cas.SaveDither,tmp_path);
			} else {
				WritePixmap(bin,PaintingPixmap,scale,cas.SaveHalfDepth,cas.SaveDither,tmp_path);
			}
			bin.Write(ContourCount);
			bin.Write(AverageColor.ToRGBA());
		} else {
			var tfm = _canvas_coodrsys.transform;
			bin.Write(tfm.localPosition.x);
			bin.Write(tfm.localPosition.y);
			bin.Write(tfm.localPosition.z);
			bin.Write(tfm.localScale.x);
			bin.Write(tfm.localScale.y);
			bin.Write(tfm.localScale.z);
			bin.Write(TileSize);
			bin.Write(painter.Tiles.Count);
			foreach (var kv in painter.Tiles) {
				bin.Write((short)kv.Key.x);
				bin.Write((short)kv.Key.y);
				var tile = kv.Value;
				WritePixmap(bin,tile.pixmap,1.0f,false,false,tmp_path);
			}
		}
		bin.Close();
		// Notifies the optional settings hook after the file is closed.
		if (ContourAnalyzisSettings.DrawingSaveHandler != null) ContourAnalyzisSettings.DrawingSaveHandler(this);
	}
	
	/// <summary>
	/// Downsamples with ceiling rounding (300*0.75 gives 225), then writes short width and height,
	/// a format tag and the pixel bytes.
	/// </summary>
	void WritePixmap(BinaryWriter bin_stream,Pixmap<Color32> pm,float scale,bool half_depth,bool dither,string path) {
		if (scale < 1.0f) {
			pm = pm.Resampled(Mathf.CeilToInt(pm.w*scale),Mathf.CeilToInt(pm.h*scale));
		}
		bin_stream.Write((short)pm.w);
		bin_stream.Write((short)pm.h);
		const int ARGB32_TAG = 34952; // just magic
		const int RGBA4444_TAG = 17476; // just magic
		if (half_depth) {
			bin_stream.Write(RGBA4444_TAG);
			// At full scale pm is still the caller's pixmap, so it is copied before dithering
			// rewrites its pixels.
			if (scale >= 1.0f) pm = pm.Copy();
			if (dither) GraphicsExtensions.FloydSteinberg(pm,Color32Palette.RGBA4444);
			bin_stream.Write(pm.ToBytes(TextureFormat.RGBA4444));
		} else {
			bin_stream.Write(ARGB32_TAG);
			bin_stream.Write(pm.ToBytes());
		}
		
	}
	
	const string SavePath_Temporary = "TemporaryTextures";
	const string SavePath_Final = "SavedTextures";
	
	const bool use_high_compression = false;
	
	public string PaintPath_Order;
	
	/// <summary>
	/// Parses PaintPath_Order into 1-based path numbers, negative meaning reversed. Digits build a
	/// number, each '-' flips the sign, '+' is ignored, and any other character ends a number.
	/// Example: "3,-1 2" yields 3, -1 and 2. Zero and numbers above the path count are dropped.
	/// </summary>
	public IEnumerable<int> PaintPath_Indices() {
		var metadata = deriv_info.Metadata;
		if (metadata == null) yield break;
		var pp = metadata.PaintPaths;
		if (pp == null) yield break;
		if (pp.Count == 0) yield break;
		int num = 0;
		int sign = 1;
		if (!string.IsNullOrEmpty(PaintPath_Order)) {
			for (int i=0;i<PaintPath_Order.Length;i++) {
				var c = PaintPath_Order[i];
				if (c == '-') {
					sign = -sign;
				} else if (c == '+') {
				} else {
					if (c >= '0' && c <= '9') {
						num = num*10 + (c-'0');
					} else {
						if (num != 0 && num <= pp.Count)
							yield return num*sign;
						sign = 1;
						num = 0;
					}
				}
			}
		}
		if (num != 0 && num <= pp.Count) yield return sign*num;
	}
	/// <summary>
	/// Draws every path faintly, then the ordered ones in full colour in their chosen direction.
	/// </summary>
	void DrawPaintPathGizmo() {
		var metadata = deriv_info.Metadata;
		if (metadata == null) return;
		var pp = metadata.PaintPaths;
		if (pp == null) return;
		if (pp.Count == 0) return;
		var tfm = transform;
		var rect = DrawingZoneFullRect;
		var ltw = tfm.localToWorldMatrix;
		var start_color = Color.red;		start_color.a = 0.35f;
		var end_color = Color.green;	end_color.a = 0.35f;
		for (int i=0;i<pp.Count;i++) {
			var path = pp[i];
			DrawPaintPathGizmo(rect,ltw,start_color,end_color,path);
		}
		start_color = Color.red; 
		end_color = Color.green;
		foreach (var id in PaintPath_Indices()) {
			int idx = Mathf.Abs(id)-1;
			int sign = Math.Sign(id);
			var path = pp[idx];
			DrawPaintPathGizmo(rect,ltw,start_color,end_color,path,sign);
		}
	}
	
	/// <summary>
	/// Points are normalised to the rect and drawn in object space through Gizmos.matrix; hue runs
	/// from c0 to c1 along the path with saturation and value forced to 1. A single point is drawn
	/// as a cube, and point_id_offset rotates the start point.
	/// </summary>
	void DrawPaintPathGizmo(
		
		Rect r,Matrix4x4 m,Color c0,Color c1,
		
		PaintPath path,
		int point_direction = 1,
		int point_id_offset = 0
	) {
		var sz = r.size();
		var pt = r.min();
		int total = path.Points.Count;
		Vector3 prev_pt = Vector3.zero;
		var oldm = Gizmos.matrix;
		Gizmos.matrix = m;
		for (int i=0;i<total;i++) {
			float tf = (i+1f)/total;
			int id = point_direction >= 0 ? i : total-1-i;
			var wpt = (Vector2.Scale(path.Points[(point_id_offset+id)%total],sz) + pt).To3D();
			if (i != 0 || total == 1) {
				var color = (ColorHSV)Color.Lerp(c0,c1,tf);
				color.s = color.v = 1.0f;
				Gizmos.color = (Color)color;
				if (total == 1) {
					Gizmos.DrawCube(wpt,Vector3.one);
					Gizmos.DrawWireCube(wpt,Vector3.one);
				} else
					Gizmos.DrawLine(prev_pt,wpt);
			}
			prev_pt = wpt;
		}
		Gizmos.matrix = oldm;
	}
	
	/// <summary>
	/// Starts at most one pass at a time. The tile list is copied, but tile objects and the pixmap,
	/// mask and reference pixel arrays are shared with the worker, which writes into the pixmap.
	/// Example: threshold 0.5 becomes 128.
	/// </summary>
	void StartProcessingThread() {
		if (!HasTemplate) return;
		if (deriv_info.ReproductionMode) return;
		if (deriv_info.Metadata == null) return;
		if (deriv_info.Metadata.RefMap == null) return;
		if (processingState != null) return;
		var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
		processingState = new ProcessingState();
		processingState.enabled = true;
		processingState.done = false;
		processingState.tiles = new List<CanvasPainter.TextureTile>(painter.Tiles.Values);
		processingState.tile_size = painter.TileSize;
		processingState.dst_w = PaintingPixmap.w;
		processingState.dst_h = PaintingPixmap.h;
		processingState.dst_pixels = PaintingPixmap.pixels;
		processingState.msk_pixels = (BakedMaskPixmap != null) ? BakedMaskPixmap.pixels : null;
		var rr = deriv_info.Metadata.RefMap;
		processingState.ref_w = rr.w;
		processingState.ref_h = rr.h;
		processingState.ref_pixels = rr.pixels;
		processingState.ref_threshold = (byte)Mathf.RoundToInt(Mathf.Clamp01(cas.CompletenessAlphaThreshold)*255.0f);
		ThreadPool.QueueUserWorkItem(ProcessingThread_MainLoop,processingState);
	}
	/// <summary>
	/// Clears the old state's enabled flag so its worker returns at its next check; a new pass may
	/// start right away, and Update reads only the current state.
	/// </summary>
	void StopProcessingThread() {
		if (processingState == null) return;
		processingState.enabled = false;
 		processingState = null;
	}
	/// <summary>
	/// The two flags are volatile because the main thread and the worker read and write them
	/// without locks.
	/// </summary>
	class ProcessingState {
		public volatile bool enabled;
		public volatile bool done;
		public List<CanvasPainter.TextureTile> tiles;
		public int tile_size;
		public int dst_w;
		public int dst_h;
		public Color32[] dst_pixels;
		public Color32[] msk_pixels;
		public int ref_w;
		public int ref_h;
		public int[] ref_pixels;
		public long sumRA;
		public long sumGA;
		public long sumBA;
		public long sumA;
		public int ref_count;
		public byte ref_threshold;
		public Dictionary<Vector2i,bool> NonemptyTiles;
	}
	ProcessingState processingState;
	/// <summary>
	/// Walks each tile inside the grid, copies its clipped pixels into the painting pixmap with
	/// alpha limited by the mask's green channel, sums weighted colour, and counts each reference
	/// contour id once for pixels at or above the threshold.
	/// </summary>
	void ProcessingThread_MainLoop(object obj) {
		var pst = obj as ProcessingState;
		int tile_step = pst.tile_size-1;
		int dst_w=pst.dst_w, dst_h=pst.dst_h;
		var dst_pixels = pst.dst_pixels;
		var msk_pixels = pst.msk_pixels;
		bool has_bmps = msk_pixels != null;
		long sumRA=0, sumGA=0, sumBA=0, sumA=0;
		int ref_w = pst.ref_w, ref_h = pst.ref_h;
		var ref_pixels = pst.ref_pixels;
		var ref_accounted = new bool[ref_pixels.Length];
		int ref_count = 0;
		Action<int> account_ref_id = (rc_id) => {
			if (ref_accounted[rc_id]) return;
			ref_count++;
			ref_accounted[rc_id] = true;
		};
		var completed_tiles = new Pixmap<bool>((dst_w+1)/tile_step+1,(dst_h+1)/tile_step+1);
		byte ref_threshold = pst.ref_threshold;
		for (int ctile_id=0;ctile_id<pst.tiles.Count;ctile_id++) {
			var ctile = pst.tiles[ctile_id];
			if (!pst.enabled) return;
			if (ctile.tx<0 || ctile.tx>=completed_tiles.w || ctile.ty<0 || ctile.ty>=completed_tiles.h) continue;
			var ctile_width = ctile.pixmap.w;
			var cpixels = ctile.pixmap.pixels;
			int x0 = ctile.tx*tile_step - (int)canvas_offset.x;	// destx = x0 + cx
			int y0 = ctile.ty*tile_step - (int)canvas_offset.y;	// desty = y0 + cy
			int xmin = Mathf.Max(x0,0), ymin = Mathf.Max(y0,0);
			// The clamp to dst_w-1 and dst_h-1 keeps the inclusive loops inside the destination,
			// even though a tile covers tile_step+1 pixels.
			int xmax = Mathf.Min(x0+tile_step,dst_w-1), ymax = Mathf.Min(y0+tile_step,dst_h-1);
			bool anything_here = false;
			bool anything_here_on_borders_x = false;
			bool anything_here_on_borders_y = false;
			for (int dy=ymin;dy<=ymax;dy++) {
				// b combines the tile row and the -x0 shift, so b+dx indexes tile pixel (dx-x0,
				// dy-y0).
				int b=(dy-y0)*ctile_width-x0;
				int a=dy*dst_w;
				for (int dx=xmin;dx<=xmax;dx++) {
					var cidx = b+dx;
					var idx = a+dx;
					var pix = cpixels[cidx];
					if (has_bmps) pix.a = Math.Min(pix.a,msk_pixels[idx].g);
					sumRA += pix.r * pix.a;
					sumGA += pix.g * pix.a;
					sumBA += pix.b * pix.a;
					sumA += pix.a;
					if (pix.a >= ref_threshold) {
						// Nearest lookup into the reference map. Example: dst 400 and ref 100 map
						// dx 250 to 62.
						int nx = dx*ref_w/dst_w;
						int ny = dy*ref_h/dst_h;
						int cr_id = ref_pixels[nx+ny*ref_w];
						int ref_id = cr_id&ContourRefMap.BIT_ID_MASK;
						account_ref_id(ref_id);
						// Each neighbour bit also counts the adjacent id; ref_accounted keeps
						// every id counted once.
						if ((cr_id&ContourRefMap.BIT_NB0) != 0) account_ref_id(ref_id-1);
						if ((cr_id&ContourRefMap.BIT_NB1) != 0) account_ref_id(ref_id+1);
						if ((cr_id&ContourRefMap.BIT_NB2) != 0) account_ref_id(ref_id-ref_w);
						if ((cr_id&ContourRefMap.BIT_NB3) != 0) account_ref_id(ref_id+ref_w);
						if ((cr_id&ContourRefMap.BIT_NB4) != 0) account_ref_id(ref_id-1-ref_w);
						if ((cr_id&ContourRefMap.BIT_NB5) != 0) account_ref_id(ref_id-1+ref_w);
						if ((cr_id&ContourRefMap.BIT_NB6) != 0) account_ref_id(ref_id+1-ref_w);
						if ((cr_id&ContourRefMap.BIT_NB7) != 0) account_ref_id(ref_id+1+ref_w);
					}
					if (pix.a > 0) {
						anything_here = true;
						// A tile's first column and row are shared with its left and lower
						// neighbours, so ink there marks those tiles nonempty too.
						if (dx==x0) anything_here_on_borders_x = true;
						if (dy==y0) anything_here_on_borders_y = true;
					}
					if (!pst.enabled) return;
					dst_pixels[idx] = pix;
				}
			}
			completed_tiles[ctile.tx,ctile.ty] = anything_here;
			if (anything_here_on_borders_x) completed_tiles[ctile.tx-1,ctile.ty] = true;
			if (anything_here_on_borders_y) completed_tiles[ctile.tx,ctile.ty-1] = true;
			if (anything_here_on_borders_x & anything_here_on_borders_y) completed_tiles[ctile.tx-1,ctile.ty-1] = true;
		}
		pst.sumRA = sumRA;
		pst.sumGA = sumGA;
		pst.sumBA = sumBA;
		pst.sumA = sumA;
		pst.ref_count = ref_count;
		pst.NonemptyTiles = new Dictionary<Vector2i, bool>();
		for (int y=0;y<completed_tiles.h;y++) for (int x=0;x<completed_tiles.w;x++) {
			if (!completed_tiles[x,y]) continue;
			pst.NonemptyTiles[new Vector2i(x,y)] = true;
		}
		// A cancelled pass never sets done, so its partial totals are not applied.
		if (pst.enabled) pst.done = true;
	}
	
	/// <summary>
	/// Keeps the last four stroke points, pulls each new point toward the previous one, and samples
	/// a spline through the four points so every crossed integer pixel reaches the callback.
	/// </summary>
	class TrajectorySmoother {
		public Vector3 p0;
		public Vector3 p1;
		public Vector3 p2;
		public Vector3 p3;
		public bool previous_data;
		Vector2i last;
		SplineInterpolator splin;
		public float tau = 0.5f;
		
		public TrajectorySmoother(float tau = 0.0f) {
			this.tau = Mathf.Clamp01(tau);
			splin = new SplineInterpolator(SplineType.Hermite);
			splin.tension = 0.0f;
			splin.bias = 0.0f;
		}
		
		public void NewPoint(Vector3 p,float accuracy,Action<Vector2i,bool> callback,bool ignore_tau = false) {
			var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
			tau = cas.MarkerTau;
			// Dividing by frame time makes smoothing frame-rate dependent. Example: MarkerTau 0.01
			// at 0.02 s gives 0.5.
			tau /= Mathf.Max(Time.deltaTime,1e-05f);
			p.z = 0.0f;
			// The first point fills all four slots and is reported with first_point true.
			if (!previous_data) {
				p0 = p;
				p1 = p;
				p2 = p;
				p3 = p;
				previous_data = true;
				last = (Vector2i)p.To2D();
				callback(last,true);
				return;
			}
			float dist_no_tau = cas.MarkerDistNoTau;
			float tau_pow = cas.MarkerTauPow;
			float rel_dist = (p - p3).magnitude/dist_no_tau;
			// Moves no farther than MarkerDistNoTau get damping 1 and no pull; longer moves are
			// pulled back. Example: tau 0.5, distance ratio 4 and power 1 give damping 0.25 and a
			// weight of 0.333*0.75 = 0.25 toward the previous point.
			float damping = Mathf.Pow(1.0f/Mathf.Max(rel_dist,1.0f),tau_pow);
			float w_prev = tau/(1.0f+tau)*(1.0f-damping);
			float w_new = 1.0f - w_prev;
			if (!ignore_tau) p = p*w_new + p3*w_prev;
			p0 = p1;
			p1 = p2;
			p2 = p3;
			p3 = p;
			rel_dist = (p2 - p1).magnitude/dist_no_tau;
			damping = Mathf.Pow(1.0f/Mathf.Max(rel_dist,1.0f),tau_pow);
			splin.tension = damping;
			// Reproduction uses linear interpolation with tension 1 and no pull.
			if (ignore_tau) splin.tension = 1.0f;
			splin.spline_type = SplineType.Hermite;
			if (ignore_tau) splin.spline_type = SplineType.Linear;
			var d_start = p1 - p0;
			var d_end = p2 - p3;
			var guess = p1 + d_start;
			var miss = p2 + d_end - guess;
			float path_len = d_start.magnitude + d_end.magnitude + miss.magnitude;
			float step = 0.5f;
			// Samples every half unit along an estimate of the path length. Example: length 3
			// gives 6 samples, and repeated pixels are skipped.
			int steps = Mathf.CeilToInt(path_len/step);
			float fsteps = steps;
			var c0 = p0;
			var c1 = p1;
			var c2 = p2;
			var c3 = p3;
			for (int i=1;i<=steps;i++) {
				float t = i/fsteps;
				Vector4 weights = splin[t];
				p = c0*weights.x + c1*weights.y + c2*weights.z + c3*weights.w;
				var pt = (Vector2i)p.To2D();
				if (pt != last) callback(pt,false);
				last = pt;
			}
		}
	}
}
