/*
 * Holds one brush preset: its stamp textures, spacing, scale, random flag and paint and erase
 * sounds. Each ContourDrawable gets its own DrawableBrushCollection, built on first request with
 * one CanvasPainterBrush per texture, and kept in DBCs until cleared. Initialize must run before
 * GetBrushCollection because it creates DBCs; ContourAnalyzisSettings.Awake calls it for each
 * preset. UpdateSound turns drawing speed into a smoothed volume for the paint or erase clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beldero.Utils;

[Serializable]
public class CanvasBrushPreset
{
    public string name;

    public float interval;

    public Texture[] textures;

    public float scale = 1f;

    public AudioClip paintSound;
    public AudioClip eraseSound;

    private SoundState paintSoundState;
    private SoundState eraseSoundState;

    public bool random = true;

    public Dictionary<ContourDrawable, DrawableBrushCollection> DBCs;

    public CanvasBrushPreset()
    {
        interval = 0f;
        scale = 1f;
    }

    public void Initialize()
    {
        if (textures == null || textures.Length == 0)
            textures = new Texture[1];

        DBCs = new Dictionary<ContourDrawable, DrawableBrushCollection>();
    }

    public class DrawableBrushCollection
    {
        public CanvasPainterBrush[] brushes { get; private set; }

        public int current_id { get; set; }

        /// <summary>
        /// current_id wraps around: with 3 textures, id 7 picks brush 1.
        /// </summary>
        public CanvasPainterBrush current_brush { get { return brushes[current_id % brushes.Length]; } }

        public DrawableBrushCollection(Texture[] textures)
        {
            brushes = new CanvasPainterBrush[textures.Length];
            for (int i = 0; i < textures.Length; i++)
                brushes[i] = new CanvasPainterBrush(textures[i], 0, Color.white);
        }

        public void Update(float size, Color32 color)
        {
            for (int i = 0; i < brushes.Length; i++)
            {
                var brush = brushes[i];
                // Each brush keeps its texture; only its size and color change.
                brush.Set(brush.BrushTexture, size, color);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < brushes.Length; i++)
                brushes[i].Clear();
        }
    }

    public CanvasBrushPreset.DrawableBrushCollection GetBrushCollection(ContourDrawable drawable)
    {
        if (!DBCs.TryGetValue(drawable, out DrawableBrushCollection collection))
        {
            collection = new DrawableBrushCollection(textures);
            DBCs.Add(drawable, collection);
        }

        return collection;
    }

    public void ClearBrushCollection(ContourDrawable drawable)
    {
        if (DBCs == null) return;
        if (!DBCs.TryGetValue(drawable, out DrawableBrushCollection collection)) return;
        collection.Clear();
        // The cleared brushes are dropped, so the next GetBrushCollection for this drawable builds
        // fresh ones.
        DBCs.Remove(drawable);
    }

    public void UpdateSound(bool is_eraser, float speed)
    {
        paintSoundState.Update(paintSound, is_eraser ? 0 : speed);
        // Both states update on every call, the inactive one with speed 0, so its volume keeps
        // decaying. The states are fields, so Update changes the stored structs in place.
        eraseSoundState.Update(eraseSound, is_eraser ? speed : 0f);
    }

    private struct SoundState
    {
        public AudioController.Sound sound;

        public int frame;
        public float max_speed;
        public float old_speed;
        public float avg_speed;

        public void Update(AudioClip clip, float speed)
        {
            if (!clip) return;

            // A sound already playing this clip is reused; otherwise a new one starts at volume 0.
            if (!sound)
            {
                sound = Audio.FindSound(clip);
                if (!sound)
                    sound = Audio.PlaySound(clip, 0f, 1f, false, true);
            }

            var settings = ContourAnalyzisSettings.Instance;

            // On the first call in a new frame, the volume decays by PaintSoundDecay, the running
            // average is capped at the previous frame's peak, and the peak resets.
            if (Time.frameCount != frame)
            {
                sound.volume *= settings.PaintSoundDecay;
                avg_speed = Mathf.Min(avg_speed, max_speed);
                max_speed = 0f;
                old_speed = avg_speed;
                frame = Time.frameCount;
            }

            max_speed = Mathf.Max(max_speed, speed);
            // Example with tau 0.25, old_speed 0 and speed 10: avg = (10 + 0) / 1.25 = 8. The
            // volume then rises to at least 8 * PaintSoundScale and is clamped to 1.
            avg_speed = (max_speed + old_speed * settings.PaintSoundTau) / (1f + settings.PaintSoundTau);
            sound.volume = Mathf.Clamp01(Mathf.Max(sound.volume, avg_speed * settings.PaintSoundScale));
        }
    }
}
