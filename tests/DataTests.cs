// JSON data saved and loaded back, the icon config and file helpers, bundle info, the
// extension and coroutine helpers; and the start through the SDK's scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        /// <summary>
        /// The test type derives from MgBaseJSONData&lt;Settings&gt;, so the static CreateFromFile
        /// and CreateFromString return Settings; the three fields are what the JSON round trips
        /// check.
        /// </summary>
        [Serializable]
        public class Settings : MgBaseJSONData<Settings>
        {
            public float volume = 1f;
            public string name;
            public int[] levels;
        }

        /// <summary>
        /// xUnit creates a new instance for every test, so this registration runs before each one.
        /// </summary>
        public DataTests()
        {
            Scenes.Register();
        }

        [Fact]
        public void JsonDataSavesAndLoadsBack()
        {
            var file = Path.Combine(Application.persistentDataPath, "settings.json");
            Assert.True(new Settings { volume = 0.5f, name = "kid", levels = new[] { 1, 2 } }.SaveToFile(file));
            var loaded = Settings.CreateFromFile(file);
            Assert.Equal((0.5f, "kid"), (loaded.volume, loaded.name));
            Assert.Equal(new[] { 1, 2 }, loaded.levels);

            // LoadFromString changes only the keys present in the JSON: volume becomes 0.25 while
            // name keeps "kept", and that state must survive SaveToString followed by
            // CreateFromString.
            var partial = new Settings { name = "kept" };
            Assert.True(partial.LoadFromString("{\"volume\":0.25}"));
            Assert.Equal((0.25f, "kept"), (partial.volume, partial.name));
            Assert.Equal(0.25f, Settings.CreateFromString(partial.SaveToString()).volume);
        }

        [Fact]
        public void BadJsonDataIsRefusedWithoutThrowing()
        {
            // A missing file, truncated JSON and a save into a missing directory must all give
            // null or false instead of an exception, and at least one of them must leave an entry
            // in EngineHost.Errors.
            Assert.Null(Settings.CreateFromFile(Path.Combine(Application.persistentDataPath, "none.json")));
            Assert.Null(Settings.CreateFromString("{volume:"));
            Assert.False(new Settings().LoadFromString("[1,"));
            Assert.False(new Settings().SaveToFile(Path.Combine(Application.persistentDataPath, "no", "dir", "x.json")));
            Assert.NotEmpty(EngineHost.Errors);
        }

        [Fact]
        public void IconConfigLoadsFromItsFile()
        {
            // With an empty folder the path is streamingAssetsPath plus "/icons.json", with no
            // doubled slash; with folder "ui" the folder sits between them.
            var file = AlvitroLoader.GetStreamingAssetFilePath("", "icons", "json");
            Assert.Equal(Application.streamingAssetsPath + "/icons.json", file);
            Assert.Equal(Application.streamingAssetsPath + "/ui/icons.json", AlvitroLoader.GetStreamingAssetFilePath("ui", "icons", "json", false));
            file = Path.Combine(Application.persistentDataPath, "icons.json");
            File.WriteAllText(file, "{\"itemsList\":[{\"fileName\":\"shop\",\"filePath\":{\"android\":\"a/shop\"},\"itemsLocation\":{\"x\":10,\"y\":20}}]}");
            var config = AlvitroLoader.LoadEnterIconConfigWWW(file);
            Assert.Equal(("shop", "a/shop", 20), (config.itemsList[0].fileName, config.itemsList[0].filePath.android, config.itemsList[0].itemsLocation.y));

            // An icon image smaller than the icon size still becomes the button's sprite.
            var icon = Path.Combine(Application.persistentDataPath, "shop.png");
            // A new 16x16 texture has all-zero pixels, so this writes a fully transparent PNG to
            // load through a file URL.
            File.WriteAllBytes(icon, new Texture2D(16, 16).EncodeToPNG());
            var image = new GameObject("Shop").AddComponent<UnityEngine.UI.Image>();
            image.StartCoroutine(AlvitroLoader.LoadSDKButtonIcon("file://" + icon, image.gameObject));
            // The coroutine gets two frames before the sprite is checked.
            EngineHost.Frames(2);
            Assert.NotNull(image.sprite);
        }

        [Fact]
        public void BundleInfoAndExtensions()
        {
            Assert.Equal(Application.productName + " " + Application.version, BundleInfoBindings.bundleProductName);
            Assert.Equal(CyreDorPlatform.android, RuntimePlatform.Android.ToCyreDorPlatform());
            // Belarusian maps to ru, Thai to none, and none gives "uni" as its code.
            Assert.Equal(CyreDorUILang.ru, SystemLanguage.Belarusian.ToCyreDorUILang());
            Assert.Equal(CyreDorUILang.none, SystemLanguage.Thai.ToCyreDorUILang());
            Assert.Equal("pt_BR", CyreDorUILang.ptBR.ToNameLocalization());
            Assert.Equal("uni", CyreDorUILang.none.ToISO639_1());
            Assert.Equal(CyreDorStore.google, CyreDorStore.std.AutoDetect());
            // "x" is not a CyreDorUILang name, so the given fallback de comes back.
            Assert.Equal(CyreDorUILang.de, "x".ConvertToEnum(CyreDorUILang.de));
            // Input is yyyy.MM.dd HH:mm:ss.fff read as UTC, so ".010" is 10 ms.
            Assert.Equal(new DateTimeOffset(2024, 5, 6, 7, 8, 9, 10, TimeSpan.Zero), "2024.05.06 07:08:09.010".ToUtcDateTime());

            var dict = new Dictionary<string, int>();
            // SafeGet returns the default 3 for the absent "a". After SafeSet, SafeGetByDefKey
            // finds no "b" and falls back to the value under "a", which is 4.
            Assert.Equal(3, dict.SafeGet("a", 3));
            dict.SafeSet("a", 4);
            Assert.Equal(4, dict.SafeGetByDefKey("b", "a"));

            var root = new GameObject("Canvas");
            var panel = new GameObject("Panel");
            panel.transform.SetParent(root.transform);
            var button = new GameObject("Btn");
            button.transform.SetParent(panel.transform);
            // The button is deactivated first, so FindChild must still reach inactive descendants,
            // and GetFullName joins the names from the root with '/'.
            button.SetActive(false);
            Assert.Same(button, root.FindChild("Btn"));
            Assert.Equal("Canvas/Panel/Btn", button.GetFullName());
            Assert.Same(root, button.GetRootInstance());
            Assert.Null(root.FindChild("None"));
        }

        [Fact]
        public void CoroutineHelperCallsBackAfterItsWait()
        {
            EngineHost.Boot();
            var calls = new List<float>();
            // The integer wait of 3 finishes within the first 0.4 s, so the single entry then is
            // its frame count. The 0.5 s wait adds the second entry by 0.6 s, stamped between 0.5
            // and 0.52.
            MgCoroutineHelper.StartCoroutine(MgCoroutineHelper.WaitThenCallback(0.5f, () => calls.Add(Time.time)));
            MgCoroutineHelper.StartCoroutine(MgCoroutineHelper.WaitThenCallback(3, () => calls.Add(Time.frameCount)));
            EngineHost.Seconds(0.4f);
            Assert.Single(calls);
            EngineHost.Seconds(0.2f);
            Assert.Equal(2, calls.Count);
            Assert.InRange(calls[1], 0.5f, 0.52f);
        }
    }
}
