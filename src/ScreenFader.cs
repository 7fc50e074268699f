/*
 * Draws a full-screen tinted quad whose alpha fades over flash_duration seconds. If direction is 0
 * at Start, one fade-out from full color runs. After that, other code sets the static dir, and
 * Update copies it into direction and starts a new fade. Start also copies flash_duration to the
 * static FD, forces a garbage collection and unloads unused assets.
 */
using System;
using System.Collections;
using Beldero.Utils;
using UnityEngine;

public class ScreenFader : MonoBehaviour
{
    public float flash_duration = 0.5f;
    public Color flash_color = Color.white;
    public int direction;
    public static int dir;
    public bool fade_sounds;
    public static float FD;

    private float flash_time_start = -1.0f;
    public AudioClip flash_sound;
    public Shader flash_shader;
    private Material flash_material;

    void Start()
    {
        FD = flash_duration;
        GC.Collect();
        Resources.UnloadUnusedAssets();

        if (flash_material == null)
        {
            if (flash_shader == null)
            {
                flash_shader = Shader.Find("Unlit/TintedTextureShader");
            }

            flash_material = new Material(flash_shader).MarkGC();
        }

        if (direction == 0)
        {
            direction = -1;
            flash_time_start = Time.time;
            StartCoroutine(FadeUpdate());
        }
    }

    /// <summary>
    /// Each pass waits for the end of the frame and draws in GL orthographic space, where 0 to 1 on
    /// each axis covers the whole screen.
    /// </summary>
    IEnumerator FadeUpdate()
    {
        while (direction != 0)
        {
            yield return new WaitForEndOfFrame();
            float elapsedTime = Time.time - flash_time_start;
            // Progress runs from 0 to 1 over flash_duration and is inverted for a negative
            // direction. With 0.5 s and 0.125 s elapsed, it is 0.25 going forward or 0.75 going
            // backward, and that value scales the color's alpha.
            float flashProc = Mathf.Clamp01(elapsedTime / flash_duration);

            if (direction < 0)
            {
                flashProc = 1.0f - flashProc;
            }
            
            if ((elapsedTime < flash_duration) && (flashProc > 0.0f))
            {
                if (flash_material == null)
                {
                    if (flash_shader == null)
                    {
                        flash_shader = Shader.Find("Unlit/TintedTextureShader");
                    }

                    flash_material = new Material(flash_shader).MarkGC();
                }

                flash_material.color = flash_color.SetA(flash_color.a*flashProc);
                flash_material.SetPass(0);
                GL.PushMatrix();
                GL.LoadOrtho();
                GL.Begin(GL.QUADS);
                GL.TexCoord2(0.0f, 0.0f);
                GL.Vertex3(0.0f, 0.0f, 0.0f);
                GL.TexCoord2(0.0f, 1.0f);
                GL.Vertex3(0.0f, 1.0f, 0.0f);
                GL.TexCoord2(1.0f, 1.0f);
                GL.Vertex3(1.0f, 1.0f, 0.0f);
                GL.TexCoord2(1.0f, 0.0f);
                GL.Vertex3(1.0f, 0.0f, 0.0f);
                GL.End();
                GL.PopMatrix();
            }

            // Once the time is up, a direction above 1 counts down by one per pass, and any other
            // value ends the loop.
            if (elapsedTime > flash_duration)
            {
                if (direction > 1)
                {
                    direction--;
                }
                else
                {
                    direction = 0;
                }
            }
        }
    }

    void Update()
    {
        // dir is cleared right after it is read, so each request starts only one fade.
        if (dir != 0)
        {
            direction = dir;
            dir = 0;
            flash_time_start = Time.time;
            StartCoroutine(FadeUpdate());
        }
    }

}
