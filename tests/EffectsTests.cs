// The effects set up their cameras, materials and motion, and the debug tools show the
// auth state, clear the keys and leave the messenger clean, in the main scene as the example
// builds them.
using System.Globalization;
using AlvitroSDK;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class EffectsTests
    {
        public EffectsTests()
        {
            // Every test starts from the invariant culture, so strings like "s=0.5,2,1" parse with
            // a point; the comma-culture test switches away and restores this in its finally
            // block.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Scenes.Register();
            Scenes.StartToMain();
        }

        /// <summary>
        /// A walker on a straight spline along x at the given speed, with scale 1 and no per-curve
        /// overrides.
        /// </summary>
        static SplineSpeedWalker Walker(float speed)
        {
            var spline = new GameObject("Line").AddComponent<BezierSpline>();
            // Seven points form two cubic curves, 0 to 100 and 100 to 150; each curve's control
            // points are evenly spaced along the line, so x moves at a steady rate along each
            // curve.
            spline.points = new[] { new Vector3(0, 0), new Vector3(100 / 3f, 0), new Vector3(200 / 3f, 0), new Vector3(100, 0),
                new Vector3(350 / 3f, 0), new Vector3(400 / 3f, 0), new Vector3(150, 0) };
            var walker = new GameObject("Walker").AddComponent<SplineSpeedWalker>();
            walker.spline = spline;
            walker.sharedSpeed = speed;
            walker.sharedScale = 1;
            walker.specialSettings = new WalkerCurveData[0];
            return walker;
        }

        [Fact]
        public void EffectsSetUpFromTheirSettings()
        {
            Effects.Build();
            EngineHost.Frames(2);
            var glow = GameObject.Find("Glow/RenderCamera").GetComponent<Camera>();
            // The glow's render camera has orthographic size 70 and a 140 × 140 target, twice that
            // size.
            Assert.Equal((70f, 140, 140), (glow.orthographicSize, glow.targetTexture.width, glow.targetTexture.height));
            Assert.Equal(new Vector3(70, 70, 0), GameObject.Find("Glow").GetComponent<MeshFilter>().sharedMesh.vertices[2]);
            var plane = GameObject.Find("ShadowPlane").GetComponent<Shadow2DPlane>();
            Assert.True(plane.cam.enabled);
            Assert.Equal(80, plane.GetComponent<Renderer>().sharedMaterial.mainTexture.width);
            Assert.Equal(new Vector3(100, 50, 0), GameObject.Find("Leaf").transform.position);
            // After 120 frames the ball has come to rest at (0, -100).
            EngineHost.Frames(120);
            Assert.Equal(new Vector3(0, -100, 0), GameObject.Find("Ball").transform.position);
            var lid = GameObject.Find("Lid").GetComponent<Animation>();
            Scenes.TapAt(400, -100);
            // The first tap on the lid plays "Open" forward at speed 1, the second plays it back
            // at -1.
            Assert.Equal(1f, lid["Open"].speed);
            Scenes.TapAt(400, -100);
            Assert.Equal(-1f, lid["Open"].speed);
        }

        [Fact]
        public void DebugToolsShowTheAuthStateClearKeysAndLeaveTheMessengerClean()
        {
            Effects.Build();
            EngineHost.Frames(2);
            var debug = Object.FindObjectOfType<DebugTools>();
            debug.DebugToolsButton.onClick.Invoke();
            Assert.True(debug.DebugToolsPanel.activeSelf);
            debug.AuthReturnButton.onClick.Invoke();
            debug.AuthChangeButton.onClick.Invoke();
            debug.AuthChangeButton.onClick.Invoke();
            Assert.Equal("Auth : False", debug.CurrentState.text);
            // After the three button presses the panel reports "Auth : False" and the premium flag
            // is off.
            Assert.False(AlvitroHelper.IsPremiumAccount);

            PlayerPrefs.SetInt("Drawing_1", 3);
            // The "go" message on Keys deletes saved keys such as "Drawing_1".
            GameObject.Find("Keys").SendMessage("go");
            Assert.False(PlayerPrefs.HasKey("Drawing_1"));

            // The language listener is registered while the main scene is up and is gone once the
            // drawing scene replaces it.
            Assert.True(Messenger.eventTable.ContainsKey("CyreDorUIViewEvent.LangUI"));
            SceneManager.LoadScene(Scenes.Drawing);
            EngineHost.Frames(2);
            Assert.False(Messenger.eventTable.ContainsKey("CyreDorUIViewEvent.LangUI"));
            Object.DestroyImmediate(GameObject.Find("MessengerHelper"));
            // Destroying MessengerHelper leaves the event table empty.
            Assert.Empty(Messenger.eventTable);
        }

        [Fact]
        public void WalkerCarriesLeftoverDistanceStopsAtTheEndAndRestartsOnUnpause()
        {
            var walker = Walker(30);
            walker.autoStart = true;
            EngineHost.Frames(4);
            // 4 frames × 30 = 120 reaches past the first curve's end at 100, and the 20 left over
            // is carried onto the second curve rather than lost.
            Assert.Equal(120f, walker.transform.position.x, 3);
            EngineHost.Frames(5);
            // Five more frames would reach 270, but the walker stops at the spline's end, 150.
            Assert.Equal(150f, walker.transform.position.x, 3);
            walker.Pause();
            walker.Unpause();
            // Unpause after Pause restarts the walk from the start at x = 0.
            Assert.Equal(0f, walker.transform.position.x, 3);
            walker.Pause();
            EngineHost.Frames(3);
            // While paused, three frames leave the walker at 0.
            Assert.Equal(0f, walker.transform.position.x, 3);
        }

        [Fact]
        public void ResetEventsApplyOnlyToTheirControllerAndTheirParts()
        {
            var arm = new GameObject("Arm").transform;
            arm.localPosition = new Vector3(5, 5, 5);
            var rig = new GameObject("Rig").AddComponent<ControllerReseter>();
            rig.transform.SetParent(arm);
            // The "Leg" event names another controller, so it changes nothing on the arm.
            rig.ResetController("Leg:p=1,2,3;");
            rig.ResetController("Arm:s=0.5,2,1;q=9;");
            // Only the arm's own event applies: its scale becomes (0.5, 2, 1), and q=9 leaves the
            // position at (5, 5, 5).
            Assert.Equal((new Vector3(5, 5, 5), new Vector3(0.5f, 2, 1)), (arm.localPosition, arm.localScale));
        }

        [Fact]
        public void ResetEventsWriteAndReadDecimalPointsInACommaCulture()
        {
            var arm = new GameObject("Arm").transform;
            arm.localPosition = new Vector3(1.5f, 2, 3);
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as decimal separator, which would clash with the comma between
            // vector parts.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Only the position is written, and 1.5 comes out with a point despite the comma
                // culture.
                var parameters = ControllerReseter.MakeParameters(arm, true, false, false);
                arm.localPosition = Vector3.zero;
                ControllerReseter.ResetController(parameters + "s=0.5,2,1;", arm);
                // Reading the string back restores position (1.5, 2, 3) from the zero it was set
                // to, and the appended scale applies too.
                Assert.Equal(("Arm:p=1.5,2,3;", new Vector3(1.5f, 2, 3), new Vector3(0.5f, 2, 1)), (parameters, arm.localPosition, arm.localScale));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void FrameAnimShowsEventFramesWithoutAReplacerThenRestoresAndUnhooksWhenDisabled()
        {
            SceneManager.LoadScene(Scenes.Drawing);
            EngineHost.Frames(2);
            var picture = GameObject.Find("Picture");
            foreach (var name in new[] { "Frame0", "Frame1" })
                picture.GetComponent<ContourDrawable>().deriv_info.DstFrames.Add(new Material(Shader.Find("Custom/Derivative")) { name = name });
            var anim = picture.AddComponent<ContourFrameAnim>();
            var renderer = picture.GetComponent<Renderer>();
            var shader = renderer.sharedMaterial.shader;
            Messenger.Broadcast("AE_ReplaceTexture", 1, picture);
            // Event frame 1 with no replacer puts a copy of "Frame1" on the renderer; Unity adds "
            // (Instance)" to a renderer's copied material.
            Assert.Equal("Frame1 (Instance)", renderer.sharedMaterial.name);
            anim.enabled = false;
            Assert.Equal(shader, renderer.sharedMaterial.shader);
            // Disabling the component restores the original shader and removes its
            // "AE_ReplaceTexture" listener.
            Assert.False(Messenger.eventTable.ContainsKey("AE_ReplaceTexture"));
        }

        [Fact]
        public void ScenesKeepPersistentListenersWhileTheMessengerHelperLives()
        {
            new GameObject("MessengerHelper").AddComponent<MessengerHelper>();
            int heard = 0;
            Messenger.AddListener("Persistent", () => heard++);
            SceneManager.LoadScene(Scenes.Drawing);
            EngineHost.Frames(2);
            Messenger.Broadcast("Persistent");
            // While a MessengerHelper lives, a listener added before the scene load still hears
            // the broadcast after it.
            Assert.Equal(1, heard);
            EngineHost.Reset();
            // EngineHost.Reset leaves the event table empty again.
            Assert.Empty(Messenger.eventTable);
        }

        [Fact]
        public void DebugToolsOffAndroidStayHiddenAndUnwired()
        {
            Application.platform = RuntimePlatform.IPhonePlayer;
            Effects.Build();
            EngineHost.Frames(2);
            // Resources.FindObjectsOfTypeAll is used because the debug tools object is inactive
            // here, and FindObjectOfType skips inactive objects.
            var debug = Resources.FindObjectsOfTypeAll<DebugTools>()[0];
            Assert.False(debug.gameObject.activeSelf);
            debug.DebugToolsButton.onClick.Invoke();
            // Off Android the button is not wired, so invoking it opens no panel.
            Assert.False(debug.DebugToolsPanel.activeSelf);
        }
    }
}
