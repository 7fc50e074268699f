// Settings for the platform and store, the language switchers and the buttons, through
// the main scene as the example builds it and taps at screen points.
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class GameCoreTests
    {
        public GameCoreTests()
        {
            // Only registration happens here; each test opens the main scene itself where it needs
            // it, as the settings tests read assets before any scene.
            Scenes.Register();
        }

        static void OpenMain() => Scenes.StartToMain();

        static void TapWorld(float x, float y)
        {
            // The world point is turned into a screen point, and 30 frames let the button's
            // reaction finish.
            EngineHost.Tap(Scenes.ScreenPoint(new Vector2(x, y)));
            EngineHost.Frames(30);
        }

        [Fact]
        public void SettingsLoadForThePlatformAndStore()
        {
            OpenMain();
            // On Android the settings asset is the Google-store one, for the free app type.
            Assert.Equal("AppSettings_android_google", AppSettings.assetFullName);
            Assert.Equal(CyreDorType.free, AppSettings.instance.appInfo.activeAppType);
            Assert.Equal("com.zenvalor.colouring.lite", AppSettings.instance.appInfo.bundleIdentifier);
            Assert.Equal("https://play.google.com/store/apps/details?id=com.zenvalor.colouring.full", AppSettings.instance.appInfo.GetFullVersionUri());
            // The free app shows its LiteOnly objects and removes FullOnly ones.
            Assert.NotNull(GameObject.Find("LiteOnly"));
            Assert.Null(GameObject.Find("FullOnly"));
        }

        [Fact]
        public void SettingsOfAnotherPlatformOrNoneAtAll()
        {
            // Changing the platform changes the settings asset read next.
            Application.platform = RuntimePlatform.IPhonePlayer;
            Assert.Equal("AppSettings_ios_std", AppSettings.assetFullName);
            Assert.Equal("https://itunes.apple.com/WebObjects/MZStore.woa/wa/viewSoftware?id=com.zenvalor.colouring.full", AppSettings.instance.appInfo.GetFullVersionUri());

            // No asset ships for this platform: the settings fall back to their defaults.
            Scenes.Register();
            Application.platform = RuntimePlatform.WSAPlayerX64;
            // No asset ships for this platform, yet the name is still formed, and the defaults
            // give a paid app with English UI.
            Assert.Equal("AppSettings_wsa_std", AppSettings.assetFullName);
            Assert.Equal(CyreDorType.paid, AppSettings.instance.appInfo.activeAppType);
            Assert.Equal(CyreDorUILang.en, AppSettings.instance.ui.defaultLang);

            // A fresh project settings instance, the fallback of a failed load, gives the default entry.
            Assert.Equal(CyreDorStore.std, ScriptableObject.CreateInstance<PrjSettings>().activePlatformSettings.appStore);
        }

        [Fact]
        public void BrandStyleSwitchesItsPopup()
        {
            OpenMain();
            var popup = new GameObject("Popup");
            var additional = new GameObject("Additional");
            additional.transform.SetParent(popup.transform);
            // Four children, all inactive, for the switcher to choose among.
            for (int i = 0; i < 4; i++)
            {
                var child = new GameObject("A" + i);
                child.transform.SetParent(additional.transform);
                child.SetActive(false);
            }
            var switcher = popup.AddComponent<UniversalBrandStyleSwitcher>();
            switcher.Additional = additional.transform;
            EngineHost.Frame();
            Assert.Equal(CyreDorBrand.MAGE, PrjSettings.instance.brand);
            // With the MAGE brand only the fourth child ends up active.
            Assert.Equal(new[] { false, false, false, true }, additional.transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));
        }

        [Fact]
        public void BrandStyleFindsTheBodyByNameWhenItsFieldIsGone()
        {
            var prj = ScriptableObject.CreateInstance<PrjSettings>();
            // A project settings object whose _brand field is 1, registered as the resource
            // "Settings/PrjSettings".
            JsonUtility.FromJsonOverwrite("{\"_brand\":1}", prj);
            EngineHost.AddResource("Settings/PrjSettings", prj);
            var popup = new GameObject("Popup");
            var body = Scenes.Child(popup, new GameObject("body")).AddComponent<Beldero.Utils.RoundRectMesh>();
            var close = Scenes.Child(popup, new GameObject("closeButton"));
            close.AddComponent<Beldero.Utils.RoundRectMesh>();
            var additional = Scenes.Child(popup, new GameObject("Additional"));
            foreach (var parent in new[] { close, close, additional, additional })
                Scenes.Child(parent, new GameObject("C" + parent.transform.childCount));
            Scenes.Child(popup, new GameObject("bodyStroke")).SetActive(false);
            var switcher = popup.AddComponent<UniversalBrandStyleSwitcher>();
            switcher.Additional = additional.transform;
            var gone = new GameObject("OldBody");
            switcher.Body = gone.transform;
            // The Body field now refers to a destroyed object, which Unity compares equal to null.
            Object.DestroyImmediate(gone);
            EngineHost.Frame();
            Assert.Equal(CyreDorBrand.BELDERO, PrjSettings.instance.brand);
            // The switcher finds the child named "body" itself and gives it the BELDERO border
            // radius of 110.
            Assert.Equal(110f, body.roundRect.borderRadius);
        }

        [Fact]
        public void LanguageButtonSwitchesEverySwitcherAndTheChoiceLasts()
        {
            OpenMain();
            Assert.Equal(CyreDorUILang.en, AppState.instance.currentLang);
            // (-300, 200) is the Russian language button.
            TapWorld(-300, 200);
            Assert.Equal(CyreDorUILang.ru, AppState.instance.currentLang);
            Assert.Null(GameObject.Find("Title_en"));
            Assert.NotNull(GameObject.Find("Title_ru"));
            Assert.Equal("Flag_ru", GameObject.Find("Flag").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
            Assert.Equal(1.5f, GameObject.Find("Badge").transform.localScale.x);
            // The choice is written to PlayerPrefs under "mtk_currentLang".
            Assert.Equal("ru", PlayerPrefs.GetString("mtk_currentLang"));

            SceneManager.LoadScene(Scenes.Main);
            EngineHost.Frames(2);
            Assert.NotNull(GameObject.Find("Title_ru"));
            // After reloading Main the scene comes up in Russian with the badge at 1.5 again.
            Assert.Equal(1.5f, GameObject.Find("Badge").transform.localScale.x);
        }

        [Fact]
        public void LanguageWithoutAnEntryFallsBack()
        {
            OpenMain();
            var ru = new GameObject("ru"); var en = new GameObject("en"); var zh = new GameObject("zh");
            var gobj = new GameObject("Select");
            // The object stays inactive while its switchers are filled, because Unity runs
            // OnEnable only once it is activated.
            gobj.SetActive(false);
            var select = gobj.AddComponent<Select_Lang_GObj>();
            select.ruGO = ru; select.enGO = en; select.chGO = zh;
            var positions = gobj.AddComponent<PositionLangSwitcher>();
            // The none entry is the fallback position for any language without its own entry.
            positions.localPositions = new PositionLangSwitcher.CyreDorUILangAndVector3Dictionary { { CyreDorUILang.none, new Vector3(1, 2, 0) }, { CyreDorUILang.ru, new Vector3(5, 5, 0) } };
            var visible = Scenes.Quad("OnlyInRu", Vector2.zero, 1);
            var hidden = Scenes.Quad("NotInRu", Vector2.zero, 1);
            var renderers = gobj.AddComponent<RendererLangSwitcher>();
            renderers.activateRendererCurrLang = new RendererLangSwitcher.CyreDorUILangAndGameObjectDictionary { { CyreDorUILang.ru, visible } };
            renderers.deactivateRendererCurrLang = new RendererLangSwitcher.CyreDorUILangAndGameObjectDictionary { { CyreDorUILang.ru, hidden } };
            gobj.SetActive(true);
            Assert.Equal(new Vector3(1, 2, 0), gobj.transform.localPosition);
            // English has no position entry, so the fallback (1, 2, 0) applies and the English
            // object shows.
            Assert.True(en.activeSelf && !ru.activeSelf && !zh.activeSelf);

            AppState.instance.currentLang = CyreDorUILang.ru;
            Assert.Equal(new Vector3(5, 5, 0), gobj.transform.localPosition);
            Assert.True(visible.GetComponent<Renderer>().enabled && !hidden.GetComponent<Renderer>().enabled);

            // German has no entries at all: position falls back, none of the three objects shows,
            // the scene's switchers show English, and the Russian-only renderer is off.
            AppState.instance.currentLang = CyreDorUILang.de;
            Assert.Equal(new Vector3(1, 2, 0), gobj.transform.localPosition);
            Assert.True(!en.activeSelf && !ru.activeSelf && !zh.activeSelf);
            Assert.NotNull(GameObject.Find("Title_en"));
            Assert.Equal("Flag_en", GameObject.Find("Flag").GetComponent<Renderer>().sharedMaterial.mainTexture.name);
            Assert.Equal(1f, GameObject.Find("Badge").transform.localScale.x);
            Assert.False(visible.GetComponent<Renderer>().enabled);
        }

        // Presses and releases the named button: it squashes on the press, then wobbles with one click.
        static Transform PressAndRelease(string name, Vector2 at)
        {
            var button = GameObject.Find(name).transform;
            EngineHost.MouseDown(Scenes.ScreenPoint(at));
            EngineHost.Frame();
            // While held the button's x scale is 101, compared to 3 decimals.
            Assert.Equal(101f, button.localScale.x, 3);
            EngineHost.MouseUp(Scenes.ScreenPoint(at));
            EngineHost.Frames(2);
            // Once released the wobble takes the scale above 101, and exactly one click sound is
            // played.
            Assert.True(button.localScale.x > 101f);
            Assert.Single(GameObject.Find("_auto_AudioClick").GetComponent<AudioSource>().oneShots);
            return button;
        }

        [Fact]
        public void TappedButtonWobblesClicksAndActs()
        {
            OpenMain();
            var button = PressAndRelease("Button", new Vector2(0, -200));
            EngineHost.Frames(30);
            // Thirty frames later the wobble has settled back to 100.
            Assert.Equal(100f, button.localScale.x, 3);

            // (300, 200) is the quit button.
            TapWorld(300, 200);
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void StdButtonSquashesOnPressAndWobblesAndClicksOnRelease()
        {
            OpenMain();
            var button = PressAndRelease("ButtonStd", new Vector2(150, -200));
            // The static counter shows one touch in progress while the wobble runs and 0 once it
            // ends.
            Assert.Equal(1, ButtonWidgetStd.countTouchInProcess);
            EngineHost.Frames(30);
            Assert.Equal(100f, button.localScale.x, 3);
            Assert.Equal(0, ButtonWidgetStd.countTouchInProcess);
        }

        [Fact]
        public void ButtonTappedAgainWhileEasingBackKeepsItsSize()
        {
            OpenMain();
            var plain = GameObject.Find("Button").GetComponent<ButtonWidget>().widgetSettings;
            var std = GameObject.Find("ButtonStd").GetComponent<ButtonWidgetStd>().widgetSettings;
            (plain.useMouseDown, plain.afterTouchSkipFrames, plain.touchEffect.extraScale) = (true, 10, new Vector3(1.2f, 1.2f, 1));
            (std.useMouseDown, std.afterTouchSkipFrames, std.touchEffect.extraScale) = (true, 10, new Vector3(1.2f, 1.2f, 1));
            // Both buttons act on mouse down, skip 10 frames after a touch and grow by 1.2; each
            // is tapped again 20 frames into its reaction.
            foreach (var at in new[] { new Vector2(0, -200), new Vector2(150, -200) })
            {
                EngineHost.Tap(Scenes.ScreenPoint(at));
                EngineHost.Frames(20);
                EngineHost.Tap(Scenes.ScreenPoint(at));
                EngineHost.Frames(60);
            }
            // After 60 more frames both are back at 100 rather than left at a larger size.
            Assert.Equal((100f, 100f), (GameObject.Find("Button").transform.localScale.x, GameObject.Find("ButtonStd").transform.localScale.x));
        }

        [Fact]
        public void TapBesideOrAwayOrOnALockedButtonDoesNothing()
        {
            OpenMain();
            // (-150, 0) is beside the language button, so the language stays English.
            TapWorld(-150, 0);
            Assert.Equal(CyreDorUILang.en, AppState.instance.currentLang);

            // Pressed on the button, released away from it.
            EngineHost.MouseDown(Scenes.ScreenPoint(new Vector2(-300, 200)));
            EngineHost.Frame();
            // Moving off the button before release must cancel the tap, leaving English and an
            // unscaled button.
            EngineHost.MouseMove(Scenes.ScreenPoint(new Vector2(-150, 0)));
            EngineHost.Frame();
            EngineHost.MouseUp(Scenes.ScreenPoint(new Vector2(-150, 0)));
            EngineHost.Frames(30);
            Assert.Equal(CyreDorUILang.en, AppState.instance.currentLang);
            Assert.Equal(100f, GameObject.Find("LangRu").transform.localScale.x, 3);

            // canExecute false locks the quit button: the tap neither quits nor creates the click
            // sound object.
            GameObject.Find("Quit").GetComponent<QuitAppBtn>().widgetSettings.canExecute = false;
            TapWorld(300, 200);
            Assert.False(EngineHost.QuitRequested);
            Assert.Null(GameObject.Find("_auto_AudioClick"));
        }

        [Fact]
        public void SelectedButtonTintsWhilePressed()
        {
            OpenMain();
            var quad = Scenes.Quad("Answer", new Vector2(0, 100), 100);
            quad.GetComponent<Renderer>().sharedMaterial.color = Color.white;
            var widget = quad.AddComponent<BaseSelectedButtonWidget>();
            EngineHost.MouseDown(Scenes.ScreenPoint(new Vector2(0, 100)));
            EngineHost.Frame();
            // While pressed the material shows the widget's selectingColor.
            Assert.Equal(widget.selectingColor, quad.GetComponent<Renderer>().material.color);
            EngineHost.MouseUp(Scenes.ScreenPoint(new Vector2(0, 100)));
            EngineHost.Frame();
            // Release restores the white and plays one click.
            Assert.Equal(Color.white, quad.GetComponent<Renderer>().material.color);
            Assert.Single(GameObject.Find("_auto_AudioClick").GetComponent<AudioSource>().oneShots);
        }

        [Fact]
        public void GuiCollidersFollowTheGuiCameraAndEffectsToggle()
        {
            OpenMain();
            var gui = new GameObject("GuiCamera").AddComponent<Camera>();
            // The GUI camera shows 5 units each side of (100, 0).
            gui.orthographicSize = 5;
            gui.transform.position = new Vector3(100, 0, -10);
            var drawn = Scenes.Quad("GuiIcon", new Vector2(101, 1), 2);
            var mapper = new GameObject("Colliders").AddComponent<GuiBoxCollider_MT>();
            mapper.animDrawGui = drawn;
            mapper.main = Camera.main;
            mapper.gui = gui;
            EngineHost.Frame();
            var box = mapper.GetComponent<BoxCollider>();
            // The icon sits 1 unit right and 1 up from the GUI camera's centre, and that offset
            // maps to (76.8, 76.8).
            Assert.True((box.center - new Vector3(76.8f, 76.8f, -1990)).magnitude < 1e-3f, box.center.ToString());
            // Its width of 2 maps by the same 76.8 per unit to 2 × 76.8 = 153.6.
            Assert.Equal(153.6f, box.size.x, 3);

            var effect = drawn.AddComponent<Rendania_BtnEffect>();
            effect.seconds = 0.5f;
            effect.changeMat = new Material(Shader.Find("Glow"));
            effect.changeMesh = new Mesh { name = "Pressed" };
            EngineHost.Frame();
            // The effect swaps the "Pressed" mesh in on its first frame and swaps it out again
            // after 0.5 seconds.
            Assert.Equal("Pressed", drawn.GetComponent<MeshFilter>().sharedMesh.name);
            var pressed = drawn.GetComponent<Renderer>().sharedMaterial;
            EngineHost.Seconds(0.55f);
            Assert.NotEqual("Pressed", drawn.GetComponent<MeshFilter>().sharedMesh.name);
            // Each toggle swaps the same two materials in, and makes none.
            EngineHost.Seconds(0.55f);
            // Assert.Same checks that the very same material object returns, not just an equal
            // one.
            Assert.Same(pressed, drawn.GetComponent<Renderer>().sharedMaterial);
        }
    }
}
