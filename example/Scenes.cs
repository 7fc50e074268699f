// The game's scenes as the example builds them, in build order: what a Unity scene file would
// hold. Shared with the tests.
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Beldero.Utils;
using TMPro;
using UnityEngine;

namespace Example
{
    public static class Scenes
    {
        public const string Logo = "Logo";
        public const string Main = "Main";
        public const string Drawing = "Drawing";

        /// <summary>Resets the engine stand-in, registers the scenes in build order and the art they load.</summary>
        public static void Register()
        {
            EngineHost.Reset();
            EngineHost.AddScene(Logo, BuildLogo);
            EngineHost.AddScene(Main, BuildMain);
            EngineHost.AddScene(Drawing, BuildDrawing);
            EngineHost.AddResource("UI/Sounds/SingleClick", AudioClip.Create("SingleClick", 4410, 1, 44100, false));
            foreach (var lang in new[] { "en", "ru" })
                EngineHost.AddResource("UI/Textures/Flag_" + lang, new Texture2D(4, 4));
            EngineHost.AddPrefab("UI/MgScreenFader", root => { root.AddComponent<GUITexture>(); root.AddComponent<MgScreenFader>(); });
            EngineHost.AddPrefab("UI/parentalGateUIView", SwipeGate);
            EngineHost.AddPrefab("UI/parentalGateUIView_uni", MathGate);
            EngineHost.AddPrefab("alert_back", SwipeGate);
            EngineHost.AddPrefab("UI/InfoUIViewControl", root => Child(root, Quad("Close", new Vector2(400, 300), 60)).AddComponent<CloseUIView>());
            EngineHost.AddPrefab("UI/gfvUIView", root => {
                Child(root, Quad("Buy", new Vector2(0, 0), 120)).AddComponent<GetFullVersionButton>();
                var close = Child(root, Quad("Close", new Vector2(400, 300), 60));
                close.AddComponent<CloseUIView>();
                close.AddComponent<GFVCloseView>();
            });
            EngineHost.AddPrefab("UI/exitFormUIView", root => {
                root.AddComponent<ExitFormControllerUni>();
                Child(root, Quad("Yes", new Vector2(-100, 0), 80)).AddComponent<ExitFormSelectAnswer>().answer = ExitFormSelectAnswer.ExitFormAnswerType.ExitGame;
                Child(root, Quad("No", new Vector2(100, 0), 80)).AddComponent<ExitFormSelectAnswer>();
            });
            foreach (var pack in new[] { "0", "1" })
                EngineHost.AddPrefab("Gallery/Box" + pack, root => Box(root, pack));
            EngineHost.AddPrefab("Gallery/lockItem", root => Child(root, Quad("Padlock", Vector2.zero, 60), -1));
            EngineHost.AddPrefab("UI/ClearDrawingMenu", root =>
                Child(root, Quad("Confirm", new Vector2(0, 0), 80)).AddComponent<ClearDrawing>().modeUIView = CyreDorUIViewMode.RollingAcorns);
        }

        // The swipe gate: a two-finger swipe down passes it, any tap fails it.
        static void SwipeGate(GameObject root)
        {
            Child(root, Quad("Back", Vector2.zero, Screen.width), 0).AddComponent<ParentalGateBackScreen>();
            root.AddComponent<ParentalGateController>().closeBtnBound = Child(root, Quad("Close", new Vector2(400, 300), 60)).GetComponent<BoxCollider>();
        }

        // The math gate: a question and three numbered answers, one of them right.
        static void MathGate(GameObject root)
        {
            Child(root, Quad("Back", Vector2.zero, Screen.width), 0).AddComponent<ParentalGateBackScreen>();
            Child(root, new GameObject("questionBanner")).AddComponent<TextMeshPro>();
            var buttons = Child(root, new GameObject("buttons"));
            for (int i = 0; i < 3; i++)
            {
                var answer = Child(buttons, Quad("Answer" + i, new Vector2(-150 + 150 * i, -100), 100));
                Child(answer, new GameObject("Label")).AddComponent<TextMeshPro>();
                answer.AddComponent<ParentalGateSelectAnswer>().parentalGateController = root;
            }
            root.AddComponent<ParentalGateControllerUni>();
        }

        // Children stand a little in front of their parent, the nearer to the camera.
        /// <summary>The scene's main camera, showing 1 unit a pixel around the origin.</summary>
        static Camera MainCamera()
        {
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.orthographicSize = Screen.height / 2f;
            camera.transform.position = new Vector3(0, 0, -10);
            return camera;
        }

        public static GameObject Child(GameObject parent, GameObject child, float z = -0.2f)
        {
            child.transform.SetParent(parent.transform, false);
            var p = child.transform.localPosition;
            child.transform.localPosition = new Vector3(p.x, p.y, z);
            return child;
        }

        // Scene 0: the logo and its scenario, hidden while the engine's splash shows.
        static void BuildLogo()
        {
            var camera = MainCamera();

            var logo = Quad("Logo", Vector2.zero, 400);
            var intro = new AnimationClip { name = "Intro", length = 0.5f };
            logo.AddComponent<Animation>().AddClip(intro, intro.name);
            logo.AddComponent<LogoTap>();
            var player = logo.AddComponent<ScenarioPlayer>();
            player.PrintTrace = true;
            player.scenario = Scenario("logo",
                Line("wait 0.5"),
                Line("anim Intro", logo),
                Line("nested 2",
                    Line("[beat] := [beat] + 1"),
                    Line("broadcast LogoBeat [beat]"),
                    Line("wait 0.25")),
                Line("end"));
            new GameObject("Splash").AddComponent<WaitForSplashScreen>().objects = new[] { logo };
            new GameObject("Fader").AddComponent<SceneFader>();

            // The app's state, kept across loads, with the music that plays in the main scene.
            var music = Child(new GameObject("AppState").AddComponent<AppState>().gameObject, new GameObject("Music")).AddComponent<AudioSource>();
            music.clip = AudioClip.Create("Theme", 441000, 1, 44100, false);
            music.loop = true;
            music.gameObject.AddComponent<RestartFonAudio>().foneAudioLevel = 1;
        }

        // The drawing screen: a picture, the settings, its scenario and the GUI with colours,
        // eraser, arrows and home; once the picture is done, the scenario asks to draw again or dance.
        static void BuildDrawing()
        {
            var camera = MainCamera();

            DrawingSettings(new GameObject("ContourAnalyzisSettings"));
            var picture = Picture("Picture", 64);
            picture.SetActive(false);
            var dance = new AnimationClip { name = "Dance", length = 2f };
            picture.AddComponent<Animation>().AddClip(dance, dance.name);
            var player = new GameObject("Picture_ACT").AddComponent<ScenarioPlayer>();
            player.scenario = Scenario("draw", Line("draw", picture), Line("wait 0.5"), Line("enddraw"),
                Line("[choose] := 1"), Line("wait 0.1"), Line("if [toplay] = 1", Line("anim Dance", picture)), Line("if [toplay] = 0", Line("draw", picture)));
            DrawingGui(new GameObject("GUI"));
            new GameObject("ChooseScriptMini").AddComponent<ChooseScriptMini>();
            var hand = Quad("Hand", new Vector2(0, -300), 60).AddComponent<DrawableHintAnimator>();
            hand.wait_initial = 1f;
            picture.SetActive(true);
        }

        /// <summary>The drawing settings: the zone and filling materials and two brushes, a marker and the eraser.</summary>
        static void DrawingSettings(GameObject go)
        {
            var settings = go.AddComponent<ContourAnalyzisSettings>();
            var zone = new Material(Shader.Find("Custom/ZoneShader"));
            zone.SetColor("_ColorR", Color.black);
            foreach (var channel in new[] { "_ColorG", "_ColorB", "_ColorA" }) zone.SetColor(channel, Color.clear);
            settings.DrawingZoneMaterial = zone;
            settings.FillingAndDrawingMaterial = new Material(Shader.Find("Custom/FillingShader"));
            settings.BrushPresets = new[] { new CanvasBrushPreset { name = "marker", interval = 0.25f }, new CanvasBrushPreset { name = "eraser", interval = 0.25f } };
            settings.EraserBrushPresetID = 1;
            settings.ZoneFadeDuration = 0.2f;
        }

        /// <summary>The drawing GUI under gui: red, blue, the eraser, the arrows, home and the draw/dance choice.</summary>
        static GameObject DrawingGui(GameObject gui)
        {
            var buttons = Child(gui, new GameObject("AnimDrawGUI_New"), 0);
            buttons.AddComponent<SpriteGUIWidget>();
            buttons.AddComponent<SpriteGUIController>();
            buttons.AddComponent<GUI_Reactions_New>().guiElements_parent = gui;
            var choose = new AnimationClip { name = "Choose", length = 0.5f };
            buttons.AddComponent<Animation>().AddClip(choose, choose.name);
            foreach (var widget in new[] { ("1:color=255,0,0", 420, 200), ("2:color=0,0,255", 420, 80), ("3:color=eraser", 420, -40), ("4:prev", -420, -300), ("5:next", 420, -300), ("6:home", -420, 300),
                ("7:drawing", -420, 200), ("8:dancing", -420, 80) })
            {
                var w = Child(buttons, Quad(widget.Item1, new Vector2(widget.Item2, widget.Item3), 80), 0);
                w.AddComponent<SpriteGUIWidget>().CollisionMode = SpriteGUIWidget.CollisionModes.Geometry;
                w.AddComponent<WidgetWobbleReaction>();
            }
            return buttons;
        }

        /// <summary>
        /// A square picture of side px pixels shown 512 units wide, made of two regions split by
        /// a contour line down its middle: the derivative texture marks the line (red channel) and
        /// the paintable area (green), and each pixel refers to the line's point in its row.
        /// </summary>
        public static GameObject Picture(string name, int px)
        {
            var deriv = new Texture2D(px, px) { name = name + "_deriv" };
            var pixels = new Color32[px * px];
            var meta = new ContourMetadata { TotalCount = px, TotalWeight = px, AverageRadius = 0.03f, RefMap = new ContourRefMap(new Pixmap<int>(px, px)), Points = new List<ContourPoint>(),
                PaintPaths = new List<PaintPath> { new PaintPath(new List<Vector2> { new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.9f) }) } };
            for (int y = 0; y < px; y++)
            {
                meta.Points.Add(new ContourPoint(px / 2, y, 1));
                for (int x = 0; x < px; x++)
                {
                    bool line = System.Math.Abs(x - px / 2) <= 1;
                    pixels[x + y * px] = new Color32((byte)(line ? 255 : 0), (byte)(line ? 0 : 255), 0, 255);
                    meta.RefMap[x, y] = px / 2 + y * px;
                }
            }
            deriv.SetPixels32(pixels);
            var bytes = new MemoryStream();
            meta.Write(new BinaryWriter(bytes));
            var picture = Quad(name, Vector2.zero, 512);
            picture.GetComponent<MeshFilter>().sharedMesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            picture.AddComponent<ContourDrawable>().deriv_info = new ContourDerivativeInfo {
                DstMat = new Material(Shader.Find("Custom/Derivative")) { mainTexture = deriv },
                MetadataFile = new TextAsset(bytes.ToArray()),
                GenerateDistanceFields = true,
                MaskDFSize = new Vector2(4, 4),
                SrcPath = name
            };
            return picture;
        }

        /// <summary>A scenario line with its object and the lines under it.</summary>
        public static ScenarioEntry Line(string text, Object obj, params ScenarioEntry[] children)
        {
            var entry = new ScenarioEntry { val_data = text, obj_data = obj };
            entry.subentries.AddRange(children);
            return entry;
        }
        public static ScenarioEntry Line(string text, params ScenarioEntry[] children) => Line(text, null, children);
        public static ScenarioEntry Scenario(string name, params ScenarioEntry[] lines) => Line(name, lines);

        // Scene 1: the main screen. The camera shows 1 unit a pixel, so a world point (x, y)
        // is the screen point (x + width/2, y + height/2).
        static void BuildMain()
        {
            var camera = MainCamera();

            var english = new GameObject("Title_en");
            var russian = new GameObject("Title_ru");
            var titles = new GameObject("Title").AddComponent<ObjectLangSwitcher>();
            titles.langObjects = new ObjectLangSwitcher.CyreDorUILangAndGameObjectDictionary { { CyreDorUILang.en, english }, { CyreDorUILang.ru, russian } };
            var flag = Quad("Flag", new Vector2(0, 250), 80).AddComponent<TextureLangSwitcher>();
            var scaler = new GameObject("Badge").AddComponent<LangScaler>();
            scaler.data = new LangScaler.CyreDorUILangAndVector3Dictionary { { CyreDorUILang.en, Vector3.one }, { CyreDorUILang.ru, new Vector3(1.5f, 1.5f, 1) } };

            Quad("LangRu", new Vector2(-300, 200), 100).AddComponent<SelectLangButton>().lang = CyreDorUILang.ru;
            Quad("Button", new Vector2(0, -200), 100).AddComponent<ButtonWidget>();
            Quad("ButtonStd", new Vector2(150, -200), 100).AddComponent<ButtonWidgetStd>();
            Quad("Quit", new Vector2(300, 200), 100).AddComponent<QuitAppBtn>();

            var ui = new GameObject("UIContainer");
            ui.transform.position = new Vector3(0, 0, -5);
            camera.gameObject.AddComponent<Screenshotter>();
            Quad("Info", new Vector2(-400, -300), 80).AddComponent<InfoButton>();
            Quad("Link", new Vector2(-250, -300), 80).AddComponent<UriOpenButton>().defaultUri = "https://kids.example.org/colouring";
            Quad("Support", new Vector2(-100, -300), 80).AddComponent<SupportButton>();
            Quad("Review", new Vector2(50, -300), 80).AddComponent<ReviewButton>();
            var offer = Quad("FullVersion", new Vector2(200, -300), 80).AddComponent<OpenUIView>();
            offer.uriUIView = "UI/gfvUIView";
            offer.modeUIView = CyreDorUIViewMode.InfoView;
            var back = Quad("Back", new Vector2(350, -300), 80).AddComponent<OpenUIView>();
            back.uriUIView = "UI/exitFormUIView";
            back.modeUIView = CyreDorUIViewMode.DummyView;
            back.widgetSettings.parentalGate = false;
            var clear = Quad("ClearMenu", new Vector2(450, 300), 80).AddComponent<OpenClearMenu>();
            clear.uriUIView = "UI/ClearDrawingMenu";
            clear.modeUIView = CyreDorUIViewMode.RollingAcorns;
            clear.widgetSettings.parentalGate = false;

            new GameObject("Restarter").AddComponent<PausedGameRestarter>().sceneToLoad = 0;

            new GameObject("LiteOnly").AddComponent<JustToAppType>().appType = CyreDorType.free;
            new GameObject("FullOnly").AddComponent<JustToAppType>().appType = CyreDorType.paid;
            BuildGallery(camera);
        }

        // The gallery under the camera: the boxes of two packs, made from the pictures under
        // MainSceneObject, and the pack tabs; the drawing GUI waits inactive until MiniGameRunner
        // opens a picture in this scene.
        static void BuildGallery(Camera camera)
        {
            var gui = new GameObject("GUI");
            DrawingGui(gui).SetActive(false);
            var settings = Child(gui, new GameObject("ContourAnalyzisSettings"), 0);
            DrawingSettings(settings);
            settings.SetActive(false);
            Child(gui, new GameObject("ChooseScriptMini"), 0).AddComponent<ChooseScriptMini>().gameObject.SetActive(false);
            new GameObject("GameController") { tag = "GameController" }.AddComponent<MiniGameRunner>();

            var items = new GameObject("MainSceneObject");
            foreach (var name in new[] { "0_0", "0_1", "0_2", "1_0", "1_1", "1_2" })
            {
                var item = Child(items, new GameObject(name), 0);
                Child(item, Quad("Preview", Vector2.zero, 200), 0);
                var play = Child(item, new GameObject("Play"), 0).AddComponent<ScenarioPlayer>();
                var picture = Child(play.gameObject, Picture("Picture" + name, 64), 0);
                play.scenario = Scenario("play", Line("wait 3.5"), Line("draw", picture), Line("wait 0.5"), Line("enddraw"));
                Child(item, new GameObject("Play_ACT"), 0).AddComponent<ScenarioPlayer>().scenario = Scenario("preview", Line("wait 1"));
                item.AddComponent<MiniItemController>();
            }

            var gallery = Child(camera.gameObject, new GameObject("gallery"), 10);
            var controller = Child(gallery, new GameObject("galleryController"), 0).AddComponent<MiniGalleryController>();
            controller.sourceBoxes = new[] { Resources.Load<GameObject>("Gallery/Box0"), Resources.Load<GameObject>("Gallery/Box1") };
            controller.lockItem = Resources.Load<GameObject>("Gallery/lockItem");
            for (int pack = 0; pack < 2; pack++)
            {
                var tab = Quad("Pack" + pack, new Vector2(pack * 300 - 150, 150), 60);
                Child(tab, new GameObject("Selected"));
                tab.AddComponent<MiniPackSelect>().packIndex = pack;
            }
        }

        /// <summary>
        /// The gallery's boxes from left to right by the picture each holds, "*" after the centred
        /// one and " locked" after those under a lock.
        /// </summary>
        public static string GalleryBoxes()
        {
            var controller = GameObject.Find("galleryController");
            if (controller == null) return "no gallery";
            return string.Join(", ", controller.transform.Cast<Transform>().OrderBy(box => box.position.x).Select(box =>
                box.Cast<Transform>().Single(c => c.GetComponent<MiniItemController>() != null).name.Substring(0, 3)
                + (Mathf.Abs(box.position.x) < 1 ? "*" : "") + (box.Find("lockItem") != null ? " locked" : "")));
        }

        /// <summary>A gallery box of the given pack tag, 240 by 160 at scale 1, with its collider.</summary>
        static void Box(GameObject root, string pack)
        {
            root.tag = pack;
            root.AddComponent<MeshFilter>().sharedMesh = QuadMesh(240, 160);
            root.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            root.AddComponent<BoxCollider>().size = new Vector3(240, 160, 1);
        }

        /// <summary>A square of the given side with a renderer and a box collider, at a world point.</summary>
        public static GameObject Quad(string name, Vector2 position, float side)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<MeshFilter>().sharedMesh = QuadMesh(1, 1);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            go.AddComponent<BoxCollider>();
            go.transform.localScale = new Vector3(side, side, 1);
            return go;
        }

        /// <summary>A rectangle of the given width and height around its origin.</summary>
        static Mesh QuadMesh(float width, float height)
        {
            float x = width / 2, y = height / 2;
            return new Mesh { vertices = new[] { new Vector3(-x, -y), new Vector3(x, -y), new Vector3(-x, y), new Vector3(x, y) }, triangles = new[] { 0, 2, 1, 1, 2, 3 } };
        }

        /// <summary>Boots and runs frames until the logo leads on to the main scene.</summary>
        public static void StartToMain()
        {
            EngineHost.Boot();
            RunToMain();
        }

        /// <summary>Runs frames until the main scene is loaded, then two more.</summary>
        public static void RunToMain()
        {
            for (int i = 0; i < 300 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != Main; i++) EngineHost.Frame();
            EngineHost.Frames(2);
        }

        /// <summary>A tap at a world point of the main scene, then time for the game to react.</summary>
        public static void TapAt(float x, float y)
        {
            EngineHost.Tap(ScreenPoint(new Vector2(x, y)));
            EngineHost.Frames(40);
        }

        /// <summary>Two fingers swiped down the screen, as the swipe gate asks.</summary>
        public static void SwipeDownTwoFingers()
        {
            for (int finger = 0; finger < 2; finger++) EngineHost.TouchDown(finger, new Vector2(450 + 100 * finger, 600));
            EngineHost.Frame();
            for (int step = 1; step <= 5; step++)
            {
                for (int finger = 0; finger < 2; finger++) EngineHost.TouchMove(finger, new Vector2(450 + 100 * finger, 600 - 60 * step));
                EngineHost.Frame();
            }
            for (int finger = 0; finger < 2; finger++) EngineHost.TouchUp(finger, new Vector2(450 + 100 * finger, 300));
            EngineHost.Frames(2);
        }

        /// <summary>Reads the math gate's question and taps the right answer, or a wrong one.</summary>
        public static string AnswerMathGate(bool right)
        {
            var gate = Object.FindObjectOfType<ParentalGateControllerUni>();
            var question = gate.question.GetComponent<TextMeshPro>().text;
            var parts = question.TrimEnd('=', '?').Split('+', '-');
            int sum = question.Contains("+") ? int.Parse(parts[0]) + int.Parse(parts[1]) : int.Parse(parts[0]) - int.Parse(parts[1]);
            foreach (Transform answer in gate.answers.transform)
            {
                var label = answer.GetChild(0).GetComponent<TextMeshPro>().text;
                if ((label == sum.ToString()) == right)
                {
                    TapAt(answer.position.x, answer.position.y);
                    return question + " " + label;
                }
            }
            return question;
        }

        /// <summary>
        /// The painted texels on the screen, counted by side of the picture's contour line and by
        /// colour, read from the painter's tile textures.
        /// </summary>
        public static SortedDictionary<string, int> PaintedPixels()
        {
            var counts = new SortedDictionary<string, int>();
            var canvas = GameObject.Find("CanvasCoordSystem");
            if (canvas == null) return counts;
            var picture = canvas.transform.parent.GetComponent<Renderer>().bounds;
            foreach (Transform tile in canvas.transform)
            {
                var texture = tile.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
                var key = tile.name.Split(',');
                if (texture == null || key.Length != 2) continue;
                int step = texture.width - 1, tx = int.Parse(key[0]) * step, ty = int.Parse(key[1]) * step;
                var pixels = texture.GetPixels32();
                for (int i = 0; i < pixels.Length; i++)
                {
                    var c = pixels[i];
                    if (c.a < 128) continue;
                    var point = canvas.transform.TransformPoint(new Vector3(tx + i % texture.width, ty + i / texture.width, 0));
                    // Paint off the picture is hidden by its mask when rendered.
                    if (!picture.Contains(new Vector3(point.x, point.y, picture.center.z))) continue;
                    var name = (point.x < picture.center.x ? "left " : "right ") + (c.r > 128 ? "red" : c.b > 128 ? "blue" : "other");
                    counts[name] = counts.TryGetValue(name, out int n) ? n + 1 : 1;
                }
            }
            return counts;
        }

        /// <summary>Frames until the drawing's completeness pass has run, as its worker thread takes real time.</summary>
        public static float SettledCompleteness(ContourDrawable drawable)
        {
            EngineHost.Frame();
            for (int i = 0; i < 1000 && !drawable.CompletenessIsCalculated; i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineHost.Frame();
            }
            EngineHost.Frame();
            return drawable.Completeness;
        }

        /// <summary>A stroke down the screen at world x, from one world y to another, over the given frames.</summary>
        public static void Stroke(float x, float fromY, float toY, int frames = 40) => EngineHost.Swipe(ScreenPoint(new Vector2(x, fromY)), ScreenPoint(new Vector2(x, toY)), frames);

        /// <summary>The picture being drawn now, if any.</summary>
        public static ContourDrawable DrawnPicture() => Object.FindObjectsOfType<ContourDrawable>().SingleOrDefault(drawable => drawable.DrawingEnabled);

        /// <summary>The parental gate that is open, if any.</summary>
        public static BaseParentalGateController Gate() => Object.FindObjectOfType<BaseParentalGateController>();

        /// <summary>The screen point of a world point under the main scene's camera.</summary>
        public static Vector2 ScreenPoint(Vector2 world) => new Vector2(world.x + Screen.width / 2f, world.y + Screen.height / 2f);
    }
}
