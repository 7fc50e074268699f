/*
 * Captures the camera's output to a PNG file when asked and covers the capture with a flash.
 * GrabFrame arms a capture, and the next OnPostRender encodes the frame before any flash quad is
 * drawn. It then plays a sound and starts a fading flash. For flash_state frames the quad is
 * forced opaque and the clip planes shrink so the scene renders almost nothing. After that the
 * planes saved in Start come back.
 */
using System.Collections;
using UnityEngine;
using Beldero.Utils;

public class Screenshotter : MonoBehaviour
{
	public string path = "";
	public bool grab;
	public bool ensure_dirs = false;

	public int flash_min_frames = 2;
	public float flash_duration = .15f;
	public float flash_duration_in = .02f;
	public Color flash_color = Color.white;
	public AudioClip flash_sound;
	public Shader flash_shader;
	Material flash_material;
	float flash_time_start = 0;
	bool do_flash = false;
	int flash_state = 0;

	int culling_mask = -1;
	Camera cam;
	float farClipPlane, nearClipPlane;

	void Start()
	{
		cam = GetComponent<Camera>();
		culling_mask = cam.cullingMask;
		// Save the original far and near clip plane values
		this.farClipPlane = cam.farClipPlane;
		this.nearClipPlane = cam.nearClipPlane;

		StartCoroutine(Registration());
	}

	public void GrabFrame(string path, bool ensure_dirs = false)
	{
		this.grab = true;
		this.path = path;
		this.ensure_dirs = ensure_dirs;
		// Sets the count of fully covered frames that follow the capture.
		this.flash_state = this.flash_min_frames;
	}

	void OnPostRender()
	{
		if (grab && ScreenshotEncodingState == 0)
		{
			grab = false;
			// Encoding happens before the quad is drawn in this call, so the saved image excludes
			// the flash.
			ScreenshotEncode();
			Beldero.Utils.Audio.PlaySound(flash_sound);
			do_flash = true;
			flash_time_start = Time.time;
			flash_state = flash_min_frames;
			flash_duration_in = 0;
		}

		float a = 0;
		if (do_flash)
		{
			float time = (Time.time - flash_time_start);
			if (time > flash_duration)
			{
				do_flash = false;
			}
			else
			{
				// With flash_duration_in at 0 the fade-in branch is never taken and alpha falls
				// linearly; at flash_duration 0.15 and 0.075 elapsed, a is 0.5.
				flash_duration_in = 0;
				if (time < flash_duration_in)
				{
					if (flash_duration_in > 0)
						a = time / flash_duration_in;
					else
						a = 1;
				}
				else
				{
					float etime = flash_duration - flash_duration_in;
					if (etime > 0)
						a = 1 - (time - flash_duration_in) / etime;
				}
			}
		}
		// While the counter lasts, alpha is 1 and the 0.01 to 0.02 clip range culls nearly all
		// geometry; once it reaches 0, the planes saved in Start are restored.
		if (flash_state > 0)
		{
			a = 1;
			flash_state--;
			cam.farClipPlane = .02f;
			cam.nearClipPlane = .01f;
		}
		else
		{
			cam.farClipPlane = farClipPlane;
			cam.nearClipPlane = nearClipPlane;
		}

		if (a > 0)
		{
			// The material is created on the first frame that needs a quad.
			if (flash_material == null)
			{
				if (flash_shader == null)
					flash_shader = Shader.Find("Unlit/TintedTextureShader");
				flash_material = new Material(flash_shader).MarkGC();
			}
			flash_material.color = flash_color.SetA(flash_color.a * a);
			flash_material.SetPass(0);
			GL.PushMatrix();
			GL.LoadOrtho();
			GL.Begin(GL.QUADS);
			{
				var z = 0f;
				GL.TexCoord2(0, 0); GL.Vertex3(0, 0, z);
				GL.TexCoord2(0, 1); GL.Vertex3(0, 1, z);
				GL.TexCoord2(1, 1); GL.Vertex3(1, 1, z);
				GL.TexCoord2(1, 0); GL.Vertex3(1, 0, z);
			}
			GL.End();
			GL.PopMatrix();
		}
	}

	public static int ScreenshotEncodingState => 0;

	/// <summary>
	/// Writes the screen as it stands to path as a PNG file; encoding finishes before it returns.
	/// </summary>
	void ScreenshotEncode()
	{
		if (string.IsNullOrEmpty(path))
			return;
		if (ensure_dirs)
			FileUtils.EnsureDir(path);
		// RGB24 drops alpha; the read covers the whole screen from the current render target.
		var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		shot.Apply();
		System.IO.File.WriteAllBytes(path, shot.EncodeToPNG());
		Destroy(shot);
	}

	IEnumerator Registration()
	{
		yield break;
	}
}
