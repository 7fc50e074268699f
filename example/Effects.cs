// The effects and debug tools as a scene would hold them, built into the main scene; shared with
// the tests.
using System;
using AlvitroSDK;
using Beldero.Anim;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Build only creates and wires objects. Run calls Build, lets frames pass, then finds each
    /// object again by the name Build gave it and prints what its components made of it. A name
    /// changed in Build must change in Run too, because GameObject.Find returns null and the next
    /// member access throws.
    /// </summary>
    public static class Effects
    {
        /// <summary>
        /// Adds to the loaded scene: a glow around a star, a leaf casting its shadow on a plane, a
        /// ball walking a two-curve spline, an arm reset by an animation event, a chest whose lid
        /// a tap opens, a mesh tool, the debug panel, the keys tool and the messenger helper.
        /// </summary>
        public static void Build()
        {
            // The holder sits at (-300, 200), the point passed to Quad for the star. SetParent
            // with one argument keeps the world position, so the star stays where Quad put it.
            var glow = new GameObject("Glow");
            glow.transform.position = new Vector3(-300, 200, 0);
            Scenes.Quad("Star", new Vector2(-300, 200), 100).transform.SetParent(glow.transform);
            var glow2d = glow.AddComponent<Glow2DObject>();
            // These fields are set after AddComponent on an active object, so the component's
            // Awake has already run. Only what it reads later, in Start or updates, sees them.
            glow2d.sizeMode = Glow2DObject.SizeMode.FitChildren;
            glow2d.GlowColor = new Color(1, 0.8f, 0.2f);
            glow2d.GlowShader = Shader.Find("Glow2D/Glow");
            glow2d.blurSize = 2;
            glow2d.blurIterations = 1;

            new GameObject("ShadowPlane").AddComponent<Shadow2DPlane>().transform.position = new Vector3(0, 0, 5);
            Scenes.Quad("Leaf", new Vector2(100, 50), 80).AddComponent<Shadow2DCaster>();

            var spline = new GameObject("Path").AddComponent<BezierSpline>();
            // Seven points form two cubic curves that share (-200, -100): points 0 to 3 and points
            // 3 to 6. Its neighbours (-200, 0) and (-200, -200) lie on one line through it, 100
            // away on each side.
            spline.points = new[] { new Vector3(-400, -100), new Vector3(-400, 0), new Vector3(-200, 0), new Vector3(-200, -100),
                new Vector3(-200, -200), new Vector3(0, -200), new Vector3(0, -100) };
            var walker = new GameObject("Ball").AddComponent<SplineSpeedWalker>();
            walker.spline = spline;
            walker.sharedSpeed = 10;
            walker.sharedScale = 1;
            walker.specialSettings = new[] { new WalkerCurveData(1, 20, 2) };
            walker.autoStart = true;

            var arm = new GameObject("Arm");
            // Rig is a child of Arm. Run sends ResetController to Rig and reads Arm's transform at
            // once, since SendMessage calls the method synchronously.
            new GameObject("Rig").AddComponent<ControllerReseter>().transform.SetParent(arm.transform);

            var lid = new GameObject("Lid");
            var open = new AnimationClip { name = "Open", length = 0.5f };
            lid.AddComponent<Animation>().AddClip(open, open.name);
            // Its Awake reads the clip, which a scene sets first.
            var chest = Scenes.Quad("Chest", new Vector2(400, -100), 80);
            // AddComponent on an inactive object delays Awake until activation, so animClip,
            // playGameObject and closeUIView are all assigned before SetActive(true) runs
            // RunClip's Awake.
            chest.SetActive(false);
            var clip = chest.AddComponent<RunClip>();
            clip.animClip = open;
            clip.playGameObject = lid;
            clip.closeUIView = new GameObject("ChestView");
            clip.closeUIView.AddComponent<CloseUIView>();
            chest.SetActive(true);

            var tool = Scenes.Quad("Mesh", new Vector2(400, 100), 40).AddComponent<RazborMesha>();
            tool.HighlightIndex = 3;
            tool.gameObject.AddComponent<MgGameObjectUid>();

            // The debug tools get every reference here: a toggle button, a panel holding the state
            // Text, and two labelled auth buttons, all parented under DebugTools.
            var debug = new GameObject("DebugTools").AddComponent<DebugTools>();
            debug.DebugToolsButton = new GameObject("DebugButton").AddComponent<Button>();
            debug.DebugToolsPanel = new GameObject("DebugPanel");
            // The panel starts inactive, so activeSelf after the toggle's onClick in Run shows
            // whether that press opened it.
            debug.DebugToolsPanel.SetActive(false);
            debug.CurrentState = debug.DebugToolsPanel.AddComponent<Text>();
            debug.AuthReturnButton = LabelledButton("AuthReturn", debug.gameObject);
            debug.AuthChangeButton = LabelledButton("AuthChange", debug.gameObject);
            debug.DebugToolsButton.transform.SetParent(debug.transform);
            debug.DebugToolsPanel.transform.SetParent(debug.transform);

            new GameObject("Keys").AddComponent<Delete_Keys>();
            new GameObject("MessengerHelper").AddComponent<MessengerHelper>();
            new GameObject("CAS").AddComponent<CAS_Supporter>();
        }

        /// <summary>
        /// Creates a Button named name under parent, with a child Label that holds a Text. Label
        /// below relies on that child, since the button has no Text of its own.
        /// </summary>
        static Button LabelledButton(string name, GameObject parent)
        {
            var button = new GameObject(name).AddComponent<Button>();
            button.transform.SetParent(parent.transform);
            new GameObject("Label").AddComponent<Text>().transform.SetParent(button.transform);
            return button;
        }

        /// <summary>
        /// GetComponentInChildren checks the button and then its children, active ones only by
        /// default.
        /// </summary>
        static string Label(Button button) => button.GetComponentInChildren<Text>().text;

        /// <summary>
        /// Builds them into the main scene and prints what each set, then the debug tools, a scene
        /// change to the drawing screen and the frame animation of its picture.
        /// </summary>
        public static void Run()
        {
            // Two frames let the new components start and update before anything is read. Build
            // makes no RenderCamera child under Glow, yet Run looks one up below.
            Build();
            EngineHost.Frames(2);
            Console.WriteLine("-- effects");

            var glow = GameObject.Find("Glow");
            // Transform.Find matches a direct child by name and returns null if there is none, and
            // GetComponent on that null throws.
            var glowCam = glow.transform.Find("RenderCamera").GetComponent<Camera>();
            var glowMesh = glow.GetComponent<MeshFilter>().sharedMesh;
            Console.WriteLine("glow: camera ortho size " + glowCam.orthographicSize + ", texture " + glowCam.targetTexture.width + "x" + glowCam.targetTexture.height
                + ", quad " + glowMesh.vertices[0] + " to " + glowMesh.vertices[2] + ", colour " + glow.GetComponent<MeshRenderer>().sharedMaterial.color
                + ", blur " + glowCam.GetComponent<Glow2DCameraEffect>().blurSize);

            var plane = GameObject.Find("ShadowPlane").GetComponent<Shadow2DPlane>();
            var leaf = GameObject.Find("Leaf");
            var planeMat = plane.GetComponent<MeshRenderer>().sharedMaterial;
            Console.WriteLine("shadow: plane camera " + plane.cam.enabled + ", depth " + plane.cam.depth + ", ortho size " + plane.cam.orthographicSize
                + ", texture " + planeMat.mainTexture.width + "x" + planeMat.mainTexture.height + ", colour " + planeMat.color
                + ", casters " + plane.Casters.Count + ", leaf back at " + leaf.transform.position);

            var ball = GameObject.Find("Ball").transform;
            Console.Write("walker:");
            // There are four samples 15 frames apart, then 60 more frames, so the end reading
            // comes 120 frames after the first.
            for (int i = 0; i < 4; i++) { Console.Write(" " + ball.position + " x" + ball.localScale.x.ToString("F2")); EngineHost.Frames(15); }
            EngineHost.Frames(60);
            Console.WriteLine(", end " + ball.position + " x" + ball.localScale.x.ToString("F2"));

            var arm = GameObject.Find("Arm").transform;
            arm.Find("Rig").SendMessage("ResetController", "Arm:p=1,2,3;s=2,2,2;");
            Console.WriteLine("arm reset: position " + arm.localPosition + ", scale " + arm.localScale);

            var lid = GameObject.Find("Lid").GetComponent<Animation>();
            Scenes.TapAt(400, -100);
            Console.Write("chest tapped: lid speed " + lid["Open"].speed);
            Scenes.TapAt(400, -100);
            Console.WriteLine(", again: lid speed " + lid["Open"].speed);

            var tool = GameObject.Find("Mesh").GetComponent<RazborMesha>();
            tool.SendMessage("StartRazbor");
            tool.SendMessage("LineGradient");
            var colors = tool.GetComponent<MeshFilter>().sharedMesh.colors;
            // tria holds three indices per triangle, so Length / 3 counts triangles: 6 indices
            // give 2. Reading colors[0] and colors[1] needs at least two vertex colours.
            Console.WriteLine("mesh tool: " + tool.vert.Length + " vertices, " + tool.tria.Length / 3 + " triangles, colours " + colors[0] + " to " + colors[1]
                + ", uid " + tool.GetComponent<MgGameObjectUid>().uid.Length + " chars");

            Console.WriteLine("-- debug tools");
            var debug = UnityEngine.Object.FindObjectOfType<DebugTools>();
            // onClick.Invoke runs the listeners directly, with no pointer input or frame in
            // between, so the text read right after shows their effect.
            debug.DebugToolsButton.onClick.Invoke();
            Console.Write("panel " + debug.DebugToolsPanel.activeSelf + ": '" + debug.CurrentState.text + "', '" + Label(debug.AuthChangeButton) + "'");
            debug.AuthReturnButton.onClick.Invoke();
            debug.AuthChangeButton.onClick.Invoke();
            Console.WriteLine("; auth return and change pressed: '" + debug.CurrentState.text + "', '" + Label(debug.AuthReturnButton) + "', premium " + AlvitroHelper.IsPremiumAccount);

            // Two keys are set first, so the HasKey checks after go show which of them the Keys
            // object removed.
            PlayerPrefs.SetInt("Drawing_1", 3);
            PlayerPrefs.SetString("lang", "ru");
            GameObject.Find("Keys").SendMessage("go");
            Console.WriteLine("keys cleared: Drawing_1 " + PlayerPrefs.HasKey("Drawing_1") + ", lang " + PlayerPrefs.HasKey("lang"));

            // SceneManager.LoadScene finishes on a later frame, hence the two frames before the
            // message names are read again.
            Console.WriteLine("messenger: " + string.Join(",", Messenger.eventTable.Keys));
            SceneManager.LoadScene(Scenes.Drawing);
            EngineHost.Frames(2);
            Console.WriteLine("after the scene change: " + string.Join(",", Messenger.eventTable.Keys));

            var picture = GameObject.Find("Picture");
            var frames = picture.GetComponent<ContourDrawable>().deriv_info.DstFrames;
            // The two white frame materials are in DstFrames before the frame components are added
            // and start during the two frames below.
            foreach (var name in new[] { "Frame0", "Frame1" }) frames.Add(new Material(Shader.Find("Custom/Derivative")) { name = name, color = Color.white });
            picture.AddComponent<BnAnimReplaceTextures>();
            picture.AddComponent<ContourFrameAnim>();
            EngineHost.Frames(2);
            var before = picture.GetComponent<Renderer>().sharedMaterial;
            // Broadcast runs the listeners at once, so sharedMaterial is read straight after.
            // Frame 1 is the second of the added materials; -1 is no index of them.
            Messenger.Broadcast("AE_ReplaceTexture", 1, picture);
            var shown = picture.GetComponent<Renderer>().sharedMaterial;
            Console.Write("frame anim: " + before.name + ", event frame 1: " + shown.name + " " + shown.color);
            Messenger.Broadcast("AE_ReplaceTexture", -1, picture);
            Console.WriteLine(", frame -1: " + picture.GetComponent<Renderer>().sharedMaterial.name);
            // DestroyImmediate removes the helper now rather than at frame end, so the count
            // printed next already reflects its removal.
            UnityEngine.Object.DestroyImmediate(GameObject.Find("MessengerHelper"));
            Console.WriteLine("messenger helper gone: " + Messenger.eventTable.Count + " messages");
        }
    }
}
