/*
 * Drives frame swapping for a contour drawable in place of BnAnimReplaceTextures: Update switches
 * that component off and applies its activeTextureIndex here. In play mode, "AE_ReplaceTexture"
 * messages addressed to this GameObject also select a frame. With derived output it swaps the
 * renderer's shared material for a frame material, and with UseSource it sets a frame texture on
 * the material instead. The renderer's original material and texture are captured lazily as the
 * default, and index -1 is sent on disable and destroy to go back to them.
 */
using Beldero.Anim;
using Beldero.Utils;
using UnityEngine;

[ExecuteInEditMode]
public class ContourFrameAnim : MonoBehaviour
{
	Renderer rndr;
	ContourDrawable drawable;

	BnAnimReplaceTextures tex_replacer;
	Material default_mat;
	Texture default_tex;
	int current_frame = -1;

	/// <summary>
	/// Clears the captured defaults so the next ReplaceTexture captures them again from the
	/// renderer, while each component is looked up only once.
	/// </summary>
	public void Init()
	{
		default_mat = null;
		default_tex = null;
		if (rndr == null) rndr = GetComponent<Renderer>();
		if (drawable == null) drawable = GetComponent<ContourDrawable>();
		if (tex_replacer == null) tex_replacer = GetComponent<BnAnimReplaceTextures>();
	}

	void Awake()
	{
		Init();
	}

	void Start()
	{
		Init();
	}

	void OnEnable()
	{
		Init();
		if (Application.isPlaying) Messenger.AddListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
	}

	void OnDestroy()
	{
		ReplaceTexture(-1);
	}

	void OnDisable()
	{
		ReplaceTexture(-1);
		// Removal happens only when the event table still has the key.
		if (Application.isPlaying && Messenger.eventTable.ContainsKey("AE_ReplaceTexture")) Messenger.RemoveListener<int, GameObject>("AE_ReplaceTexture", AE_ReplaceTexture);
	}

	void Update()
	{
		if (tex_replacer == null) return;
		if (tex_replacer.enabled) tex_replacer.enabled = false;
		ReplaceTexture((int)tex_replacer.activeTextureIndex);
	}

	void ReplaceTexture(int index)
	{
		// While disabled, only the -1 reset sent from OnDisable and OnDestroy applies.
		if (!enabled && index != -1) return;
		// current_frame is not reset by Init, so a repeated index is skipped, including -1 after a
		// disable and re-enable.
		if (index == current_frame) return;
		current_frame = index;
		if (tex_replacer != null) tex_replacer.activeTextureIndex = index;
		if (drawable == null || rndr == null) return;

		if (default_mat == null)
		{
			default_mat = rndr.sharedMaterial;
			if (default_mat != null) default_tex = default_mat.mainTexture;
		}
		else if (default_tex == null)
		{
			default_tex = default_mat.mainTexture;
		}

		bool usingDefault = false;
		if (!drawable.deriv_info.UseSource)
		{
			var mat = drawable.deriv_info.DstFrames.SafeGet(index, default_mat);
			rndr.sharedMaterial = mat;
			usingDefault = mat == default_mat;
		}
		else
		{
			var tex = tex_replacer != null ? tex_replacer.textures.SafeGet(index) : null;
			if (tex == null) tex = default_tex;
			// In play mode the renderer's own material instance is edited rather than the shared
			// asset.
			var mat = Application.isPlaying ? rndr.material.MarkGC() : rndr.sharedMaterial;
			mat.mainTexture = tex;
			usingDefault = tex == default_tex;
		}

		if (Application.isPlaying)
		{
			var mat = rndr.material.MarkGC();
			Color color = Color.white;
			// Default frames are tinted white and others with the drawable's average color, and
			// only materials that have _Color are touched.
			if (!usingDefault) color = drawable.AverageColor;
			if (mat.HasProperty("_Color")) mat.color = color.SetA(mat.color.a);
		}
	}

	void AE_ReplaceTexture(int index, GameObject obj)
	{
		if (obj != gameObject) return;
		ReplaceTexture(index);
	}
}
