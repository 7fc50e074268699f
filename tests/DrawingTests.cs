// The drawing screen as the example builds it: colours by tap, strokes counted
// against the picture's contour, the eraser, completion with its save, home, the hint and the
// painting measure.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldero.Utils;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Example.Scenes;

namespace Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// The picture on the drawing scene, found once per test after the scene has run for 1.2
        /// seconds; tests that reload the drawing scene look up their own instance instead of using
        /// this one.
        /// </summary>
        readonly ContourDrawable picture;

        /// <summary>
        /// xUnit builds a fresh instance for each test, so this runs before every test: the shared
        /// settings are reset, the main scene is started and the drawing scene is loaded on top of
        /// it.
        /// </summary>
        public DrawingTests()
        {
            // global_vars is static, so without clearing it a value such as "[toplay]", set when a
            // dance is picked, would carry into the next test.
            ScenarioPlayer.global_vars.Clear();
            ContourAnalyzisSettings.PerformanceMeasured = false;
            ContourAnalyzisSettings.AutoSpatialResolution = 1;
            // The painting-measure test at the end asserts that MaxBakingPixels rises above this
            // zero, so every test must start from it with PerformanceMeasured false.
            ContourAnalyzisSettings.MaxBakingPixels = 0;
            Register();
            StartToMain();
            SceneManager.LoadScene(Drawing);
            // The drawing scene gets 1.2 seconds of engine time to settle before the picture is
            // looked up; the template test waits the same 1.2 seconds after its own load.
            EngineHost.Seconds(1.2f);
            picture = Object.FindObjectOfType<ContourDrawable>();
        }

        // A blue stroke that completes the picture, then the wait past its end.
        void FinishInBlue()
        {
            // Tapping (420, 80) picks the blue swatch; DrawingAgainWithAColourChosen confirms the
            // marker colour is blue after this helper.
            TapAt(420, 80);
            // This stroke at x = 150 runs from 400 down to -400, longer than the 200 to -200
            // strokes elsewhere; the save test shows it alone brings completeness to exactly 1.
            Stroke(150, 400, -400);
            // Called only for its wait until completeness stops changing; the value is not needed
            // here.
            SettledCompleteness(picture);
            // Three seconds past completion, after which the tests find the picture complete, the
            // save written and the draw-or-dance choice shown.
            EngineHost.Seconds(3f);
        }

        [Fact]
        public void StrokePaintsInThePickedColourAndTheEraserTakesItBack()
        {
            // (420, 200) is the red swatch, as the marker colour asserted next shows.
            TapAt(420, 200);
            Assert.Equal(new Color32(255, 0, 0, 255), ContourAnalyzisSettings.Instance.MarkerColor);
            Stroke(-150, 200, -200);
            // PaintedPixels is keyed by region and colour, so a single "left red" key means the
            // stroke touched only the left region and only in red.
            Assert.Equal(new[] { "left red" }, PaintedPixels().Keys);
            // One stroke over the left side covers part of the contour, so completeness falls
            // between 0.5 and 0.9 rather than reaching 1.
            Assert.InRange(SettledCompleteness(picture), 0.5f, 0.9f);

            // (420, -40) picks the eraser; retracing the same stroke must remove every painted
            // pixel and drop completeness to exactly 0.
            TapAt(420, -40);
            Stroke(-150, 200, -200);
            Assert.Empty(PaintedPixels());
            Assert.Equal(0f, SettledCompleteness(picture));
        }

        [Fact]
        public void ColourTapOnASwatchOverThePicturePaintsNothingUnderIt()
        {
            // Moves the blue swatch onto x = -150, over the picture, so a tap on the swatch also
            // lands on the paintable area below it.
            GameObject.Find("2:color=0,0,255").transform.position = new Vector3(-150, 0, 0);
            // A finger's tap on the blue swatch, moving a little while down.
            Stroke(-150, 30, -30, 10);
            // The tap on the swatch, even though the finger moved while down, must leave no paint
            // and no completeness.
            Assert.Empty(PaintedPixels());
            Assert.Equal(0f, SettledCompleteness(picture));
            // The next stroke paints blue, showing that the swatch tap did set the colour.
            Stroke(-150, 200, -200);
            Assert.Equal(new[] { "left blue" }, PaintedPixels().Keys);
        }

        [Fact]
        public void CompletenessCountsEachContourPointOnceAndNothingOffThePicture()
        {
            TapAt(420, 80);
            Stroke(-150, 200, -200);
            // The completeness of the left stroke alone is the reference the next two strokes must
            // leave unchanged.
            float half = SettledCompleteness(picture);
            // A stroke at x = 150 over the same span must give exactly the same value, not a
            // larger one.
            Stroke(150, 200, -200);
            Assert.Equal(half, SettledCompleteness(picture));
            // x = -420 lies beside the picture, so this stroke must add nothing.
            Stroke(-420, 200, -200);
            Assert.Equal(half, SettledCompleteness(picture));
        }

        [Fact]
        public void CompletedPictureIsSavedAndShownAgainAfterHome()
        {
            TapAt(420, 80);
            Stroke(150, 400, -400);
            // The long stroke brings completeness to exactly 1.
            Assert.Equal(1f, SettledCompleteness(picture));
            EngineHost.Seconds(3f);
            Assert.True(picture.IsComplete);
            // Completion writes Picture.painting under persistentDataPath/SavedTextures within the
            // three seconds.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SavedTextures", "Picture.painting")));

            // (-420, 300) is the home button.
            TapAt(-420, 300);
            // After completion no grown-up gate appears, unlike HomeBeforeTheEndAsksAGrownUpFirst.
            Assert.Null(Gate());
            EngineHost.Seconds(1.5f);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
            var shown = Picture("Picture", 64).GetComponent<ContourDrawable>();
            // Two frames let the main scene's copy of the picture load the saved data.
            EngineHost.Frames(2);
            Assert.True(shown.LoadedUserData);
            // The save holds the paint over the contour line in the zone colour.
            var colours = shown.PaintingTexture.GetPixels32().Where(c => c.a > 128).Select(c => new Color32(c.r, c.g, c.b, 255)).Distinct();
            // Pixels with alpha over 128 are kept, their alpha forced to 255 and duplicates
            // dropped; ordering by the blue channel puts black (b = 0) before blue (b = 255), so
            // exactly these two colours may remain.
            Assert.Equal(new[] { new Color32(0, 0, 0, 255), new Color32(0, 0, 255, 255) }, colours.OrderBy(c => c.b));
        }

        [Fact]
        public void DoneDrawingAsksToDrawOrDanceAndATapPicksTheDance()
        {
            FinishInBlue();
            var player = Object.FindObjectOfType<ScenarioPlayer>();
            // While the draw-or-dance choice is shown the scenario player stays disabled.
            Assert.False(player.enabled);
            // (-420, 80) picks the dance, which turns the player back on with "[toplay]" set to
            // "1" and starts the "Dance" animation.
            TapAt(-420, 80);
            EngineHost.Seconds(0.5f);
            Assert.True(player.enabled);
            Assert.Equal("1", ScenarioPlayer.global_vars["[toplay]"]);
            Assert.True(picture.GetComponent<Animation>().IsPlaying("Dance"));
        }

        [Fact]
        public void HomeBeforeTheEndAsksAGrownUpFirst()
        {
            TapAt(-420, 300);
            // Before completion, home brings up the grown-up gate first.
            Assert.NotNull(Gate());
            // A plain tap in the middle does not pass the gate, so after 1.5 seconds the drawing
            // scene is still active.
            TapAt(0, 0);
            EngineHost.Seconds(1.5f);
            Assert.Equal("Drawing", SceneManager.GetActiveScene().name);

            TapAt(-420, 300);
            // The two-finger swipe down passes the gate, and the scene switches to Main.
            SwipeDownTwoFingers();
            EngineHost.Seconds(1.5f);
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void HintHandFollowsThePaintPathThenReturns()
        {
            var hand = GameObject.Find("Hand").transform;
            // The hand's y is sampled every 0.5 seconds and rounded to one decimal by Round(y *
            // 10) / 10, e.g. -204.83 becomes -2048.3, then -2048, then -204.8.
            var ys = Enumerable.Range(0, 4).Select(i => { EngineHost.Seconds(0.5f); return Mathf.Round(hand.position.y * 10) / 10; }).ToArray();
            // Three samples climb along the path, then the fourth jumps back down as the hand
            // returns to its start.
            Assert.Equal(new[] { -204.8f, 0f, 204.8f, -422.4f }, ys);
        }

        [Fact]
        public void HintMessagesReachTheirListenersWhileTheHintDrivesThePointer()
        {
            var heard = new List<GameObject>();
            // List.Add serves as the callback for both messages, so the list records them in the
            // order they arrive.
            Callback<GameObject> listener = heard.Add;
            Messenger.AddListener("DrawableHintAnimator_SetDrawable", listener);
            Messenger.AddListener("DrawableHintAnimator_IterationEnd", listener);
            // The listeners are added before the reload, so the messages sent while the new scene
            // starts are caught too.
            SceneManager.LoadScene(Drawing);
            EngineHost.Frame();
            // After one frame the hint animator is told to drive the pointer while it plays.
            Object.FindObjectOfType<DrawableHintAnimator>().DriveMouse = true;
            EngineHost.Seconds(3.5f);
            // Both listeners come off before the asserts, so the list stops growing at what the
            // 3.5 seconds produced.
            Messenger.RemoveListener("DrawableHintAnimator_SetDrawable", listener);
            Messenger.RemoveListener("DrawableHintAnimator_IterationEnd", listener);
            // The path's end, then the hand back at its start.
            var drawn = Object.FindObjectOfType<ContourDrawable>().gameObject;
            // The first message carries null rather than the picture.
            Assert.Equal(new[] { null, drawn, drawn }, heard);
        }

        [Fact]
        public void HomeTappedTwiceAfterTheEndLeavesOnce()
        {
            FinishInBlue();
            // A one-second clip (44100 samples at 44100 Hz on one channel) set as the home sound,
            // so the sounds it starts can be told apart.
            var home = AudioClip.Create("Home", 44100, 1, 44100, false);
            Object.FindObjectOfType<GUI_Reactions_New>().Sound_Home = home;
            // Two taps with no wait between them: both reach the home button before the scene can
            // change.
            EngineHost.Tap(ScreenPoint(new Vector2(-420, 300)));
            EngineHost.Tap(ScreenPoint(new Vector2(-420, 300)));
            // Exactly one sound plays this clip, so the second tap started no second leave.
            Assert.Single(Object.FindObjectsOfType<AudioController.Sound>(), sound => sound.clip == home);
        }

        [Fact]
        public void DrawingAgainWithAColourChosenRestoresItWithoutARandomSwatch()
        {
            FinishInBlue();
            // (-420, 200) picks drawing again from the draw-or-dance choice.
            TapAt(-420, 200);
            EngineHost.Seconds(0.5f);
            Assert.True(picture.DrawingEnabled);
            Assert.Empty(EngineHost.Errors);
            // The blue chosen before completion is still the marker colour, with no error logged
            // on the way.
            Assert.Equal(new Color32(0, 0, 255, 255), ContourAnalyzisSettings.Instance.MarkerColor);
        }

        [Fact]
        public void PictureWithoutATemplateFadesItsStrokesOut()
        {
            // The handler clears the picture's DstMat as soon as the scene loads, so the picture
            // runs with no template material.
            System.Action<Scene, LoadSceneMode> free = (scene, mode) => Object.FindObjectOfType<ContourDrawable>().deriv_info.DstMat = null;
            SceneManager.sceneLoaded += free;
            SceneManager.LoadScene(Drawing);
            EngineHost.Seconds(1.2f);
            // The handler is removed right after the wait, so later loads keep their template.
            SceneManager.sceneLoaded -= free;
            var canvas = Object.FindObjectOfType<ContourDrawable>();
            TapAt(420, 200);
            Stroke(-150, 200, -200);
            Assert.Equal(new[] { "left red" }, PaintedPixels().Keys);
            // Turning drawing off starts the strokes' fade, which reaches an alpha of 0 within one
            // second with no error logged.
            canvas.DrawingEnabled = false;
            EngineHost.Seconds(1f);
            Assert.Empty(EngineHost.Errors);
            Assert.Equal(0f, canvas.FadeAlpha);
        }

        [Fact]
        public void BrushTakesTheShapeOfEachNewSourceAtTheSameSize()
        {
            var square = new Texture2D(8, 8);
            // An 8 × 8 square in which all 64 pixels are opaque white.
            square.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 64).ToArray());
            var dot = new Texture2D(8, 8);
            // The dot is opaque only at index 27, which is row 3, column 3 (27 / 8 = 3, 27 % 8 =
            // 3) of the 8-wide pixel array.
            dot.SetPixels32(Enumerable.Range(0, 64).Select(i => new Color32(255, 255, 255, (byte)(i == 27 ? 255 : 0))).ToArray());
            var brush = new CanvasPainterBrush(square, 8, Color.white);
            Assert.True(brush.Set(dot, 8, Color.white));
            // After switching to the dot the corner pixel is transparent, so the cached pixmap
            // took the dot's shape.
            Assert.Equal(0, brush.CachedPixmap[0, 0].a);
            Assert.True(brush.Set((Pixmap<Color32>)square, 8, Color.white));
            // Set takes a Pixmap or a Texture; a null texture still returns true and leaves the
            // corner transparent again.
            Assert.True(brush.Set((Texture)null, 8, Color.white));
            Assert.Equal(0, brush.CachedPixmap[0, 0].a);
        }

        [Fact]
        public void AntialiasFollowsTheZoomOfAPictureShownWithoutSettings()
        {
            SceneManager.LoadScene(Main);
            EngineHost.Frames(2);
            var thumb = Picture("Thumb", 64);
            var material = thumb.GetComponent<Renderer>().sharedMaterial;
            // Zeroing _AA_Size makes the next assert show that the drawable wrote a new value.
            material.SetFloat("_AA_Size", 0);
            thumb.GetComponent<ContourDrawable>().UpdateAntialiasing = true;
            EngineHost.Frames(2);
            // The material is read again after the update, in case the renderer holds a different
            // one by then.
            material = thumb.GetComponent<Renderer>().sharedMaterial;
            float near = material.GetFloat("_AA_Size");
            Camera.main.orthographicSize *= 2;
            EngineHost.Frame();
            Assert.True(near > 0);
            // Doubling orthographicSize doubles _AA_Size, compared to 4 decimals; a value of 0.5
            // near would have to read 1.0 after the zoom.
            Assert.Equal(near * 2, material.GetFloat("_AA_Size"), 4);
        }

        [Fact]
        public void MarkersBuildOneQuadPerSegmentOrSpot()
        {
            var trail = Quad("Trail", Vector2.zero, 1).AddComponent<MarkerTrail>();
            EngineHost.Frame();
            // Three segment points, the second raised to z = 5 and the third only 0.05 from it
            // along x.
            trail.AddSegment(Vector3.zero, 1);
            trail.AddSegment(new Vector3(1, 0, 5), 1);
            trail.AddSegment(new Vector3(1.05f, 0, 0), 1);
            trail.Rebuild();
            // Rebuild turns the three added points into 11 segments.
            Assert.Equal(11, trail.segments.Count);
            // 44 vertices = 11 segments × 4, one quad each.
            Assert.Equal(44, trail.GetComponent<MeshFilter>().sharedMesh.vertices.Length);

            var marker = new GameObject("Spots").AddComponent<MulticolorMarker>();
            marker.AddSpot(new Vector3(-5, 0), 1, Color.red);
            var middle = marker.AddSpot(Vector3.zero, 1, Color.green);
            marker.AddSpot(new Vector3(5, 0), 1, Color.blue);
            // Removing the middle spot by the handle AddSpot returned leaves red then blue in
            // order.
            marker.RemoveSpot(middle);
            Assert.Equal(new Color32[] { Color.red, Color.blue }, marker.Spots.Select(spot => spot.color));
            var bounds = marker.GetComponent<MeshFilter>().sharedMesh.bounds;
            // The outer spots at x = ±5 with size 1 reach out to ±6, and each spot spans y from -1
            // to 1.
            Assert.Equal((new Vector3(-6, -1), new Vector3(6, 1)), (bounds.min, bounds.max));
        }

        [Fact]
        public void PaintingMeasureSetsTheLimitsOnceAndLoadsItsLevel()
        {
            var measure = new GameObject("PaintingTest").AddComponent<PaintingPerformanceTest>();
            // With TestOncePerInstall the measure keeps its result in PlayerPrefs under
            // "PaintingTest:MBR".
            measure.TestOncePerInstall = true;
            EngineHost.Frames(3);
            // Three frames let the measure run, set MaxBakingPixels above zero, store the same
            // value and load the main scene.
            Assert.True(ContourAnalyzisSettings.MaxBakingPixels > 0);
            Assert.Equal(ContourAnalyzisSettings.MaxBakingPixels, PlayerPrefs.GetFloat("PaintingTest:MBR"));
            Assert.Equal("Main", SceneManager.GetActiveScene().name);

            // A stored result of 5 stands in for an earlier run on this install.
            PlayerPrefs.SetFloat("PaintingTest:MBR", 5);
            ContourAnalyzisSettings.PerformanceMeasured = false;
            SceneManager.LoadScene(Drawing);
            EngineHost.Frame();
            // The second measure finds the stored 5 and applies it as the limit instead of
            // measuring again.
            new GameObject("PaintingTest").AddComponent<PaintingPerformanceTest>().TestOncePerInstall = true;
            EngineHost.Frames(3);
            Assert.Equal(5, ContourAnalyzisSettings.MaxBakingPixels);
        }
    }
}
