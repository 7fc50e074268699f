// A layout scene opened on two screens, and its sprite GUI with the scrolling strip.
// The scene joins the build after the SDK's own, so the indexes before it stay as they are.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Example.Scenes;

namespace Example
{
    /// <summary>
    /// Register must come before Open, which loads the scene by Name and relies on Build to fill
    /// it. Run opens two screens in turn and then drives the strip and the star on the last one,
    /// using At so the input lands where Build placed things.
    /// </summary>
    public static class Layout
    {
        public const string Name = "Layout";

        /// <summary>Adds the layout scene to the build; call it after Boot.</summary>
        public static void Register() => EngineHost.AddScene(Name, Build);

        /// <summary>Opens the layout scene on a screen of the given pixels and density.</summary>
        public static void Open(int width, int height, float dpi)
        {
            // Screen size and density are set before the load, so the new scene's components see
            // them from their first frame. The four frames let them apply these values before
            // Describe reads the result.
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
            SceneManager.LoadScene(Name);
            EngineHost.Frames(4);
        }

        // The camera fits the UI; a container follows it, widgets pin to the screen's corners and
        // edges, a picture camera fits between the GUI bars, and a strip of pictures scrolls.
        static void Build()
        {
            // The MainCamera tag makes this the camera Camera.main returns, and At and Describe
            // both go through Camera.main. PictureCamera below has no tag, so it cannot be picked
            // instead.
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0, 0, -10);
            camera.gameObject.AddComponent<CameraSizeToUIView>();

            var ui = new GameObject("UIContainer");
            ui.transform.position = new Vector3(0, 0, -5);
            ui.AddComponent<AdaptUIContainer>();
            var resizer = Quad("Banner", new Vector2(0, 600), 200).AddComponent<MgResizerX>();
            // The chained assignment gives both fields one shared array, so changing its contents
            // through either field shows in both.
            resizer.aspectPosCorrect = resizer.aspectScaleCorrect = new[] { CyreDorAspectRatio.AspectOthers };
            Quad("Play", new Vector2(0, -450), 100).AddComponent<Caltavel_Buttons_Scaler>();

            // Menu is anchored relative to Home, so its relativeWidget is assigned only once Home
            // exists.
            var menu = Quad("Menu", Vector2.zero, 120).AddComponent<AnchorWidget>();
            var home = Quad("Home", Vector2.zero, 120).AddComponent<AnchorWidget>();
            home.anchor = AnchorWidget.AnchorType.TopLeft;
            home.applyScaleCoef = true;
            home.scaleCoef[CyreDorAspectRatio.AspectOthers] = new Vector3(0.5f, 0.5f, 1);
            menu.anchor = AnchorWidget.AnchorType.RelativeLeft;
            menu.relativeWidget = home.gameObject;

            var sparkles = new GameObject("Sparkles");
            sparkles.AddComponent<ParticleSystem>();
            sparkles.AddComponent<ParticleSystemRenderer>().minParticleSize = 0.1f;
            sparkles.AddComponent<ParticelResize>().resizeParam[CyreDorAspectRatio.AspectOthers] =
                new ParticelResize.ResizeParams { scaleSize = 1.5f, isFullParam = true, offsetPosition = new Vector3(0, 50, 0) };
            // ToArray runs the query once and creates both labels now. A lazy query would create
            // new objects on each enumeration. The name comes from the size: 36f gives Label36,
            // which Describe reads.
            var labels = new[] { 36f, 28f }.Select(size => { var l = new GameObject("Label" + size).AddComponent<TextMeshPro>(); l.fontSize = size; return l.gameObject; }).ToArray();
            new GameObject("Labels").AddComponent<UniversalTMPAdaptiveSize>().TMP_GameObjects_Array = labels;

            // The sprite GUI: bars at the top and bottom edges and a star with its wobble.
            var gui = new GameObject("GUI");
            var root = Child(gui, new GameObject("SpriteGUI"), 0);
            root.AddComponent<SpriteGUIWidget>();
            root.AddComponent<SpriteGUIController>();
            foreach (var bar in new[] { ("TopBar", AnchorWidget.AnchorType.TopMidle), ("BottomBar", AnchorWidget.AnchorType.BottomMidle) })
            {
                // Each bar is a unit quad scaled to 600 by 100 and anchored to the top or bottom
                // middle.
                var b = Child(root, Quad(bar.Item1, Vector2.zero, 1), 0);
                b.transform.localScale = new Vector3(600, 100, 1);
                b.AddComponent<SpriteGUIWidget>().CollisionMode = SpriteGUIWidget.CollisionModes.Geometry;
                b.AddComponent<AnchorWidget>().anchor = bar.Item2;
            }
            // The star is a unit quad at (-700, 450) sized in pixels, 100 by 100. Run presses this
            // same point for the click and the wobble.
            var star = Child(root, Quad("Star", new Vector2(-700, 450), 1), 0).AddComponent<SpriteGUIWidget>();
            star.CollisionMode = SpriteGUIWidget.CollisionModes.Geometry;
            star.NormalizationUnitX = star.NormalizationUnitY = SpriteGUIWidget.CoordinateUnits.Pixel;
            star.NormalizationScale = new Vector2(100, 100);
            star.gameObject.AddComponent<Caltavel_GUI_Scaler>();
            star.gameObject.AddComponent<WidgetWobbleReaction>();

            var fitter = new GameObject("PictureCamera").AddComponent<Camera>().gameObject.AddComponent<SpriteGUICamFitter>();
            fitter.GUI_Camera = camera;
            // root.transform.Find looks only at direct children, so the bars must stay directly
            // under SpriteGUI for the fitter to get them.
            fitter.AnchorUp = root.transform.Find("TopBar").GetComponent<SpriteGUIWidget>();
            fitter.AnchorDown = root.transform.Find("BottomBar").GetComponent<SpriteGUIWidget>();
            // A 512-unit square centred on the origin, running from -256 to 256 on each axis.
            fitter.TargetRect = new Rect(-256, -256, 512, 512);

            // The strip: pictures 600 apart, arrows beside it and its centre as the tap zones.
            var strip = new GameObject("Strip").AddComponent<HScrollProxyWidget>();
            // Pictures sit at x 0, 600, 1200, 1800 and 2400, the same spacing as itemWidth.
            for (int i = 0; i < 5; i++) Child(strip.gameObject, Quad("Picture" + i, new Vector2(600 * i, 0), 400), 0);
            strip.settings = new HScrollProxyWidget.HScrollSettings {
                itemWidth = 600,
                moving = new HScrollProxyWidget.MovingData(),
                boundFrameData = new HScrollProxyWidget.BoundFrameData {
                    toPanFrame = new HScrollProxyWidget.BoundFrameData.CyreDorAspectRatioAndBoundsDictionary(),
                    toTapFrame = new HScrollProxyWidget.BoundFrameData.CyreDorAspectRatioAndBoundsDictionary()
                },
                tapObjects = new HScrollProxyWidget.TapData {
                    tapLeft = new[] { Quad("Left", new Vector2(-450, 0), 100) },
                    tapCenter = new[] { Quad("Centre", new Vector2(0, 0), 400) },
                    tapRight = new[] { Quad("Right", new Vector2(450, 0), 100) }
                }
            };
        }

        /// <summary>
        /// Prints only x and y with at most one decimal and drops z: (12.34, -5, 3) prints as
        /// (12.3, -5).
        /// </summary>
        static string V(Vector3 v) => "(" + v.x.ToString("0.#") + ", " + v.y.ToString("0.#") + ")";
        /// <summary>
        /// GameObject.Find returns null for a missing or inactive object, and reading transform on
        /// that null throws.
        /// </summary>
        static Transform T(string name) => GameObject.Find(name).transform;
        /// <summary>The screen point of a world point of the layout scene.</summary>
        public static Vector2 At(float x, float y) => Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));

        // Where the layout put each part on this screen.
        static string Describe()
        {
            var sparkles = GameObject.Find("Sparkles");
            var picture = GameObject.Find("PictureCamera").GetComponent<Camera>();
            return "camera size " + Camera.main.orthographicSize.ToString("0.#") + ", container scale " + T("UIContainer").localScale.x.ToString("0.##")
                + ", banner " + V(T("Banner").localPosition) + " width " + T("Banner").localScale.x.ToString("0.#")
                + ", play scale " + T("Play").localScale.x.ToString("0.#") + ", home " + V(T("Home").position) + " scale " + T("Home").localScale.x.ToString("0.#")
                + ", menu " + V(T("Menu").position) + ", top bar " + V(T("TopBar").position) + ", star scale " + T("Star").localScale.x.ToString("0.#")
                + ", particles " + sparkles.GetComponent<ParticleSystemRenderer>().minParticleSize.ToString("0.##") + " at " + V(sparkles.transform.position)
                + ", picture camera size " + picture.orthographicSize.ToString("0.#")
                + ", label max size " + GameObject.Find("Label36").GetComponent<TextMeshPro>().fontSizeMax;
        }

        // The strip's offset and the item it shows.
        static string Strip()
        {
            var strip = GameObject.Find("Strip").GetComponent<HScrollProxyWidget>();
            float x = strip.transform.localPosition.x;
            return "offset " + x.ToString("0.#") + " (item " + strip.CurrentItemByPos(x) + ")";
        }

        public static void Run()
        {
            // The screens are 1024x768 at 132 dpi and 2436x1125 at 458 dpi. Each Open reloads the
            // scene, so the strip and star steps run on the second screen.
            Register();
            Console.WriteLine("-- layout");
            foreach (var screen in new[] { (1024, 768, 132f), (2436, 1125, 458f) })
            {
                Open(screen.Item1, screen.Item2, screen.Item3);
                Console.WriteLine(screen.Item1 + "x" + screen.Item2 + " at " + screen.Item3 + " dpi: " + Describe());
            }

            // The listener uses Console.Write, so a reported tap lands on the strip line; the
            // WriteLine after the centre tap closes that line.
            Messenger.AddListener<int, int>("mg_uiSPTapActiveItem", (item, zone) => Console.Write(", tapped item " + item + " in zone " + zone));
            Console.Write("strip: " + Strip());
            // The swipe runs from world x 300 to -100, 400 units leftward, and 60 frames pass
            // before the offset is read.
            EngineHost.Swipe(At(300, 0), At(-100, 0), 4);
            EngineHost.Frames(60);
            Console.Write("; swiped left: " + Strip());
            // x 450 is the Right arrow and x 0 is the Centre quad.
            EngineHost.Tap(At(450, 0));
            EngineHost.Frames(40);
            Console.Write("; right arrow tapped: " + Strip());
            EngineHost.Tap(At(0, 0));
            Console.WriteLine();

            var controller = SpriteGUIController.Instance;
            var star = T("Star");
            EngineHost.MouseDown(At(-700, 450));
            EngineHost.Frames(2);
            Console.Write("star pressed: under pointer " + controller.WidgetUnderMouse?.name + ", clicked " + controller.ClickedWidget?.name + "; wobble x:");
            EngineHost.MouseUp(At(-700, 450));
            // Sampling on every fourth of 24 frames (i = 0, 4, 8, 12, 16, 20) gives six scale
            // readings after release.
            for (int i = 0; i < 24; i++) { EngineHost.Frame(); if (i % 4 == 0) Console.Write(" " + star.localScale.x.ToString("0")); }
            Console.WriteLine("; released: clicked " + (controller.ClickedWidget?.name ?? "none"));
        }
    }
}
