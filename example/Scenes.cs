// The game's scenes as the example builds them, in build order: what a Unity scene file would
// hold. Shared with the tests.
using TMPro;
using UnityEngine;

namespace Example
{
    public static class Scenes
    {
        public const string Logo = "Logo";
        public const string Main = "Main";

        /// <summary>Resets the engine stand-in, registers the scenes in build order and the art they load.</summary>
        public static void Register()
        {
            EngineHost.Reset();
            EngineHost.AddScene(Logo, BuildLogo);
            EngineHost.AddScene(Main, BuildMain);
            EngineHost.AddResource("UI/Sounds/SingleClick", AudioClip.Create("SingleClick", 4410, 1, 44100, false));
            foreach (var lang in new[] { "en", "ru" })
                EngineHost.AddResource("UI/Textures/Flag_" + lang, new Texture2D(4, 4));
            EngineHost.AddPrefab("UI/MgScreenFader", root => { root.AddComponent<GUITexture>(); root.AddComponent<MgScreenFader>(); });
            EngineHost.AddPrefab("UI/parentalGateUIView", SwipeGate);
            EngineHost.AddPrefab("UI/parentalGateUIView_uni", MathGate);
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
        static GameObject Child(GameObject parent, GameObject child, float z = -0.2f)
        {
            child.transform.SetParent(parent.transform, false);
            var p = child.transform.localPosition;
            child.transform.localPosition = new Vector3(p.x, p.y, z);
            return child;
        }

        // Scene 0: the logo and its scenario, hidden while the engine's splash shows.
        static void BuildLogo()
        {
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.orthographicSize = Screen.height / 2f;
            camera.transform.position = new Vector3(0, 0, -10);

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
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.tag = "MainCamera";
            camera.orthographicSize = Screen.height / 2f;
            camera.transform.position = new Vector3(0, 0, -10);

            var english = new GameObject("Title_en");
            var russian = new GameObject("Title_ru");
            var titles = new GameObject("Title").AddComponent<ObjectLangSwitcher>();
            titles.langObjects = new ObjectLangSwitcher.CyreDorUILangAndGameObjectDictionary { { CyreDorUILang.en, english }, { CyreDorUILang.ru, russian } };
            var flag = Quad("Flag", new Vector2(0, 250), 80).AddComponent<TextureLangSwitcher>();
            var scaler = new GameObject("Badge").AddComponent<LangScaler>();
            scaler.data = new LangScaler.CyreDorUILangAndVector3Dictionary { { CyreDorUILang.en, Vector3.one }, { CyreDorUILang.ru, new Vector3(1.5f, 1.5f, 1) } };

            Quad("LangRu", new Vector2(-300, 200), 100).AddComponent<SelectLangButton>().lang = CyreDorUILang.ru;
            Quad("Button", new Vector2(0, -200), 100).AddComponent<ButtonWidget>();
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

            new GameObject("LiteOnly").AddComponent<JustToAppType>().appType = CyreDorType.free;
            new GameObject("FullOnly").AddComponent<JustToAppType>().appType = CyreDorType.paid;
        }

        /// <summary>A square of the given side with a renderer and a box collider, at a world point.</summary>
        public static GameObject Quad(string name, Vector2 position, float side)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f) }, triangles = new[] { 0, 2, 1, 1, 2, 3 } };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
            go.AddComponent<BoxCollider>();
            go.transform.localScale = new Vector3(side, side, 1);
            return go;
        }

        /// <summary>Boots and runs frames until the logo leads on to the main scene.</summary>
        public static void StartToMain()
        {
            EngineHost.Boot();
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

        /// <summary>The screen point of a world point under the main scene's camera.</summary>
        public static Vector2 ScreenPoint(Vector2 world) => new Vector2(world.x + Screen.width / 2f, world.y + Screen.height / 2f);
    }
}
