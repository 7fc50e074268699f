// The gallery on the main scene as the example builds it: packs, locks, neighbours and
// opening a picture, which MiniGameRunner turns into the drawing screen.
using System.Linq;
using AlvitroSDK;
using Example;
using UnityEngine;
using Xunit;
using static Example.Scenes;

namespace Tests
{
    public class GalleryTests
    {
        public GalleryTests()
        {
            // global_vars is static and is cleared so each test starts with no scenario values.
            ScenarioPlayer.global_vars.Clear();
            Register();
            StartToMain();
            EngineHost.Frames(10);
        }

        static void Tab(int pack)
        {
            // Pack tabs sit 300 apart at y = 150: pack 0 at x = -150, pack 1 at x = 150.
            TapAt(pack * 300 - 150, 150);
            EngineHost.Seconds(1.5f);
        }

        [Fact]
        public void FreePictureOpensTheDrawingScreen()
        {
            // GalleryBoxes lists each box as pack_index, marking the centred box with * and locked
            // boxes with "locked".
            Assert.Equal("1_0 locked, 1_1 locked, 1_2 locked, 0_0*, 0_1, 0_2", GalleryBoxes());
            TapAt(0, 0);
            // The tap starts opening the item at once; after 7 seconds the gallery is gone and the
            // first free picture is on the drawing screen.
            Assert.True(MiniGalleryController.isRunningItem);
            EngineHost.Seconds(7f);
            Assert.Null(GameObject.Find("gallery"));
            Assert.Equal("Picture0_0", DrawnPicture().name);
            Assert.True(GameObject.Find("AnimDrawGUI_New").activeInHierarchy);
        }

        [Fact]
        public void LockedPictureOpensOnlyForPremium()
        {
            Tab(1);
            Assert.Equal("0_0, 0_1, 0_2, 1_0* locked, 1_1 locked, 1_2 locked", GalleryBoxes());
            TapAt(0, 0);
            EngineHost.Seconds(4f);
            // A locked picture starts nothing for a non-premium account, and the gallery stays.
            Assert.False(MiniGalleryController.isRunningItem);
            Assert.NotNull(GameObject.Find("gallery"));

            AlvitroHelper.IsPremiumAccount = true;
            try
            {
                // Auth announces the premium change, so the gallery drops its locks within a
                // frame.
                AlvitroHelper.Auth();
                EngineHost.Frame();
                Assert.DoesNotContain("locked", GalleryBoxes());
                TapAt(0, 0);
                EngineHost.Seconds(7f);
                Assert.Equal("Picture1_0", DrawnPicture().name);
            }
            finally
            {
                // The premium flag is static, so it is reset in finally whatever the asserts do.
                AlvitroHelper.IsPremiumAccount = false;
            }
        }

        [Fact]
        public void GalleryLeftBehindNoLongerHearsSignIns()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(Main);
            EngineHost.Frames(2);
            // The private static AuthEvent is read by reflection to count its handlers.
            var auth = (System.Delegate)typeof(AlvitroHelper).GetField("AuthEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // After reloading Main exactly one handler belongs to a MiniGalleryController, so the
            // one left behind unsubscribed.
            Assert.Single(auth.GetInvocationList(), h => h.Target is MiniGalleryController);
        }

        [Fact]
        public void NeighbourTapSlidesAndWrapsPastTheLastPack()
        {
            Tab(1);
            // (480, 0) is the right neighbour; two taps from 1_0 move to 1_2.
            TapAt(480, 0);
            EngineHost.Seconds(1f);
            TapAt(480, 0);
            EngineHost.Seconds(1f);
            Assert.StartsWith("1_2*", GalleryBoxes().Split(", ").Single(box => box.Contains("*")));
            TapAt(480, 0);
            EngineHost.Seconds(1f);
            // A third tap wraps past the last pack back to 0_0, with still six boxes in all.
            Assert.Contains("0_0*", GalleryBoxes());
            Assert.Equal(6, GalleryBoxes().Split(", ").Length);
        }

        [Fact]
        public void TapWhileAViewIsOpenDoesNothing()
        {
            TapAt(-400, -300);
            SwipeDownTwoFingers();
            // The tap and swipe leave a UI view open.
            Assert.True(AppState.instance.isShowUIView);
            TapAt(0, 0);
            Tab(1);
            Assert.False(MiniGalleryController.isRunningItem);
            // While the view is open neither a box tap nor a pack tab does anything: no item runs
            // and 0_0 stays centred.
            Assert.Contains("0_0*", GalleryBoxes());
        }
    }
}
