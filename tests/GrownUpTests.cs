// Parental gates, the exit form, links, the full-version offer, UI views and fades,
// through the main scene as the example builds it and taps at screen points.
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Example.Scenes;

namespace Tests
{
    /// <summary>
    /// Every test starts from the main scene. It taps fixed screen points on that scene and then
    /// asserts on the gate, the open views, AppState flags and the URLs the host records as opened.
    /// </summary>
    public class GrownUpTests
    {
        /// <summary>
        /// xUnit creates a new instance for each fact, so Register and StartToMain run again before
        /// every test and no test depends on another's leftovers.
        /// </summary>
        public GrownUpTests()
        {
            Scenes.Register();
            Scenes.StartToMain();
        }

        /// <summary>
        /// Returns the names of UIContainer's direct children in transform order. Each child is one
        /// open UI view, so an empty array means no view is open. Cast is needed because Transform
        /// enumerates its children only as a non-generic IEnumerable.
        /// </summary>
        static string[] Views() => GameObject.Find("UIContainer").transform.Cast<Transform>().Select(t => t.name).ToArray();

        /// <summary>
        /// Holds Escape down for exactly one frame, releases it, then lets two more frames run so
        /// the back handling has finished before the caller asserts.
        /// </summary>
        static void PressEscape()
        {
            EngineHost.KeyDown(KeyCode.Escape);
            EngineHost.Frame();
            EngineHost.KeyUp(KeyCode.Escape);
            EngineHost.Frames(2);
        }

        [Fact]
        public void SwipeGateOpensTheLinkOnlyWhenPassed()
        {
            // The point (-250, -300) is the "Link" object's UriOpenButton, as the empty-address
            // test shows. In the default language it raises the swipe variant,
            // ParentalGateController.
            Scenes.TapAt(-250, -300);
            Assert.IsType<ParentalGateController>(Gate());
            Assert.True(AppState.instance.isShowParentalGate);
            // A plain tap in the middle is not a passing gesture. It closes the gate, clears
            // isShowParentalGate and opens nothing.
            Scenes.TapAt(0, 0);
            Assert.Null(Gate());
            Assert.False(AppState.instance.isShowParentalGate);
            Assert.Empty(EngineHost.OpenedUrls);

            Scenes.TapAt(-250, -300);
            // Only the two-finger downward swipe passes the gate. The link's address is then
            // opened exactly once.
            Scenes.SwipeDownTwoFingers();
            Assert.Null(Gate());
            Assert.Equal(new[] { "https://kids.example.org/colouring" }, EngineHost.OpenedUrls);
        }

        [Fact]
        public void MathGateForOtherLanguagesPassesOnTheRightAnswerOnly()
        {
            // With German as the current language, the button at (50, -300) raises the math
            // variant ParentalGateControllerUni instead of the swipe gate.
            AppState.instance.currentLang = CyreDorUILang.de;
            Scenes.TapAt(50, -300);
            Assert.IsType<ParentalGateControllerUni>(Gate());
            // A wrong answer closes the gate just as a correct one would, but no URL is recorded.
            Scenes.AnswerMathGate(false);
            Assert.Null(Gate());
            Assert.Empty(EngineHost.OpenedUrls);

            Scenes.TapAt(50, -300);
            // Escape is a third way out of the gate, and it also opens nothing.
            PressEscape();
            Assert.Null(Gate());
            Assert.Empty(EngineHost.OpenedUrls);

            Scenes.TapAt(50, -300);
            Scenes.AnswerMathGate(true);
            // Only the right answer opens the store page, and the query carries the app id and the
            // review marker.
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=com.zenvalor.colouring.lite&reviewId=0" }, EngineHost.OpenedUrls);
        }

        [Fact]
        public void ReviewOnIosOpensTheStorePageWithItsMarker()
        {
            // The host lets a test set the platform. On iPhone the same review button goes through
            // the swipe gate, and the test compares only the query part of the opened address.
            Application.platform = RuntimePlatform.IPhonePlayer;
            Scenes.TapAt(50, -300);
            Scenes.SwipeDownTwoFingers();
            Assert.Equal("?id=com.zenvalor.colouring.lite&reviewId=0", new System.Uri(EngineHost.OpenedUrls.Single()).Query);
        }

        [Fact]
        public void OnlyOneGateAtATime()
        {
            Scenes.TapAt(-250, -300);
            // While one gate is showing, CreateUIView returns false. FindObjectsOfType confirms
            // that no second controller was added.
            Assert.False(AppState.instance.parentalGateSvc.CreateUIView(p => { }, (Camera)null));
            Assert.Single(Object.FindObjectsOfType<BaseParentalGateController>());
        }

        [Fact]
        public void GateOnAGivenCameraLeavesLaterGatesOnTheirOwnLayer()
        {
            var gates = AppState.instance.parentalGateSvc;
            // A gate created for Camera.main is put on layer 8.
            Assert.True(gates.CreateUIView(p => { }, Camera.main));
            Assert.Equal(8, Gate().gameObject.layer);
            EngineHost.Frames(2);
            Scenes.TapAt(0, 0);
            Assert.Null(Gate());
            // After that gate closes, a new gate with a null camera is back on layer 0, so the
            // earlier camera choice does not carry over.
            Assert.True(gates.CreateUIView(p => { }, (Camera)null));
            Assert.Equal(0, Gate().gameObject.layer);
        }

        [Fact]
        public void LinksOpenTheirAddresses()
        {
            // The button at (-100, -300) opens a mailto address. Its subject is fixed and its body
            // carries app facts. The body is URL-escaped, so the expected line is escaped with
            // EscapeDataString before the Contains check.
            Scenes.TapAt(-100, -300);
            Scenes.SwipeDownTwoFingers();
            var mail = EngineHost.OpenedUrls.Single();
            Assert.StartsWith("mailto:feedback@studio.example?subject=Support%20for%3A%20Game%201.0&body=", mail);
            Assert.Contains(System.Uri.EscapeDataString("INTERNAL_NAME: com.zenvalor.colouring.lite"), mail);

            // A DevPageButton is placed on an 80-unit quad at (-400, -150). Its parentalGate
            // setting is turned off, so a single tap opens the developer page with no gate in
            // between.
            var dev = Scenes.Quad("Dev", new Vector2(-400, -150), 80).AddComponent<DevPageButton>();
            dev.widgetSettings.parentalGate = false;
            Scenes.TapAt(-400, -150);
            Assert.Equal("https://play.google.com/store/apps/dev?id=publisher/id000000000", EngineHost.OpenedUrls.Last());
        }

        [Fact]
        public void LinkWithoutAnAddressOrLockedDoesNothing()
        {
            // With its defaultUri set to the empty string, the link no longer raises a gate when
            // tapped.
            GameObject.Find("Link").GetComponent<UriOpenButton>().defaultUri = "";
            Scenes.TapAt(-250, -300);
            Assert.Null(Gate());

            // Setting lockWidgets blocks the mail button as well. The empty OpenedUrls list shows
            // that neither tap opened anything.
            AppState.instance.lockWidgets = true;
            Scenes.TapAt(-100, -300);
            Assert.Null(Gate());
            Assert.Empty(EngineHost.OpenedUrls);
        }

        [Fact]
        public void OfferOpensSendsToTheStoreAndCloses()
        {
            // The button at (200, -300) is the full-version offer. After its gate passes and 40
            // frames run, the offer view is the only child of UIContainer.
            Scenes.TapAt(200, -300);
            Scenes.SwipeDownTwoFingers();
            EngineHost.Frames(40);
            Assert.Equal(new[] { "gfvUIView(Clone)" }, Views());
            // The offer's centre button raises its own gate. Passing it opens the full app's store
            // page while the mode stays InfoView.
            Scenes.TapAt(0, 0);
            Scenes.SwipeDownTwoFingers();
            Assert.Equal("https://play.google.com/store/apps/details?id=com.zenvalor.colouring.full", EngineHost.OpenedUrls.Single());
            Assert.Equal(CyreDorUIViewMode.InfoView, AppState.instance.uiViewMode);
            // The tap at (400, 300) closes the offer, leaving no views and a uiViewMode of 0,
            // meaning no flags set.
            Scenes.TapAt(400, 300);
            Assert.Empty(Views());
            Assert.Equal(0, (int)AppState.instance.uiViewMode);
        }

        [Fact]
        public void ViewOpensBehindAFadeAndRefusesASecondView()
        {
            // The info view at (-400, -300) opens behind the screen fader. Cumulative timeline: at
            // 0.25 s the alpha is mid-way and the FadingView bit is set. At 0.65 s the screen is
            // fully covered. At 1.35 s the fader is clear, InfoUIViewControl is the only view, and
            // the mode equals InfoView with the fading bit gone.
            Scenes.TapAt(-400, -300);
            Scenes.SwipeDownTwoFingers();
            var overlay = GameObject.Find("_fvtAuto_MgScreenFader").GetComponent<GUITexture>();
            EngineHost.Seconds(0.25f);
            Assert.InRange(overlay.color.a, 0.3f, 0.7f);
            Assert.True((AppState.instance.uiViewMode & CyreDorUIViewMode.FadingView) != 0);
            EngineHost.Seconds(0.4f);
            Assert.Equal(1f, overlay.color.a);
            EngineHost.Seconds(0.7f);
            Assert.Equal(0f, overlay.color.a);
            Assert.Equal(new[] { "InfoUIViewControl" }, Views());
            Assert.Equal(CyreDorUIViewMode.InfoView, AppState.instance.uiViewMode);

            // While the info view is open, tapping the offer button raises no gate and adds no
            // view.
            Scenes.TapAt(200, -300);
            Assert.Null(Gate());
            Assert.Equal(new[] { "InfoUIViewControl" }, Views());
        }

        [Fact]
        public void FadeByModeAfterAFadeWithoutTheFlagStillClearsIt()
        {
            // The first fade runs with isAutoSetUIViewMode off. The second runs by mode In. After
            // both, uiViewMode must read 0, so the second fade clears the mode even though the
            // first one never set it.
            MgScreenFaderController.Run(new Mage.Effects.FadingParams { isAutoSetUIViewMode = false });
            EngineHost.Seconds(1f);
            MgScreenFaderController.Run(Mage.Effects.CyreDorFadingMode.In);
            EngineHost.Seconds(1f);
            Assert.Equal(0, (int)AppState.instance.uiViewMode);
        }

        [Fact]
        public void BackOnTheGateOfAViewLeavesItsModeClear()
        {
            // Escape on the offer's gate leaves uiViewMode at 0. The info view opened right after
            // still appears within 1.5 s, so the cancelled gate left nothing behind that blocks
            // it.
            Scenes.TapAt(200, -300);
            PressEscape();
            Assert.Null(Gate());
            Assert.Equal(0, (int)AppState.instance.uiViewMode);
            Scenes.TapAt(-400, -300);
            Scenes.SwipeDownTwoFingers();
            EngineHost.Seconds(1.5f);
            Assert.Equal(new[] { "InfoUIViewControl" }, Views());
        }

        [Fact]
        public void ClearMenuWipesSavedDrawingsOnlyWhenThereAreSome()
        {
            // The point (450, 300) opens the clear menu and (0, 0) confirms it. With no
            // SavedTextures folder, confirming just closes the menu and leaves mode 0.
            Scenes.TapAt(450, 300);
            Scenes.TapAt(0, 0);
            Assert.Empty(Views());
            Assert.Equal(0, (int)AppState.instance.uiViewMode);

            var saved = Path.Combine(Application.persistentDataPath, "SavedTextures");
            Directory.CreateDirectory(saved);
            int loads = 0;
            // The handler is added only after the first round, so loads counts only the second
            // confirmation. That round both deletes the folder and reloads a scene exactly once.
            SceneManager.sceneLoaded += (s, m) => loads++;
            Scenes.TapAt(450, 300);
            Scenes.TapAt(0, 0);
            Assert.False(Directory.Exists(saved));
            Assert.Equal(1, loads);
        }

        [Fact]
        public void ExitFormReturnsOnNoAndQuitsOnYes()
        {
            // The point (350, -300) shows the exit form and sets isShowDummyView. Tapping (100, 0)
            // returns without quitting, while (-100, 0) requests a quit.
            Scenes.TapAt(350, -300);
            Assert.True(AppState.instance.isShowDummyView);
            Scenes.TapAt(100, 0);
            Assert.Empty(Views());
            Assert.False(AppState.instance.isShowDummyView);
            Assert.False(EngineHost.QuitRequested);
            Scenes.TapAt(350, -300);
            Scenes.TapAt(-100, 0);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void FlashesFadesAndScreenshot()
        {
            var shot = Path.Combine(Application.persistentDataPath, "shots", "frame.png");
            var screenshotter = Camera.main.GetComponent<Screenshotter>();
            // 4410 samples at 44100 Hz on one channel makes a 0.1 s clip. It is named Flash so
            // that Audio.FindSound can find it by that name afterwards.
            screenshotter.flash_sound = AudioClip.Create("Flash", 4410, 1, 44100, false);
            // One frame after GrabFrame, farClipPlane is 0.02 and the file starts with the PNG
            // signature. Three frames later the far plane is back at 1000.
            screenshotter.GrabFrame(shot, true);
            EngineHost.Frame();
            Assert.Equal(0.02f, Camera.main.farClipPlane);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(shot).Take(4));
            Assert.NotNull(Beldero.Utils.Audio.FindSound("Flash"));
            EngineHost.Frames(3);
            Assert.Equal(1000f, Camera.main.farClipPlane);

            // One second after a Fading component is added, the last GUI draw used alpha 0.5,
            // checked to one decimal, and used the component's fadeOutTexture.
            var fading = new GameObject("Fading").AddComponent<Fading>();
            EngineHost.Seconds(1f);
            Assert.Equal(0.5f, GUI.lastColor.a, 1);
            Assert.Same(fading.fadeOutTexture, GUI.lastTexture);

            var eye = Scenes.Quad("Eye", Vector2.zero, 10);
            var effect = new GameObject("Effect").AddComponent<MgTransparentEffect>();
            effect.targetEffect = eye;
            // The shared material is set to white so the fade starts from alpha 1. The assertions
            // then read the instance material.
            eye.GetComponent<Renderer>().sharedMaterial.color = Color.white;
            // After 10 frames of OnTransparent(0f, 30) the alpha is somewhere between 0.1 and 0.9.
            // After 50 frames in all it has reached 0 to three decimals.
            effect.OnTransparent(0f, 30);
            EngineHost.Frames(10);
            float alpha = eye.GetComponent<Renderer>().material.color.a;
            Assert.InRange(alpha, 0.1f, 0.9f);
            EngineHost.Frames(40);
            Assert.Equal(0f, eye.GetComponent<Renderer>().material.color.a, 3);
        }
        [Fact]
        public void SdkPopupAndParticleDecorationsFollowTheirEvents()
        {
            // The popup stays inactive until its Animator and AlvitroCloseUI are in place. One
            // frame after activation fadeFlag is set, and the fadeOut clip holds a single event at
            // its 0.4 s end.
            var popup = new GameObject("SdkPopup");
            popup.SetActive(false);
            var fadeOut = new AnimationClip { name = "fadeOut", length = 0.4f };
            popup.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "fadeIn" }, fadeOut } };
            popup.AddComponent<AlvitroCloseUI>();
            popup.SetActive(true);
            EngineHost.Frame();
            Assert.True(popup.GetComponent<Animator>().GetBool("fadeFlag"));
            var end = fadeOut.events.Single();
            Assert.Equal(0.4f, end.time);
            // The animation system calls the clip's end event by name.
            popup.SendMessage(end.functionName);
            Assert.False(popup.activeSelf);

            var sparkles = new GameObject("Sparkles");
            var ring = sparkles.AddComponent<ParticleSystem>();
            // A child's system stands last in the fader's list.
            var system = Scenes.Child(sparkles, new GameObject("Glow"), 0).AddComponent<ParticleSystem>();
            var alpha = new GameObject("Alpha");
            alpha.SetActive(false);
            // The fader stays inactive until controlGo and its counts are set. The first
            // CircleComplete halves both start alphas. The second hides Sparkles and restores the
            // child's alpha to 1. After 0.6 s, more than timeBeforeShow, Sparkles is shown again.
            var fader = alpha.AddComponent<Rendania_Part_Alpha>();
            fader.controlGo = new[] { sparkles };
            fader.circlesBeforeHide = 2;
            fader.timeBeforeShow = 0.5f;
            alpha.SetActive(true);
            Messenger.Broadcast("CircleComplete");
            Assert.Equal(0.5f, system.startColor.a, 3);
            Assert.Equal(0.5f, ring.startColor.a, 3);
            Messenger.Broadcast("CircleComplete");
            Assert.False(sparkles.activeSelf);
            Assert.Equal(1f, system.startColor.a);
            EngineHost.Seconds(0.6f);
            Assert.True(sparkles.activeSelf);

            var parent = new GameObject("Parent");
            var scaled = new GameObject("Scaled");
            scaled.transform.SetParent(parent.transform);
            var particles = scaled.AddComponent<ParticleSystem>();
            particles.startSize = 2f;
            // With scalevalue 5 under a parent scaled by 1.5, startSize reads 5. When the parent
            // returns to unit scale, startSize goes back to its own 2.
            scaled.AddComponent<Rendania_Particle_Scale>().scalevalue = 5;
            parent.transform.localScale = new Vector3(1.5f, 1.5f, 1);
            EngineHost.Frame();
            Assert.Equal(5f, particles.startSize);
            parent.transform.localScale = Vector3.one;
            EngineHost.Frame();
            Assert.Equal(2f, particles.startSize);
        }
    }
}
