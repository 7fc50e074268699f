// The start: does the engine's part (scenes, frames, input) and prints what the game did.
using System;
using System.IO;
using System.Linq;
using Beldero.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// The sections run in a fixed order, and each starts from the scene and state the previous one
    /// left. Logo waits out the logo scene, PauseAndMusic ends with RunToMain, Drawing and Effects
    /// load scenes of their own, and Layout runs last.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Scenes.Register();
            // Hooked before Boot so the first scene's load is printed too.
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene " + scene.buildIndex + " '" + scene.name + "' loaded at frame " + Time.frameCount);
            // Also registered before Boot, so a LogoBeat sent from the first scene is caught. The
            // logged text contains ': ', the separator the echo loop in Logo looks for.
            Messenger.AddListener<string>("LogoBeat", beat => Debug.Log(Time.time.ToString("F2") + " s: message LogoBeat " + beat + " received"));
            EngineHost.Boot();
            Logo();
            PauseAndMusic();
            Library();

            SettingsJob();
            LanguageAndButtons();
            Gallery();
            GrownUpParts();
            Drawing();
            Effects.Run();
            Layout.Run();
        }

        // The music kept with the app's state and the main scene's restarter, through a short and a long pause.
        static void PauseAndMusic()
        {
            // The Music AudioSource is found once and read two frames after each pause, together
            // with the active scene: first after 10 s, then after 31 s.
            var music = GameObject.Find("Music").GetComponent<AudioSource>();
            Console.Write("music in scene " + SceneManager.GetActiveScene().buildIndex + ": playing " + music.isPlaying);
            EngineHost.PauseApp(10f);
            EngineHost.Frames(2);
            Console.WriteLine("; paused 10 s: scene " + SceneManager.GetActiveScene().name + ", music playing " + music.isPlaying);
            EngineHost.PauseApp(31f);
            EngineHost.Frames(2);
            Console.WriteLine("paused 31 s: scene " + SceneManager.GetActiveScene().name + ", music playing " + music.isPlaying);
            // The reference taken at the start is read again after RunToMain, so this reports on
            // that same AudioSource.
            Scenes.RunToMain();
            Console.WriteLine("back in scene " + SceneManager.GetActiveScene().buildIndex + ": music playing " + music.isPlaying);
        }

        // The gallery's packs, a swipe, a locked picture, a free one opened, coloured and left.
        static void Gallery()
        {
            EngineHost.Frames(10);
            Console.WriteLine("-- gallery: " + Scenes.GalleryBoxes());
            EngineHost.Swipe(Scenes.ScreenPoint(new Vector2(200, 0)), Scenes.ScreenPoint(new Vector2(-200, 0)), 4);
            EngineHost.Seconds(1.5f);
            Console.WriteLine("swiped left: " + Scenes.GalleryBoxes());
            Scenes.TapAt(150, 150);
            EngineHost.Seconds(1.5f);
            Console.WriteLine("pack 1 tab: " + Scenes.GalleryBoxes());
            Scenes.TapAt(0, 0);
            EngineHost.Seconds(1f);
            // Enumerable.Last with a predicate throws InvalidOperationException when no log line
            // starts with AlvitroSDK.
            Console.WriteLine("locked picture tapped: " + EngineHost.Log.Last(line => line.StartsWith("AlvitroSDK")) + "; running " + MiniGalleryController.isRunningItem);
            Scenes.TapAt(-150, 150);
            EngineHost.Seconds(1.5f);
            Console.WriteLine("pack 0 tab: " + Scenes.GalleryBoxes());
            Scenes.TapAt(0, 0);
            EngineHost.Seconds(7f);
            var picture = Scenes.DrawnPicture();
            Console.WriteLine("free picture tapped: gallery " + (GameObject.Find("gallery") != null ? "shown" : "gone") + ", drawing " + picture.name);
            // (420, 80) is the colour tap before every blue stroke, here and in Drawing. (-420,
            // 300) is the home tap in both.
            Scenes.TapAt(420, 80);
            Scenes.Stroke(40, 150, -150);
            Console.WriteLine("blue stroke: " + Painted() + ", completeness " + Scenes.SettledCompleteness(picture));
            EngineHost.Seconds(3f);
            Scenes.TapAt(-420, 300);
            EngineHost.Seconds(2f);
            Console.WriteLine("complete " + picture.IsComplete + ", home: " + Scenes.GalleryBoxes());
        }

        // Colours picked by tap, strokes, the eraser, the hint, completion with its
        // save, home through the gate, the saved painting shown again, and the painting measure.
        static void Drawing()
        {
            SceneManager.LoadScene(Scenes.Drawing);
            EngineHost.Seconds(1.2f);
            var picture = UnityEngine.Object.FindObjectOfType<ContourDrawable>();
            var hand = GameObject.Find("Hand").transform;
            // Each of the five samples waits 0.5 s inside the Select, which string.Join enumerates
            // in order. The positions are therefore taken at 1.7, 2.2, 2.7, 3.2 and 3.7 s after
            // the load.
            Console.WriteLine("-- drawing: hint hand at " + string.Join(", ", Enumerable.Range(0, 5).Select(i => { EngineHost.Seconds(0.5f); return hand.position.ToString(); })));
            Scenes.TapAt(420, 200);
            Scenes.Stroke(-150, 200, -200, 20);
            Console.WriteLine("red stroke on the left: " + Painted() + ", completeness " + Scenes.SettledCompleteness(picture));
            // The eraser, picked at (420, -40), repeats the red stroke so it covers the same
            // pixels.
            Scenes.TapAt(420, -40);
            Scenes.Stroke(-150, 200, -200, 20);
            Console.WriteLine("eraser over it: " + Painted() + ", completeness " + Scenes.SettledCompleteness(picture));
            Scenes.TapAt(-420, 300);
            Console.WriteLine("home before the end: gate " + Gate());
            Scenes.TapAt(0, 0);
            Scenes.TapAt(420, 80);
            Scenes.Stroke(150, 400, -400);
            Console.WriteLine("blue stroke down the right: " + Painted() + ", completeness " + Scenes.SettledCompleteness(picture));
            EngineHost.Seconds(3f);
            // Completion is checked three seconds later, together with
            // SavedTextures/Picture.painting under persistentDataPath.
            Console.WriteLine("complete " + picture.IsComplete + ", saved " + File.Exists(Path.Combine(Application.persistentDataPath, "SavedTextures", "Picture.painting")));
            var player = UnityEngine.Object.FindObjectOfType<ScenarioPlayer>();
            // The scenario counts as paused when its player component is disabled. [choose] and
            // [toplay] are read from the static global_vars.
            Console.Write("choice shown: scenario paused " + !player.enabled + ", [choose] " + ScenarioPlayer.global_vars["[choose]"]);
            Scenes.TapAt(-420, 80);
            EngineHost.Seconds(1f);
            Console.WriteLine("; dancing tapped: [toplay] " + ScenarioPlayer.global_vars["[toplay]"] + ", scenario paused " + !player.enabled + ", picture dances " + picture.GetComponent<Animation>().IsPlaying("Dance"));
            Scenes.TapAt(-420, 300);
            EngineHost.Seconds(1.5f);
            var shown = Scenes.Picture("Picture", 64).GetComponent<ContourDrawable>();
            EngineHost.Frames(2);
            var pixels = shown.PaintingTexture.GetPixels32();
            // Only pixels with alpha and blue both above 128 are counted in the painting shown at
            // home.
            Console.WriteLine("home: scene " + SceneManager.GetActiveScene().name + ", the saved painting shown there has " + pixels.Count(c => c.a > 128 && c.b > 128) + " blue pixels");

            SceneManager.LoadScene(Scenes.Drawing);
            EngineHost.Frame();
            // PaintingRepeats is set after AddComponent, so Awake has already run without it.
            // Three frames later the analysis settings and the active scene are printed.
            var measure = new GameObject("PaintingTest").AddComponent<PaintingPerformanceTest>();
            measure.PaintingRepeats = 2;
            EngineHost.Frames(3);
            Console.WriteLine("painting measure: AutoSpatialResolution " + ContourAnalyzisSettings.AutoSpatialResolution + ", MaxBakingPixels " + ContourAnalyzisSettings.MaxBakingPixels
                + ", then scene " + SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Each PaintedPixels entry prints as its value, then its key, joined by commas.
        /// </summary>
        static string Painted() => string.Join(", ", Scenes.PaintedPixels().Select(p => p.Value + " " + p.Key));

        // Gates, links, views, the offer, fades, the exit form and a screenshot.
        static void GrownUpParts()
        {
            // LanguageAndButtons already tapped Quit, so the flag is cleared here and the exit
            // form check at the end reflects only this section.
            EngineHost.QuitRequested = false;
            Console.WriteLine("-- grown-up parts, language " + AppState.instance.currentLang);
            Scenes.TapAt(-250, -300);
            Console.Write("link tapped: gate " + Gate() + "; one-finger tap on it: ");
            Scenes.TapAt(0, 0);
            Console.WriteLine("gate " + Gate() + ", opened " + Urls());
            Scenes.TapAt(-250, -300);
            Scenes.SwipeDownTwoFingers();
            Console.WriteLine("link again, two-finger swipe down: gate " + Gate() + ", opened " + Urls());
            Scenes.TapAt(-100, -300);
            Scenes.SwipeDownTwoFingers();
            // Substring(0, 60) needs at least 60 characters from Urls, or it throws
            // ArgumentOutOfRangeException.
            Console.WriteLine("support: opened " + Urls().Substring(0, 60) + "...");

            // The review part runs in de, and the language is set back to en at its end for the
            // later parts.
            AppState.instance.currentLang = CyreDorUILang.de;
            Scenes.TapAt(50, -300);
            Console.Write("review in de: gate " + Gate() + ", wrong answer " + Scenes.AnswerMathGate(false));
            Console.WriteLine(": gate " + Gate() + ", opened " + Urls());
            Scenes.TapAt(50, -300);
            Console.Write("review again, right answer " + Scenes.AnswerMathGate(true));
            Console.WriteLine(": opened " + Urls());
            Scenes.TapAt(50, -300);
            // Escape is held for exactly one frame, then two frames pass before the gate is read.
            EngineHost.KeyDown(KeyCode.Escape);
            EngineHost.Frame();
            EngineHost.KeyUp(KeyCode.Escape);
            EngineHost.Frames(2);
            Console.WriteLine("review, back on the gate: gate " + Gate() + ", opened " + Urls());
            AppState.instance.currentLang = CyreDorUILang.en;

            EngineHost.Frames(60);
            Scenes.TapAt(-400, -300);
            Scenes.SwipeDownTwoFingers();
            var overlay = GameObject.Find("_fvtAuto_MgScreenFader").GetComponent<GUITexture>();
            Console.Write("info: fade alpha");
            // Twelve samples 0.125 s apart cover 1.5 s of the fader overlay's alpha.
            for (int i = 0; i < 12; i++) { Console.Write(" " + overlay.color.a.ToString("F1")); EngineHost.Seconds(0.125f); }
            Console.WriteLine("; view " + Views() + ", modes " + AppState.instance.uiViewMode);
            Scenes.TapAt(400, 300);
            // The view mode prints by name before closing and as its int value after.
            Console.WriteLine("info closed: view " + Views() + ", modes " + (int)AppState.instance.uiViewMode);

            EngineHost.Frames(60);
            Scenes.TapAt(200, -300);
            Scenes.SwipeDownTwoFingers();
            Console.Write("offer: view " + Views());
            Scenes.TapAt(0, 0);
            Scenes.SwipeDownTwoFingers();
            Console.Write(", buy opened " + Urls());
            Scenes.TapAt(400, 300);
            Console.WriteLine(", closed: view " + Views());

            // Creating SavedTextures with an empty file in it makes Directory.Exists after the
            // confirm tell whether the folder was wiped.
            var saved = System.IO.Path.Combine(Application.persistentDataPath, "SavedTextures");
            System.IO.Directory.CreateDirectory(saved);
            System.IO.File.WriteAllText(System.IO.Path.Combine(saved, "picture.png"), "");
            Scenes.TapAt(450, 300);
            var menu = Views();
            Scenes.TapAt(0, 0);
            Console.WriteLine("clear menu: view " + menu + ", confirmed: drawings " + (System.IO.Directory.Exists(saved) ? "kept" : "wiped"));

            var shot = System.IO.Path.Combine(Application.persistentDataPath, "shots", "frame.png");
            Camera.main.GetComponent<Screenshotter>().GrabFrame(shot, true);
            EngineHost.Frames(2);
            // FileInfo.Length throws FileNotFoundException for a missing file, and the whole line
            // is built before it prints, so in that case nothing of it appears.
            Console.WriteLine("screenshot: " + System.IO.File.Exists(shot) + ", " + new System.IO.FileInfo(shot).Length + " bytes");

            // Back opens the exit form; (100, 0) answers no and (-100, 0) answers yes.
            Scenes.TapAt(350, -300);
            Console.Write("back: form " + Views());
            Scenes.TapAt(100, 0);
            Console.Write(", no: form " + Views() + ", quit " + EngineHost.QuitRequested);
            Scenes.TapAt(350, -300);
            Scenes.TapAt(-100, 0);
            Console.WriteLine(", back and yes: quit " + EngineHost.QuitRequested);
        }

        /// <summary>
        /// Counts the OpenedUrls entries earlier Urls calls have already returned. With 3 shown and
        /// 5 recorded, Urls returns the last two and sets 5. It is shared by every section, so each
        /// call reports only what opened since the previous call.
        /// </summary>
        static int s_urlsShown;
        static string Urls()
        {
            var fresh = EngineHost.OpenedUrls.Skip(s_urlsShown).ToList();
            s_urlsShown = EngineHost.OpenedUrls.Count;
            return fresh.Count == 0 ? "nothing" : string.Join(", ", fresh);
        }

        /// <summary>
        /// ?. and ?? turn a null gate into none.
        /// </summary>
        static string Gate() => Scenes.Gate()?.name ?? "none";

        static string Views()
        {
            // Enumerating a Transform yields its direct children only, so views nested deeper are
            // not listed.
            var container = GameObject.Find("UIContainer").transform;
            var views = container.Cast<Transform>().Select(t => t.name);
            return views.Any() ? string.Join(", ", views) : "none";
        }

        // The splash, the logo scenario and its end leading on to the main scene.
        static void Logo()
        {
            // Four frames let the splash pass. The tap is printed with the time and scene to show
            // the logo did not move on.
            EngineHost.Frames(4);
            var logo = GameObject.Find("Logo");
            Console.WriteLine("splash over at frame " + Time.frameCount + ": logo shown " + (logo != null) + ", time scale " + Time.timeScale);
            EngineHost.Tap(Scenes.ScreenPoint(Vector2.zero));
            Console.WriteLine("tap on the logo at " + Time.time.ToString("F2") + " s: ignored, scene " + SceneManager.GetActiveScene().name);
            int shown = 0;
            // The loop steps frame by frame while the logo scene is active, at most 180 frames.
            // shown keeps the log count already reached, so each new line containing ': ' is
            // echoed once, from after its first ': '.
            for (int i = 0; i < 180 && SceneManager.GetActiveScene().name == Scenes.Logo; i++)
            {
                EngineHost.Frame();
                foreach (var line in EngineHost.Log.Skip(shown).Where(l => l.Contains(": ")))
                    Console.WriteLine("  " + line.Substring(line.IndexOf(": ") + 2));
                shown = EngineHost.Log.Count;
            }
            EngineHost.Frames(2);
        }

        // The settings assets for this platform and store, and what they drive.
        static void SettingsJob()
        {
            var prj = PrjSettings.instance;
            var app = AppSettings.instance;
            Console.WriteLine("settings: brand " + prj.brand + ", platform " + prj.activeRuntimePlatform + ", store " + prj.activePlatformSettings.appStore
                + ", asset " + AppSettings.assetFullName + ", edition " + app.appInfo.activeAppType + " " + app.appInfo.bundleIdentifier
                + ", full version " + app.appInfo.GetFullVersionUri() + ", main scene " + app.scene.mainIndex);
            // Whether LiteOnly and FullOnly can still be found shows which edition's objects the
            // scene kept.
            Console.WriteLine("edition objects: LiteOnly " + (GameObject.Find("LiteOnly") != null ? "kept" : "gone") + ", FullOnly " + (GameObject.Find("FullOnly") != null ? "kept" : "gone"));
        }

        // Language switchers and buttons, tapped at screen points.
        static void LanguageAndButtons()
        {
            // State is read before any tap, after a tap beside the buttons at (-150, 0), and after
            // the LangRu tap at (-300, 200) plus 30 frames.
            Console.WriteLine("language: " + State());
            EngineHost.Tap(Scenes.ScreenPoint(new Vector2(-150, 0)));
            Console.WriteLine("tap beside the buttons: " + State());
            EngineHost.Tap(Scenes.ScreenPoint(new Vector2(-300, 200)));
            EngineHost.Frames(30);
            Console.WriteLine("tap on LangRu: " + State());

            Console.WriteLine("button pressed: " + PressAndRelease("Button", new Vector2(0, -200)));
            Console.WriteLine("std button pressed: " + PressAndRelease("ButtonStd", new Vector2(150, -200)) + ", touches in process " + ButtonWidgetStd.countTouchInProcess);

            Console.Write("quit requested: " + EngineHost.QuitRequested);
            // Quit is tapped at (300, 200), and QuitRequested is printed before the tap and 30
            // frames after it.
            EngineHost.Tap(Scenes.ScreenPoint(new Vector2(300, 200)));
            EngineHost.Frames(30);
            Console.WriteLine(", after tapping Quit: " + EngineHost.QuitRequested);
        }

        // A press and release on a button, with its scale on the press, every fourth frame of its
        // wobble and the clicks played.
        static string PressAndRelease(string name, Vector2 at)
        {
            // Scale is read one frame after the press, then six times over the 24 frames after
            // release. The click count is how much the oneShots list on _auto_AudioClick grew over
            // the whole press.
            var button = GameObject.Find(name).transform;
            var clicks = GameObject.Find("_auto_AudioClick").GetComponent<AudioSource>().oneShots;
            int before = clicks.Count;
            EngineHost.MouseDown(Scenes.ScreenPoint(at));
            EngineHost.Frame();
            var text = "scale " + button.localScale.x.ToString("F1") + "; released, wobble x:";
            EngineHost.MouseUp(Scenes.ScreenPoint(at));
            for (int i = 0; i < 24; i++) { EngineHost.Frame(); if (i % 4 == 0) text += " " + button.localScale.x.ToString("F1"); }
            return text + "; clicks played " + (clicks.Count - before);
        }

        /// <summary>
        /// Title_en is tried before Title_ru, so en wins if both exist. A flag material without a
        /// texture prints none.
        /// </summary>
        static string State()
        {
            var flag = GameObject.Find("Flag").GetComponent<Renderer>().sharedMaterial.mainTexture;
            return AppState.instance.currentLang + ", title " + (GameObject.Find("Title_en") != null ? "en" : GameObject.Find("Title_ru") != null ? "ru" : "none")
                + ", flag " + (flag != null ? flag.name : "none") + ", badge scale " + GameObject.Find("Badge").transform.localScale.x;
        }

        // The Beldero.Utils library and the data helpers, each called once on input made here.
        static void Library()
        {
            // A 6x6 white pixmap with a black ring, flood-filled inside.
            var pm = new Pixmap<Color32>(6, 6, new Color32(255, 255, 255, 255));
            var black = new Color32(0, 0, 0, 255);
            var red = new Color32(255, 0, 0, 255);
            // The loop writes rows 1 and 4 and columns 1 and 4 for i = 1 to 4. That is 16 writes,
            // with four corners written twice, so 12 black pixels ring the 2x2 inside, (2,2) to
            // (3,3), where FloodFill starts. The 20 outer pixels, (0,0) among them, stay white.
            for (int i = 1; i < 5; i++) { pm[i, 1] = black; pm[i, 4] = black; pm[1, i] = black; pm[4, i] = black; }
            pm.FloodFill(2, 2, red);
            Console.WriteLine("pixmap: " + pm.pixels.Count(c => c.Equals(red)) + " red pixels inside the ring, "
                + pm.pixels.Count(c => c.Equals(black)) + " black, corner " + pm[0, 0]);
            var half = pm.Resampled(3, 3);
            Console.WriteLine("pixmap resampled to " + half.w + "x" + half.h + ", centre " + half[1, 1]);

            var rects = TreeBinPacker.Pack(new[] { new Vector2(10, 4), new Vector2(4, 3), new Vector2(3, 3) }, out int pw, out int ph);
            Console.WriteLine("packed into " + pw + "x" + ph + ": " + string.Join(" ", rects.Select(r => r.ToString())));
            // Two 10x4 rectangles need area 80, more than the 60 of a 10x6 frame. A
            // PackerException from Pack is caught and its message printed.
            try { TreeBinPacker.Pack(new[] { new Vector2(10, 4), new Vector2(10, 4) }, 10, 6); }
            catch (TreeBinPacker.PackerException e) { Console.WriteLine("packing 2 of 10x4 into 10x6: " + e.Message); }

            // A chain a-b-c-d and an island e.
            var graph = new SimpleGraph<string>();
            var nodes = "abcde".Select(c => graph.Add(c.ToString())).ToArray();
            // Links join a-b, b-c and c-d for i = 0 to 2, and e gets none. The walk starts at a
            // and follows Other(prev) until it returns null.
            for (int i = 0; i < 3; i++) nodes[i].AddLink(nodes[i + 1], true);
            var path = new System.Collections.Generic.List<string>();
            for (SimpleGraph<string>.Node prev = null, n = graph.Find("a"); n != null; ) { path.Add(n.Data); var next = n.Other(prev); prev = n; n = next; }
            var clusters = graph.ClusterizeData((x, y) => true);
            Console.WriteLine("graph path from a: " + string.Join("-", path) + ", " + clusters.NodesCount + " connected parts");

            // A quad of two triangles.
            var quad = new[] { 0, 1, 2, 2, 1, 3 };
            // Indices (0, 1, 2) and (2, 1, 3) give 4 vertices and 5 distinct edges. Edge 1-2
            // belongs to both triangles and each other edge to one.
            var mesh = new GraphMesh(quad);
            var border = GraphMesh.CreateEdgesOfRank(quad, 1);
            Console.WriteLine("graph mesh: " + mesh.vertices.Count + " vertices, " + mesh.edges.Count + " edges, " + mesh.triangles.Count
                + " triangles; border " + border.edges.Count + " edges, inner " + mesh.EdgesOfRank(2).Count());

            "key=value".SplitBy("=", out string k, out string v);
            Console.WriteLine("strings: '" + k + "' '" + v + "', " + StringUtils.ParseFloat("2.5") + ", " + StringUtils.ParseInt("x", -1) + ", " + "hello".Slice(-3, -1));

            SplitRect.W(new Rect(0, 0, 100, 50), out Rect left, out Rect right, 30);
            Console.WriteLine("split rect: " + left + " " + right);

            // The description of a shader, as its asset would hold it.
            var info = ScriptableObject.CreateInstance<ShaderInfo>();
            // FromJsonOverwrite fills the existing instance. The asset is registered under
            // ShaderInfos/Paint, then Refresh is called, and only then Find.
            JsonUtility.FromJsonOverwrite(ShaderInfoJson, info);
            EngineHost.AddResource("ShaderInfos/Paint", info);
            ShaderInfo.Refresh();
            // The cast throws InvalidCastException if _Size is another kind of property. Set
            // writes 12, and the print compares Get with GetFloat on the same material.
            var brush = (ShaderInfo.FloatProperty)ShaderInfo.Find("Custom/Paint")["_Size"];
            var mat = new Material(Shader.Find("Custom/Paint"));
            brush.Set(mat, 12f);
            Console.WriteLine("shader info: " + string.Join(", ", ShaderInfo.Find("Custom/Paint").Select(p => p.name + ":" + p.context))
                + "; _Size 12 clamped to " + brush.Get(mat) + ", set to 12 reads " + mat.GetFloat("_Size"));

            var dir = Path.Combine(Application.persistentDataPath, "files", "a", "b.txt");
            // dir holds the path of b.txt, and WriteAllText needs files/a to exist, which
            // EnsureDir is called for first.
            FileUtils.EnsureDir(dir);
            File.WriteAllText(dir, "hello");
            FileUtils.SplitPath(dir, out string d, out string f, out string ext);
            // RelativePath makes the printed folder relative to persistentDataPath.
            Console.WriteLine("file: " + f + ext + " in " + FileUtils.RelativePath(Application.persistentDataPath, d) + " reads '" + File.ReadAllText(dir) + "'");

            Console.WriteLine("platform: " + PlatformUtils.ScreenResolutionX + "x" + PlatformUtils.ScreenResolutionY + ", " + PlatformUtils.PixelsPerCm.ToString("F1") + " px/cm");

            var line = "a" + TextWithFields.MakeMeta(TextWithFields.TAG_COLOR + "3") + "b";
            // The line is "a", one meta field made from TAG_COLOR and 3, then "b". ParseElements
            // runs twice: once to count, once to take the second element's metadata.
            Console.WriteLine("text elements: " + TextWithFields.ParseElements(line).Count() + ", tag of the second: " + TextWithFields.GetMetaData(TextWithFields.ParseElements(line).ElementAt(1)));

            var file = Path.Combine(Application.persistentDataPath, "settings.json");
            new Settings { volume = 0.5f, name = "kid" }.SaveToFile(file);
            var loaded = Settings.CreateFromFile(file);
            Console.WriteLine("json data: saved and loaded back volume " + loaded.volume + ", name " + loaded.name
                + "; a missing file gives " + (Settings.CreateFromFile(file + ".none") == null ? "null" : "data"));
            // settings.json is overwritten with the icon config only after the settings were read
            // back from it.
            File.WriteAllText(file, "{\"itemsList\":[{\"fileName\":\"icon\",\"itemsSize\":{\"width\":64,\"height\":32}}]}");
            var icons = AlvitroLoader.LoadEnterIconConfigWWW(file);
            Console.WriteLine("icon config: " + icons.itemsList[0].fileName + " " + icons.itemsList[0].itemsSize.width + "x" + icons.itemsList[0].itemsSize.height
                + ", path " + AlvitroLoader.GetStreamingAssetFilePath("ui", "icons", "json").Replace(Application.streamingAssetsPath, "<streaming>"));
            Console.WriteLine("bundle: " + BundleInfoBindings.bundleIdentifier + ", " + BundleInfoBindings.bundleProductName
                + "; " + SystemLanguage.Belarusian + " is " + SystemLanguage.Belarusian.ToCyreDorUILang().ToNameLocalization());
            float started = Time.time;
            // started is taken before the 0.5 s callback is scheduled. The one-second wait lets
            // the callback print its measured delay within this section.
            MgCoroutineHelper.StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.5f, () => Console.WriteLine("callback after " + (Time.time - started).ToString("F2") + " s")));
            EngineHost.Seconds(1f);
        }

        [Serializable]
        class Settings : MgBaseJSONData<Settings>
        {
            /// <summary>
            /// These public fields are what SaveToFile writes and CreateFromFile reads back.
            /// </summary>
            public float volume;
            public string name;
        }

        /// <summary>
        /// There are two property entries, _Color and _Size, each with name, value, valueType and
        /// context, and _Size also has a meta value. Library prints each name with its context.
        /// </summary>
        const string ShaderInfoJson = "{\"shader_name\":\"Custom/Paint\",\"prop_infos\":["
            + "{\"name\":\"_Color\",\"value\":\"1,1,1,1\",\"valueType\":3,\"context\":8},"
            + "{\"name\":\"_Size\",\"value\":\"4\",\"meta\":\"1,10\",\"valueType\":0,\"context\":5}]}";
    }
}
