// The game's scenes as the example builds them, in build order: what a Unity scene file would
// hold. Shared with the tests.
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
        }

        // Scene 0: the logo (empty for now).
        static void BuildLogo()
        {
        }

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

        /// <summary>The screen point of a world point under the main scene's camera.</summary>
        public static Vector2 ScreenPoint(Vector2 world) => new Vector2(world.x + Screen.width / 2f, world.y + Screen.height / 2f);
    }
}
