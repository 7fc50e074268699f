// Scenarios run their commands in order, and the start goes from the splash through
// the logo scenario to the main scene.
using System.Collections.Generic;
using System.Globalization;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Example.Scenes;

namespace Tests
{
    public class ScenarioTests
    {
        /// <summary>
        /// Each loaded scene is recorded as "name@frame", in load order.
        /// </summary>
        readonly List<string> loaded = new List<string>();

        public ScenarioTests()
        {
            // Invariant culture keeps '.' as the decimal point in variable values; one test
            // switches to a comma locale and then restores it.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The variables are static and survive between tests, so they are emptied before each
            // test to stop an earlier value leaking in.
            ScenarioPlayer.global_vars.Clear();
            Register();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name + "@" + Time.frameCount);
        }

        /// <summary>
        /// Returns null for a variable that was never set, which some assertions expect.
        /// </summary>
        static string Var(string name) => ScenarioPlayer.global_vars.TryGetValue(name, out var v) ? v : null;

        /// <summary>
        /// Every test advances the engine after Play before checking anything.
        /// </summary>
        static ScenarioPlayer Play(params ScenarioEntry[] lines)
        {
            var player = new GameObject("Scenario").AddComponent<ScenarioPlayer>();
            player.scenario = Scenario("test", lines);
            return player;
        }

        [Fact]
        public void ScenarioRunsItsCommandsInOrderAndBroadcastsItsEnd()
        {
            StartToMain();
            int ends = 0;
            Messenger.AddListener("Scenario_End", () => ends++);
            var target = new GameObject("Target");
            // At 0.3 s only the first line has run and the player is still inside "wait 0.5"; by
            // 0.6 s the nested body has run 3 times from an unset [n], which yields "3", and the
            // target has been switched off.
            Play(Line("[a] := 1"),
                 Line("wait 0.5"),
                 Line("[a] := 2"),
                 Line("nested 3", Line("[n] := [n] + 1")),
                 Line("setactive 0", target),
                 Line("end"));
            EngineHost.Seconds(0.3f);
            Assert.Equal("1", Var("[a]"));
            Assert.True(target.activeSelf);
            Assert.Equal(0, ends);
            EngineHost.Seconds(0.3f);
            Assert.Equal(("2", "3"), (Var("[a]"), Var("[n]")));
            Assert.False(target.activeSelf);
            // The "end" line broadcasts Scenario_End exactly once.
            Assert.Equal(1, ends);
        }

        [Fact]
        public void BlocksLoopByTheirCountAndThreadsOutliveThem()
        {
            StartToMain();
            // "nested 0" still runs its body once. The ticker thread loops forever, stepping
            // [tick] every 0.1 s, while the main line sets [done] after 0.35 s.
            var player = Play(Line("nested 0", Line("[once] := [once] + 1")),
                 Line("nested thread=ticker", Line("nested -1", Line("[tick] := [tick] + 1"), Line("wait 0.1"))),
                 Line("wait 0.35"),
                 Line("[done] := 1"),
                 Line("wait 0 ^"),
                 Line("[after] := 1"));
            EngineHost.Seconds(0.5f);
            // [after] stays unset, so the main line does not get past "wait 0 ^" while the ticker
            // runs.
            Assert.Equal(("1", "1", null), (Var("[once]"), Var("[done]"), Var("[after]")));
            int ticks = int.Parse(Var("[tick]"));
            // 0.5 s at one tick per 0.1 s gives about 5 ticks; the range allows for frame timing.
            Assert.InRange(ticks, 4, 6);
            EngineHost.Seconds(0.5f);
            Assert.True(int.Parse(Var("[tick]")) >= ticks + 4);
            Assert.Single(player.threads);

            // Disabling the player must freeze its threads, so [tick] stops changing.
            player.enabled = false;
            ticks = int.Parse(Var("[tick]"));
            EngineHost.Seconds(0.5f);
            Assert.Equal(ticks, int.Parse(Var("[tick]")));
        }

        [Fact]
        public void EmptyBlocksFinishSoTheLinesAfterThemRun()
        {
            StartToMain();
            // Blocks and commands with no body, and unknown names, must all finish within one
            // frame so that [after] is set.
            Play(Line("nested"), Line("if 1"), Line("macro none"), Line("none"), Line("[after] := 1"));
            EngineHost.Frame();
            Assert.Equal("1", Var("[after]"));
        }

        [Fact]
        public void NumbersKeepTheirPointOnACommaLocale()
        {
            StartToMain();
            // A one-second mono clip at 44100 Hz, handed to the "sound" line.
            var beep = AudioClip.Create("Beep", 44100, 1, 44100, false);
            // The de-DE locale writes decimals with a comma, yet the values must still be stored
            // as "1.5" and "2.5" and still compare equal to 1.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Half a second after the synced sound starts, [SoundSyncTime] must be above 0.4
                // for [synced] to be set.
                Play(Line("nested thread=check", Line("wait 0.5"), Line("if [SoundSyncTime] > 0.4", Line("[synced] := 1"))),
                     Line("[half] := 3 / 2"),
                     Line("[x] := 2.5"),
                     Line("if [half] = 1.5", Line("[exact] := 1")),
                     Line("sound Beep sync=1", beep));
                EngineHost.Seconds(0.6f);
                Assert.Equal(("1.5", "2.5", "1", "1"), (Var("[half]"), Var("[x]"), Var("[exact]"), Var("[synced]")));
            }
            finally
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        [Fact]
        public void DrawStartsOnItsFirstShownPictureAndGivesItsSettingsBack()
        {
            StartToMain();
            // The marker scale is saved first so the test can check that drawing hands it back
            // unchanged.
            var settings = GameObject.Find("GUI").transform.Find("ContourAnalyzisSettings").gameObject;
            settings.SetActive(true);
            var cas = settings.GetComponent<ContourAnalyzisSettings>();
            float scale = cas.MarkerScale;
            var hidden = Picture("Hidden", 64);
            hidden.transform.position = new Vector3(-200, 0, 0);
            hidden.SetActive(false);
            var shown = Picture("Shown", 64);
            shown.transform.position = new Vector3(200, 0, 0);
            // The first picture is inactive, so drawing must begin on the shown one at x = 200,
            // where the emulated mouse is expected.
            Play(Line("draw 2 begin", hidden, Line("", shown)), Line("draw 2 begin", hidden, Line("", shown)), Line("draw end"));
            EngineHost.Frame();
            Assert.Equal(200f, MouseEmulator.Instance.GetPos().x, 1);
            Assert.Equal(scale, cas.MarkerScale);

            // Auto mode must also restore the marker scale, let the next line run, and leave the
            // draw stage unable to advance.
            Play(Line("draw 2 auto", shown), Line("draw auto"), Line("[auto] := 1"));
            EngineHost.Frames(2);
            Assert.Equal((scale, "1"), (cas.MarkerScale, Var("[auto]")));
            Assert.False(ScenarioStages.Stage_Draw.NextIsPossible);
        }

        [Fact]
        public void EachScenarioStartsAtTheNormalTimeScale()
        {
            StartToMain();
            Play(Line("timescale 0.5"));
            EngineHost.Frame();
            Assert.Equal(0.5f, Time.timeScale);
            // A new scenario resets the 0.5 time scale left by the previous one back to 1.
            Play(Line("wait 1"));
            EngineHost.Frame();
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void StartRunsTheLogoScenarioIntoTheMainScene()
        {
            // For the first 2 frames no logo exists and time is frozen; 2 frames later the logo
            // appears and time runs normally.
            EngineHost.Boot();
            EngineHost.Frames(2);
            Assert.Null(GameObject.Find("Logo"));
            Assert.Equal(0f, Time.timeScale);
            EngineHost.Frames(2);
            Assert.NotNull(GameObject.Find("Logo"));
            Assert.Equal(1f, Time.timeScale);

            // A tap this early changes nothing within 30 frames: the logo scene stays active until
            // the scenario reaches Main.
            EngineHost.Tap(ScreenPoint(Vector2.zero));
            EngineHost.Frames(30);
            Assert.Equal(Logo, SceneManager.GetActiveScene().name);
            EngineHost.Seconds(2f);
            Assert.Equal(Main, SceneManager.GetActiveScene().name);
            // The frame suffix is stripped, so only the order of the scene names is compared.
            Assert.Equal(new[] { Logo, "AlvitroInit", Logo, Main }, loaded.ConvertAll(l => l.Split('@')[0]));
            Assert.Equal("2", Var("[beat]"));
        }

        [Fact]
        public void TapAfterTheFirstSecondLeadsOnOnceWithoutWaitingForTheScenario()
        {
            int ends = 0;
            Messenger.AddListener("Scenario_End", () => ends++);
            EngineHost.Boot();
            // The two taps come after the first second; Main opens within 20 frames, and no
            // Scenario_End is broadcast.
            EngineHost.Seconds(1.1f);
            EngineHost.Tap(ScreenPoint(Vector2.zero));
            EngineHost.Tap(ScreenPoint(Vector2.zero));
            EngineHost.Frames(20);
            Assert.Equal(Main, SceneManager.GetActiveScene().name);
            Assert.Equal(0, ends);
            EngineHost.Seconds(1f);
            // Despite the two taps, Main is loaded only once.
            Assert.Single(loaded.FindAll(l => l.StartsWith(Main)));
        }

        [Fact]
        public void LongPauseRestartsAndMusicWaitsForItsScene()
        {
            StartToMain();
            var music = GameObject.Find("Music").GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            // A 10 s pause keeps Main and its music; a 31 s pause goes back to the logo and stops
            // the music.
            EngineHost.PauseApp(10f);
            EngineHost.Frames(2);
            Assert.Equal(Main, SceneManager.GetActiveScene().name);
            Assert.True(music.isPlaying);
            EngineHost.PauseApp(31f);
            EngineHost.Frames(2);
            Assert.Equal(Logo, SceneManager.GetActiveScene().name);
            Assert.False(music.isPlaying);
            // The logo scene's own copy of the app's state went with its music.
            Assert.Single(Object.FindObjectsOfType<RestartFonAudio>());
            EngineHost.Seconds(3f);
            Assert.Equal(Main, SceneManager.GetActiveScene().name);
            // The music starts again one frame after Main is back, not while the logo scene is
            // active.
            EngineHost.Frame();
            Assert.True(music.isPlaying);
        }
    }
}
