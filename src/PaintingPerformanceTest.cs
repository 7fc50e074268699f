/*
 * Measures how fast this device paints and bakes, turns the timings into two
 * ContourAnalyzisSettings values, then loads scene levelLoad. Start either restores earlier
 * results from PlayerPrefs or, when nothing is measured yet and the settings singleton exists,
 * runs TestPainting and then TestBaking. TestPainting times straight strokes on a fresh CPU
 * painter, with Paint deciding when a brush stamp is due. TestBaking times BakeTextures on a
 * random texture. Start sets the shared Stopwatch and ScreenSize before either test runs.
 */
using Beldero.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PaintingPerformanceTest : MonoBehaviour {

    /// <summary>
    /// Only the painter queue is used; it sits one above the drawing zone queue, so the test canvas
    /// draws after it.
    /// </summary>
    const int RenderQueue_DrawingZone = 5000;
    const int RenderQueue_Painter = RenderQueue_DrawingZone + 1;

    public int PaintingRepeats = 5;
    public float PaintingTargetTime = 0.020f; // in seconds
    public int PaintingBrushID;
    public float PaintingBrushSize = 0.10f; // in screen size
    public float PaintingDrawLength = 1; // in screen size
    public int BakingRepeats = 1;
    public float BakingMaxTime = 0.500f; // in seconds
    public Vector2 BakingSize = new Vector2(256, 256);
    public bool BakingSizeRelative;
    public int BakingDerivSize = 64;
    public float BakingAntialiasScale = 1.0f;
    public bool TestOncePerInstall;

    /// <summary>
    /// Larger screen side in pixels, used to turn the screen-relative sizes into pixels.
    /// </summary>
    int ScreenSize;
    CanvasPainter_CPU painter;
    CanvasBrushPreset brush_preset;
    CanvasBrushPreset.DrawableBrushCollection dbc;
    Stopwatch stopwatch;
    /// <summary>
    /// State carried between Paint calls of one stroke.
    /// </summary>
    Vector2 last_paint_pos = Vector2.zero;
    float paint_length; // in pixels
    float stroke_length; // in pixels
    
    public int levelLoad = 1;
    void Start() {
        // Saved results are used only if they were stored under the mode string written below.
        // When they are, the tests are skipped.
        if (TestOncePerInstall && PlayerPrefs.GetString("PaintingTest:Mode") == "CPU:RGBA") {
            ContourAnalyzisSettings.AutoSpatialResolution = PlayerPrefs.GetFloat("PaintingTest:ASR");
            ContourAnalyzisSettings.MaxBakingPixels = PlayerPrefs.GetFloat("PaintingTest:MBR");
            ContourAnalyzisSettings.PerformanceMeasured = true;

            Debug.Log("PaintingTest:ASR = " + ContourAnalyzisSettings.AutoSpatialResolution);
            Debug.Log("PaintingTest:MBR = " + ContourAnalyzisSettings.MaxBakingPixels);
        }

        // TestPainting reads brush presets from the singleton, so the tests need it to exist.
        if (!ContourAnalyzisSettings.PerformanceMeasured && MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance != null) {
            ScreenSize = Mathf.Max(Screen.width, Screen.height);
            stopwatch = new Stopwatch();
        
            TestPainting();
            TestBaking();

            Debug.Log("AutoSpatialResolution = " + ContourAnalyzisSettings.AutoSpatialResolution);
            Debug.Log("MaxBakingPixels = " + ContourAnalyzisSettings.MaxBakingPixels);
            ContourAnalyzisSettings.PerformanceMeasured = true;

            if (TestOncePerInstall) {
                PlayerPrefs.SetFloat("PaintingTest:ASR", ContourAnalyzisSettings.AutoSpatialResolution);
                PlayerPrefs.SetFloat("PaintingTest:MBR", ContourAnalyzisSettings.MaxBakingPixels);
                PlayerPrefs.SetString("PaintingTest:Mode", "CPU:RGBA");
                PlayerPrefs.Save();
            }
        }
        
        // The next scene loads whether or not the tests ran.
        UnityEngine.SceneManagement.SceneManager.LoadScene(levelLoad);
    }

    void TestBaking() {
        if (BakingRepeats <= 0) return;

        // Size in pixels; when relative, BakingSize is a fraction of the screen width and height.
        var sz = BakingSize;
        if (BakingSizeRelative) sz = Vector2.Scale(sz, new Vector2(Screen.width, Screen.height));
        int pixels = (int)sz.x * (int)sz.y;

        // A square texture of random colors serves as input to the bake.
        var colors = new Color32[BakingDerivSize * BakingDerivSize];
        for (int i = 0; i < colors.Length; i++) colors[i] = Random.ColorHSV();
        var deriv_tex = new Texture2D(BakingDerivSize, BakingDerivSize, TextureFormat.RGBA32, false);
        deriv_tex.SetPixels32(colors);
        deriv_tex.Apply(false);
        
        int repeat = Mathf.Max(1, BakingRepeats);
        int total, test;
        total = 0;
        test = 0;
        
        for (int i = 0; i < repeat; i++) {
            test = TestBaking(sz, deriv_tex, BakingAntialiasScale);
            total += test;
        }
        
        // Total milliseconds divided by repeats times 1000 gives average seconds per bake.
        // MaxBakingPixels is then the pixel count that fits in BakingMaxTime at that rate.
        // Example: 256×256 = 65536 pixels baked in 100 ms gives 65536 / 0.1 × 0.5 = 327680.
        float milisec_per_pixel = total / (BakingRepeats * 1000.0f);
        Debug.Log("Baking total: " + total);

        ContourAnalyzisSettings.MaxBakingPixels = pixels / milisec_per_pixel * BakingMaxTime;

        Destroy(deriv_tex);
    }

    int TestBaking(Vector2 final_size, Texture deriv_tex, float aa_scale)
    {
        Pixmap<Color32> cs = null;
        Dictionary<Vector2i, bool> transparency = null;
        Texture2D tex_cs = null;
        Texture2D tex_t = null;

        // Bakes at final_size scaled by aa_scale. Only the BakeTextures call is timed, and the two
        // textures it returns are destroyed afterwards.
        var bake_size = final_size * aa_scale;
        stopwatch.Reset();
        stopwatch.Start();
        ContourDrawable.BakeTextures("", (Vector2i)final_size, deriv_tex, bake_size, null, ref cs, ref transparency, ref tex_cs, ref tex_t);
        stopwatch.Stop();
        UnityEngine.Object.Destroy(tex_cs);
        UnityEngine.Object.Destroy(tex_t);

        // Whole milliseconds; fractions are truncated.
        return (int)stopwatch.ElapsedMilliseconds;
    }

    void TestPainting() {
        if (PaintingRepeats <= 0) return;
        
        var cas = MonoBehaviourSingleton<ContourAnalyzisSettings>.Instance;
        
        // Clamping the ID means an out-of-range ID picks the first or last preset.
        brush_preset = cas.BrushPresets[Mathf.Clamp(PaintingBrushID, 0, cas.BrushPresets.Length - 1)];
        dbc = new CanvasBrushPreset.DrawableBrushCollection( brush_preset.textures );

        // Brush size and stroke length in pixels. Example: 0.10 × 1920 × scale 1 gives a 192-pixel
        // brush, and a draw length of 1 gives a 1920-point stroke.
        float size = PaintingBrushSize * ScreenSize * brush_preset.scale;
        int test_length = (int)(PaintingDrawLength * ScreenSize);

        int dummy_count;
        int repeat = Mathf.Max(1, PaintingRepeats);
        int test, total;
        // This first run is not added to total, which keeps one-time setup costs out of the
        // average.
        test = TestPainting(cas, size, test_length, out dummy_count );
        total = 0;
        
        for (int i = 0; i < repeat; i++) {
            test = TestPainting(cas, size, test_length, out dummy_count );
            total += test;
        }
        dbc.Clear();
        dbc = null;
        brush_preset = null;

        // Average seconds per stroke divided by the target time, floored at 1. Example: five
        // strokes totaling 250 ms give 0.05 s, and 0.05 / 0.020 = 2.5.
        float time_per_pixel = total / (PaintingRepeats * 1000.0f);
        
        Debug.Log("Painting total: " + total);
        ContourAnalyzisSettings.AutoSpatialResolution = Mathf.Max(1, time_per_pixel / PaintingTargetTime);
    }

    /// <summary>
    /// Builds a fresh white CPU canvas for each run so tiles do not carry over between runs. It
    /// times only Begin, L paint calls along row y = 0, and End. Setup and Dispose lie outside the
    /// timing.
    /// </summary>
    int TestPainting(ContourAnalyzisSettings cas, float size, int L, out int tile_count)
    {
        painter = new CanvasPainter_CPU();
        painter.BackgroundColor = Color.white;
        painter.TileSize = cas.TileSize;
        painter.Parent = transform;
        painter.CanvasMaterial = RuntimeAssets.MarkGC(CanvasPainter.DefaultCanvasMaterial(), true);
        painter.CanvasMaterial.renderQueue = RenderQueue_Painter;
        dbc.Update(size, Color.black);
    
        stopwatch.Reset();
        stopwatch.Start();
        painter.Begin();
        
        var first_point = true;
        for (int i = 0; i < L; i++) {
            Paint((Vector2i)new Vector2(i, 0), first_point);
            first_point = false;
        }
        
        
        painter.End();
        stopwatch.Stop();

        tile_count = painter.Tiles.Count;
        painter.Dispose();
        painter = null;

        return (int)stopwatch.ElapsedMilliseconds;
    }
    
    /// <summary>
    /// After the first point, a brush is set only once the distance walked since the last stamp
    /// reaches the preset interval times brush size. Otherwise the painter gets a null brush. With
    /// interval 0.5 and brush size 40, that is every 20 pixels along the test line.
    /// </summary>
    void Paint(Vector2i p, bool first_point)
    {
        int x = p.x;
        int y = p.y;

        var brush = dbc.current_brush;
                
        if (first_point) {
            paint_length = 0;
            painter.Brush = brush;
        }else{
            var dp = (Vector2)p - last_paint_pos;
            stroke_length += dp.magnitude;
            paint_length += dp.magnitude;
            
            float brush_interval = brush_preset.interval * brush.BrushSize;
            if (paint_length >= brush_interval) {
                paint_length = 0;
                
                // Steps to the next brush, or by a random step from 1 to mod-2 when the preset is
                // random. Example: with 3 brushes, id 2 and step 1, the next id is 0.
                int id = dbc.current_id;
                int adv = 1;
                int mod = dbc.brushes.Length;
                if (brush_preset.random) adv = Random.Range(1, mod-1);
                dbc.current_id = (id + adv) % mod;
                
                painter.Brush = dbc.current_brush;
            }else{
                painter.Brush = null;
            }
        }
        last_paint_pos = (Vector2)p;
        
        painter.Paint(x, y);
    }
    
}
