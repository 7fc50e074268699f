/*
 * Drives a hidden orthographic camera, parented to a canvas tile, that renders one frame for the
 * tile and then disables itself. Create builds the camera object and the shared solid material.
 * Init places the camera in front of the tile mesh and leaves it disabled until SetEnabled(true).
 * OnPreRender reconfigures the camera and fits a shared quad to the view in tile-local space.
 * OnPostRender redraws the tile's front texture from the second frame on, lets painter_gpu render,
 * and then disables itself.
 */
using UnityEngine;
using Beldero.Utils;

[RequireComponent(typeof(Camera))]
public class TexturePainter : MonoBehaviour
{
	public CanvasPainter_GPU painter_gpu;
	public Camera cam;
	public CanvasPainter.TextureTile tile;

	static Material solid_material;

	public static TexturePainter Create(CanvasPainter.TextureTile tile = null)
	{
		if (solid_material == null)
		{
			solid_material = new Material(Shader.Find("Painter/CanvasSolidShader"));
		}
		var camera = new GameObject("cam");
		var tp = camera.EnsureComponent<TexturePainter>();
		if (tile != null) tp.Init(tile);
		return tp;
	}

	public void Init(CanvasPainter.TextureTile tile)
	{
		tex_initialized = false;
		var tfm = transform;
		tfm.ResetToParent(tile.tfm);
		// Sits one unit toward negative z from the mesh centre, facing the tile.
		tfm.localPosition = tile.mesh.bounds.center + Vector3.back;
		this.tile = tile;
		InitCam();
		SetEnabled(false);
	}

	public void Dispose()
	{
		cam.gameObject.Dispose();
		tile = null;
		painter_gpu = null;
		cam = null;
	}

	public void InitCam()
	{
		cam = gameObject.EnsureComponent<Camera>();
		cam.depth = -10;
		CamSetup();
	}

	void CamSetup()
	{
		cam.backgroundColor = CanvasPainter.TextureTile.BackgroundColor.SetA((byte)0);
		cam.pixelRect = new Rect(0, 0f, tile.size, tile.size);
		cam.orthographicSize = tile.size * .5f;
		cam.orthographic = true;
		// A culling mask of 0 renders no scene objects, so only what OnPostRender draws reaches
		// the target.
		cam.cullingMask = 0;
		cam.clearFlags = CameraClearFlags.Depth;
	}

	public void SetEnabled(bool state)
	{
		cam.enabled = state;
		this.enabled = state;
		gameObject.SetActive(state);
	}

	static Mesh mesh; bool tex_initialized;

	void OnPreRender()
	{
		CamSetup();
		if (mesh == null) mesh = MeshUtils.SpriteMesh(new Rect());
		var center = new Vector3(-.5f, .5f) * .5f;
		var min = ViewPoint(0, 0) + center;
		var size = ViewPoint(1, 1) + center - min;
		var r = new Rect(min.x, min.y, size.x, size.y);
		mesh.vertices = new[] {
			new Vector3(r.xMin, r.yMin, 0),
			new Vector3(r.xMin, r.yMax, 0),
			new Vector3(r.xMax, r.yMax, 0),
			new Vector3(r.xMax, r.yMin, 0)
		};
		// On the first frame the camera clears to the transparent background instead of redrawing
		// the texture.
		if (!tex_initialized)
			cam.clearFlags = CameraClearFlags.SolidColor;
	}

	Vector3 ViewPoint(float x, float y)
	{
		var pos = cam.ViewportToWorldPoint(new Vector3(x, y));
		return tile.tfm.worldToLocalMatrix.MultiplyPoint3x4(pos);
	}

	void OnPostRender()
	{
		if (tex_initialized)
		{
			var f = tile.texture_front_2d.filterMode;
			// Switches to point filtering only for this draw and restores the previous mode
			// afterwards.
			tile.texture_front_2d.filterMode = FilterMode.Point;
			solid_material.mainTexture = tile.texture_front_2d;
			solid_material.SetPass(0);
			Graphics.DrawMeshNow(mesh, tile.tfm.localToWorldMatrix);
			tile.texture_front_2d.filterMode = f;
		}

		if (painter_gpu != null)
		{
			painter_gpu.OnRender(tile);
		}

		// Later frames keep the colour buffer and clear only depth, redrawing the texture
		// underneath.
		tex_initialized = true;
		cam.clearFlags = CameraClearFlags.Depth;
		SetEnabled(false);
	}
}
