// The layout scene opened on two screens, its sprite GUI and the scrolling strip, as
// the example builds them.
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test registers the main scene and the layout, then opens the layout as width, height
    /// and dpi. Two screens are used: 1024x768 at 132 dpi and 2436x1125 at 458 dpi.
    /// </summary>
    public class LayoutTests
    {
        public LayoutTests()
        {
            Scenes.Register();
            Scenes.StartToMain();
            Layout.Register();
        }

        /// <summary>
        /// GameObject.Find returns null for an unknown name, so reading .transform then throws. A
        /// misspelt name fails the test at once.
        /// </summary>
        static Transform T(string name) => GameObject.Find(name).transform;
        static float StripX() => T("Strip").localPosition.x;

        [Fact]
        public void WidgetsFollowTheScreensAspectSizeAndDensity()
        {
            // On 1024x768, UIContainer keeps scale 1, Play and Star get 100, Sparkles' minimum
            // particle size is 0.1 and Banner is about 177.8 wide.
            Layout.Open(1024, 768, 132);
            Assert.Equal((1f, 100f, 100f, 0.1f), (T("UIContainer").localScale.x, T("Play").localScale.x, T("Star").localScale.x, GameObject.Find("Sparkles").GetComponent<ParticleSystemRenderer>().minParticleSize));
            Assert.Equal(177.8f, T("Banner").localScale.x, 1);
            // Menu resizes Home before Home's own turn: Home's scale is halved once, and Menu
            // touches its right edge.
            Assert.Equal((-964f, 708f, 60f), (T("Home").position.x, T("Home").position.y, T("Home").localScale.x));
            Assert.Equal(-874f, T("Menu").position.x);

            // On the wide screen the aspect is about 2.165. That gives UIContainer about 1.210
            // (aspect / 1.79), Banner about 288.7 (200 * aspect / 1.5), and Home's x about
            // -1602.97 (-768 * aspect + 60).
            Layout.Open(2436, 1125, 458);
            float aspect = 2436f / 1125f;
            Assert.Equal(aspect / 1.79f, T("UIContainer").localScale.x, 3);
            Assert.Equal(200 * aspect / 1.5f, T("Banner").localScale.x, 2);
            Assert.Equal(126.8f, T("Play").localScale.x, 1);
            Assert.Equal(126.8f, T("Star").localScale.x, 1);
            Assert.Equal(-768 * aspect + 60, T("Home").position.x, 2);
            Assert.Equal(0.15f, GameObject.Find("Sparkles").GetComponent<ParticleSystemRenderer>().minParticleSize, 3);
            Assert.Equal(50f, T("Sparkles").position.y);
            Assert.Equal(294.3f, GameObject.Find("PictureCamera").GetComponent<Camera>().orthographicSize, 1);
        }

        [Fact]
        public void PictureCameraFitsTheHeightItsViewportLeaves()
        {
            // With the viewport cut to the middle 0.8 of the height, the picture camera's
            // orthographicSize settles at 256 one frame later.
            Layout.Open(1024, 768, 132);
            var picture = GameObject.Find("PictureCamera").GetComponent<Camera>();
            picture.rect = new Rect(0, 0.1f, 1, 0.8f);
            EngineHost.Frame();
            Assert.Equal(256f, picture.orthographicSize, 1);
        }

        [Fact]
        public void NestedRowsLineUpAndMillimetreOffsetsMeasureInMillimetres()
        {
            Layout.Open(1024, 768, 132);
            var row = Scenes.Child(GameObject.Find("SpriteGUI"), new GameObject("Row"), 0).AddComponent<SpriteGUIWidget>();
            (row.NonmeshBounds, row.DistributeAxis, row.DistributeMode) = (new Bounds(Vector3.zero, new Vector3(1000, 100, 0)), SpriteGUIWidget.DistributeAxes.X, SpriteGUIWidget.DistributeModes.Start);
            var a = Scenes.Child(row.gameObject, Scenes.Quad("A", Vector2.zero, 100), 0).AddComponent<SpriteGUIWidget>();
            var b = Scenes.Child(row.gameObject, Scenes.Quad("B", Vector2.zero, 100), 0).AddComponent<SpriteGUIWidget>();
            (b.DistributeAxis, b.DistributeMode) = (SpriteGUIWidget.DistributeAxes.X, SpriteGUIWidget.DistributeModes.Start);
            foreach (var name in new[] { "B1", "B2" }) Scenes.Child(b.gameObject, Scenes.Quad(name, Vector2.zero, 0.25f), 0).AddComponent<SpriteGUIWidget>();
            var badge = Scenes.Child(GameObject.Find("SpriteGUI"), new GameObject("Badge"), 0).AddComponent<SpriteGUIWidget>();
            (badge.AlignmentX, badge.AlignmentUnitsX, badge.AlignmentOffset) = (SpriteGUIWidget.Alignments.Middle, SpriteGUIWidget.CoordinateUnits.Millimeter, new Vector2(10, 0));
            EngineHost.Frames(2);
            Assert.Equal((-450f, -350f, -0.375f), (a.transform.localPosition.x, b.transform.localPosition.x, T("B1").localPosition.x));
            Assert.Equal(Beldero.Utils.PlatformUtils.PixelsPerCm, badge.transform.localPosition.x, 3);
        }

        [Fact]
        public void RootWidgetAtTheSceneRootLaysOutItsTree()
        {
            Layout.Open(1024, 768, 132);
            // SpriteGUI is moved to the scene root to check that it still lays out its tree from
            // there. Star's wobble is disabled so that only NormalizationScale, 50, sets its
            // scale.
            T("SpriteGUI").SetParent(null);
            T("Star").GetComponent<WidgetWobbleReaction>().enabled = false;
            T("Star").GetComponent<SpriteGUIWidget>().NormalizationScale = new Vector2(50, 50);
            EngineHost.Frames(2);
            Assert.Equal(50f, T("Star").localScale.x, 1);
        }

        [Fact]
        public void WidgetWithAMeshColliderIsHitWhereItStands()
        {
            Layout.Open(1024, 768, 132);
            var moon = Scenes.Child(GameObject.Find("SpriteGUI"), new GameObject("Moon"), 0);
            (moon.transform.localPosition, moon.transform.localScale) = (new Vector3(700, -450, 0), new Vector3(100, 100, 1));
            moon.AddComponent<MeshCollider>().sharedMesh = T("Star").GetComponent<MeshFilter>().sharedMesh;
            // Moon reuses Star's mesh in a MeshCollider at (700, -450) with scale 100. With
            // geometry collision, a press at that point reports Moon as the widget under the
            // mouse.
            moon.AddComponent<SpriteGUIWidget>().CollisionMode = SpriteGUIWidget.CollisionModes.Geometry;
            EngineHost.MouseDown(Layout.At(700, -450));
            EngineHost.Frames(2);
            Assert.Equal("Moon", SpriteGUIController.Instance.WidgetUnderMouse?.name);
        }

        [Fact]
        public void StripScrollsBySwipeAndTapsAndTheStarReactsToItsPress()
        {
            Layout.Open(2436, 1125, 458);
            var tapped = new List<(int, int)>();
            Messenger.AddListener<int, int>("mg_uiSPTapActiveItem", (item, zone) => tapped.Add((item, zone)));
            // A four-step swipe from 300 to -100 leaves the strip at -2400 after 60 frames. A tap
            // at 450 then moves it to -1800. A tap at the centre reports item -3 in zone 0 through
            // mg_uiSPTapActiveItem.
            EngineHost.Swipe(Layout.At(300, 0), Layout.At(-100, 0), 4);
            EngineHost.Frames(60);
            Assert.Equal(-2400f, StripX());
            EngineHost.Tap(Layout.At(450, 0));
            EngineHost.Frames(40);
            Assert.Equal(-1800f, StripX());
            EngineHost.Tap(Layout.At(0, 0));
            Assert.Equal(new[] { (-3, 0) }, tapped);

            var gui = SpriteGUIController.Instance;
            var star = T("Star");
            // While pressed, Star is both under the mouse and the clicked widget, and its scale
            // moves away from 126.8. After release both are cleared, the scale returns to 126.8
            // and the strip has not moved from -1800.
            EngineHost.MouseDown(Layout.At(-700, 450));
            EngineHost.Frames(4);
            Assert.Equal(("Star", "Star"), (gui.WidgetUnderMouse?.name, gui.ClickedWidget?.name));
            Assert.NotEqual(126.8f, star.localScale.x, 1);
            EngineHost.MouseUp(Layout.At(-700, 450));
            EngineHost.Frames(40);
            Assert.Null(gui.ClickedWidget);
            Assert.Equal(126.8f, star.localScale.x, 1);
            Assert.Equal(-1800f, StripX());
        }
    }
}
