/*
 * Draws a full-screen coloured flash around scene changes. Start fades in when direction is 0;
 * otherwise it calls LoadScene, which starts a fade-out with an optional sound and audio fade. The
 * FadeUpdate coroutine draws a tinted quad at the end of each frame, with alpha moving over
 * flash_duration. When a fade-out finishes, it loads levelID through LoadLevelAndCleanup, which
 * destroys ContourDrawable objects and collects garbage before the load and unloads unused assets
 * after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Beldero.Utils;

public class SceneFader : MonoBehaviour
{
	public int levelID;
	public int direction;

	public bool fade_sounds = true;
	public float flash_duration = .2f;
	public Color flash_color = Color.white;
	float flash_time_start = -1;

	public AudioClip flash_sound;
	public Shader flash_shader;
	Material flash_material;

	public void LoadScene(int levelID = -1)
	{
		if (levelID >= 0)
		{
			this.levelID = levelID;
		}
		if (flash_sound != null) Beldero.Utils.Audio.PlaySound(flash_sound);
		direction = 1;
		flash_time_start = Time.time;
		StartCoroutine(FadeUpdate());
		if (fade_sounds)
		{
			Beldero.Utils.AudioController.FadeAll(flash_duration, 0);
		}
	}

	void Start()
	{
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		if (flash_material == null)
		{
			if (flash_shader == null)
				flash_shader = Shader.Find("Unlit/TintedTextureShader");
			flash_material = new Material(flash_shader).MarkGC();
		}

		// Direction 0 at start means the fade-in branch, with alpha falling from 1 to 0.
		if (direction == 0)
		{
			direction = -1;
			flash_time_start = Time.time;
			StartCoroutine(FadeUpdate());
		}
		else LoadScene(levelID);
	}

	IEnumerator FadeUpdate()
	{
		while (direction != 0)
		{
			yield return new WaitForEndOfFrame();
			float flash_time = (Time.time - flash_time_start);
			// With flash_duration 0.2 and 0.05 elapsed, a is 0.25 on a fade-out and 0.75 on a
			// fade-in.
			float a = Mathf.Clamp01(flash_time / flash_duration);
			if (direction < 0)
				a = 1 - a;

			if (a > 0)
			{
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

			// Only a finished fade-out loads the scene; setting direction to 0 ends the loop in
			// both cases.
			if (flash_time > flash_duration)
			{
				if (direction > 0)
				{
					LoadLevelAndCleanup(levelID, true, true);
				}
				direction = 0;
			}
		}
	}

	public static void LoadLevelAndCleanup(int levelID, bool pre = false, bool post = false)
	{
		if (pre)
		{
			ManualCleanup();
			RuntimeAssets.GCCollect();
		}
		if (levelID >= 0)
			SceneManager.LoadScene(levelID);
		if (post)
		{
			RuntimeAssets.GCCollect();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}
	}

	static void ManualCleanup()
	{
		// Copies the components into a list before the loop disposes and destroys them.
		var drawables = new List<ContourDrawable>(SceneObjects.Components<ContourDrawable>(true));
		foreach (var drawable in drawables)
		{
			if (drawable == null) continue;
			var obj = drawable.gameObject;
			drawable.Dispose(false);
			Object.Destroy(drawable);
			Object.Destroy(obj);
		}
	}
}
