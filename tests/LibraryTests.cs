// Packing, graphs, graph meshes, strings, rect splitting, shader info, files, platform
// facts and rich text fields, through the library's public calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// These tests build no scene. The host is only reset, so each test starts from clean engine
    /// state.
    /// </summary>
    public class LibraryTests
    {
        public LibraryTests()
        {
            EngineHost.Reset();
        }

        [Fact]
        public void PackerPlacesWithoutOverlapAndRefusesWhenFull()
        {
            var sizes = new[] { new Vector2(10, 4), new Vector2(4, 3), new Vector2(3, 3), new Vector2(2, 5) };
            // Pack returns rectangles in input order with their input sizes. Each must lie inside
            // the reported w by h area and overlap no earlier one.
            var rects = TreeBinPacker.Pack(sizes, out int w, out int h);
            for (int i = 0; i < rects.Length; i++)
            {
                Assert.Equal(sizes[i], rects[i].size);
                Assert.True(rects[i].xMin >= 0 && rects[i].yMin >= 0 && rects[i].xMax <= w && rects[i].yMax <= h);
                for (int j = 0; j < i; j++) Assert.False(rects[i].Overlaps(rects[j]), rects[i] + " overlaps " + rects[j]);
            }
            // Two 10x4 pieces need a height of 8, but only 6 is given, so Pack throws
            // PackerException.
            Assert.Throws<TreeBinPacker.PackerException>(() => TreeBinPacker.Pack(new[] { new Vector2(10, 4), new Vector2(10, 4) }, 10, 6));
        }

        [Fact]
        public void GraphWalksAChainAndFindsItsParts()
        {
            var graph = new SimpleGraph<string>();
            var n = "abcde".Select(c => graph.Add(c.ToString())).ToArray();
            // Links a-b, b-c and c-d form a chain, leaving e alone. StartingNode over a..d gives
            // an end of the chain, and Other(prev) steps forward. The walk reads "abcd", so it
            // starts at a.
            for (int i = 0; i < 3; i++) n[i].AddLink(n[i + 1], true);
            var path = new List<string>();
            for (SimpleGraph<string>.Node prev = null, node = SimpleGraph<string>.StartingNode(n.Take(4)); node != null; )
            {
                path.Add(node.Data);
                var next = node.Other(prev);
                prev = node;
                node = next;
            }
            Assert.Equal("abcd", string.Concat(path));
            // With a predicate that always merges, the linked chain becomes one cluster of 4 and e
            // stays a cluster of 1.
            var parts = graph.ClusterizeData((x, y) => true);
            Assert.Equal(new[] { 4, 1 }, parts.Nodes.Select(p => p.Data.Count).OrderByDescending(c => c));
        }

        [Fact]
        public void ClusterizePutsEachNodeInOneCluster()
        {
            // A triangle A-C-B where only A and B differ, beside a separate triangle D1-D2-D3.
            var graph = new SimpleGraph<string>();
            var a = graph.Add("A"); var c = graph.Add("C"); var b = graph.Add("B");
            var d = new[] { graph.Add("D1"), graph.Add("D2"), graph.Add("D3") };
            a.AddLink(c, true); c.AddLink(b, true); a.AddLink(b, true);
            d[0].AddLink(d[1], true); d[1].AddLink(d[2], true); d[2].AddLink(d[0], true);
            // The predicate refuses only the A-B pair. Even so, all six nodes appear exactly once
            // across the clusters, with none dropped or duplicated.
            var clusters = graph.ClusterizeData((x, y) => !(x == "A" && y == "B" || x == "B" && y == "A"));
            var members = clusters.Nodes.SelectMany(k => k.Data).ToList();
            Assert.Equal(6, members.Count);
            Assert.Equal(6, members.Distinct().Count());
        }

        [Fact]
        public void GraphMeshCountsAQuad()
        {
            // Two triangles sharing edge 1-2 give 4 vertices, 5 edges and 2 triangles. Only edge
            // 1-2 is used by both triangles, which is rank 2. The rank-1 edges form a closed
            // border of 4 edges, with two at each vertex.
            var quad = new[] { 0, 1, 2, 2, 1, 3 };
            var mesh = new GraphMesh(quad);
            Assert.Equal((4, 5, 2), (mesh.vertices.Count, mesh.edges.Count, mesh.triangles.Count));
            Assert.Single(mesh.EdgesOfRank(2));
            var border = GraphMesh.CreateEdgesOfRank(quad, 1);
            Assert.Equal((4, 4), (border.vertices.Count, border.edges.Count));
            Assert.All(border.vertices, v => Assert.Equal(2, v.edges.Count));
        }

        [Fact]
        public void StringsParseAndFormat()
        {
            // SplitBy cuts at the first separator only. Slice(-3, -1) counts from the end of
            // "hello", which is length 5, giving indices 2..4 and so "ll". The receiver of Join is
            // the separator.
            Assert.True("key=value=x".SplitBy("=", out string k, out string v));
            Assert.Equal(("key", "value=x"), (k, v));
            Assert.Equal("ll", "hello".Slice(-3, -1));
            Assert.Equal("a,b,c", ",".Join("a", "b", "c"));
            Assert.Equal(new[] { "one", "two", "three" }, "one\ntwo\r\nthree".SplitLines());
            Assert.Equal(2.5f, StringUtils.ParseFloat("2.5"));
            // ParseInt returns the given fallback, -1, for text that is not a number.
            Assert.Equal(-1, StringUtils.ParseInt("x", -1));
            Assert.True(StringUtils.ParseBool("true"));
            Assert.Equal("2.5", StringUtils.PrintFloat(2.5f));
            // Whitespace is skippable and so produces no tokens. The quoted block's Body holds its
            // text without the quotes.
            var tokens = StringUtils.IterTokens("x = 12 \"a b\"", 0, new[] { new StringUtils.BlockToken("\"", "\"") }, StringUtils.TokenType.Skippable)
                .Select(t => t.type + ":" + t.Body).ToList();
            Assert.Equal(new[] { "Identifier:x", "Symbol:=", "Number:12", "String:a b" }, tokens);
        }

        [Fact]
        public void SplitRectCutsAndGrows()
        {
            // WH cuts at width 30 and height 20. r00 is the 30x20 corner at the origin and r11 is
            // the 70x30 remainder at (30, 20).
            SplitRect.WH(new Rect(0, 0, 100, 50), out Rect r00, out Rect r10, out Rect r01, out Rect r11, 30, 20);
            Assert.Equal(new Rect(0, 0, 30, 20), r00);
            Assert.Equal(new Rect(30, 20, 70, 30), r11);
            var src = new Rect(0, 0, 100, 50);
            // W0 returns the left 25-wide strip and shrinks src through ref to what is left.
            var strip = SplitRect.W0(ref src, 25);
            Assert.Equal((new Rect(0, 0, 25, 50), new Rect(25, 0, 75, 50)), (strip, src));
            Assert.Equal(new Rect(-2, -2, 104, 54), SplitRect.Grow(new Rect(0, 0, 100, 50), 2));
            // Shrink's four values trim x by 1, y by 2, the width by 1 + 3 and the height by 2 +
            // 4, giving 96x44.
            Assert.Equal(new Rect(1, 2, 96, 44), SplitRect.Shrink(new Rect(0, 0, 100, 50), 1, 2, 3, 4));
        }

        [Fact]
        public void ShaderInfoDescribesAndClampsProperties()
        {
            var info = ScriptableObject.CreateInstance<ShaderInfo>();
            // The JSON gives _Size a range of "1,10" with a default of 4, and gives _Mode the
            // Off/On choices. AddResource runs before Refresh so that Find can see the new asset.
            JsonUtility.FromJsonOverwrite("{\"shader_name\":\"Custom/Paint\",\"prop_infos\":["
                + "{\"name\":\"_Size\",\"value\":\"4\",\"meta\":\"1,10\",\"valueType\":0,\"context\":5},"
                + "{\"name\":\"_Mode\",\"value\":\"1\",\"meta\":\"Off,0,On,1\",\"valueType\":0,\"context\":3}]}", info);
            EngineHost.AddResource("ShaderInfos/Paint", info);
            ShaderInfo.Refresh();
            var found = ShaderInfo.Find("Custom/Paint");
            Assert.Equal(new[] { "_Size", "_Mode" }, found.Select(p => p.name));
            var size = (ShaderInfo.FloatProperty)found["_Size"];
            var mat = new Material(Shader.Find("Custom/Paint"));
            // Setting 40 is clamped to the range top of 10, and Reset writes back the default of
            // 4.
            size.Set(mat, 40f);
            Assert.Equal(10f, mat.GetFloat("_Size"));
            size.Reset(mat);
            Assert.Equal(4f, mat.GetFloat("_Size"));
            var mode = (ShaderInfo.EnumProperty)found["_Mode"];
            Assert.Equal(1, mode["On"]);
            Assert.Null(found["_Missing"]);
            // A copy made by Instantiate lists the same properties in the same order.
            Assert.Equal(new[] { "_Size", "_Mode" }, Object.Instantiate(found).Select(p => p.name));
            Assert.Null(ShaderInfo.Find("Custom/None"));
        }

        [Fact]
        public void FilesAreSplitCopiedAndCleared()
        {
            var root = Path.Combine(Application.persistentDataPath, "files");
            var file = Path.Combine(root, "a", "b.txt");
            // Given a file path, EnsureDir creates the parent folders. The trailing slash on
            // "copy" makes it create that folder itself. The bare "b.txt" must not throw.
            FileUtils.EnsureDir(file);
            File.WriteAllText(file, "hello");
            FileUtils.EnsureDir(Path.Combine(root, "copy") + "/");
            FileUtils.CopyDirectory(Path.Combine(root, "a"), Path.Combine(root, "copy"));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(root, "copy", "b.txt")));
            FileUtils.EnsureDir("b.txt");
            // CopyDirectory works both into the existing "copy" folder and into "new", which does
            // not exist yet.
            FileUtils.CopyDirectory(Path.Combine(root, "a"), Path.Combine(root, "new"));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(root, "new", "b.txt")));
            // Passing true keeps the trailing slash on the directory part.
            FileUtils.SplitPath("x/y.png", out string dir, out string name, true);
            Assert.Equal(("x/", "y.png"), (dir, name));
            Assert.Equal("x/y", FileUtils.StripExtension("x/y.png"));
            // From a/b/c to a/d/e, the path goes up two levels to a, then down to d/e.
            Assert.Equal("../../d/e", FileUtils.RelativePath("a/b/c", "a/d/e"));
            FileUtils.ClearDirectory(Path.Combine(root, "copy"));
            // GetFileSystemEntries would throw if the folder were gone, so this checks that
            // ClearDirectory empties the folder but keeps it.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "copy")));
        }

        [Fact]
        public void PlatformFactsComeFromTheScreen()
        {
            Assert.Equal(Screen.width, PlatformUtils.ScreenResolutionX);
            Assert.Equal(Screen.height, PlatformUtils.ScreenResolutionY);
            // An inch is 2.54 cm, so pixels per cm is dpi / 2.54.
            Assert.Equal(Screen.dpi / 2.54f, PlatformUtils.PixelsPerCm, 3);
        }

        [Fact]
        public void RichTextSplitsIntoElements()
        {
            // The line holds "a", a colour tag with data "3", and "e" followed by a combining
            // acute accent. That gives three elements, because the combining mark stays with its
            // base letter.
            var line = "a" + TextWithFields.MakeMeta(TextWithFields.TAG_COLOR + "3") + "e\u0301";
            var elements = TextWithFields.ParseElements(line).ToList();
            Assert.Equal(3, elements.Count);
            Assert.True(TextWithFields.IsTag(elements[1], TextWithFields.TAG_COLOR));
            var data = elements[1];
            Assert.Equal(TextWithFields.TAG_COLOR, TextWithFields.TagAndData(ref data));
            Assert.Equal("3", data);
            Assert.Equal("e\u0301", elements[2]);
            // A bare META_START after "x" still counts as an element of its own rather than being
            // dropped.
            Assert.Equal(2, TextWithFields.ParseElements("x" + TextWithFields.META_START).Count());
        }
    }
}
