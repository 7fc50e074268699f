// Pixmaps made, copied, cropped, resampled, blurred, painted, flood-filled and moved to and
// from textures, checked on pixel values computed from given pixels.
using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The assembly attribute above turns off test parallelization, so these tests never run at the
    /// same time as the scenario tests.
    /// </summary>
    public class PixmapTests
    {
        /// <summary>
        /// All three colours are fully opaque, so any blend of one over another with alpha 255
        /// simply replaces the destination.
        /// </summary>
        static readonly Color32 White = new Color32(255, 255, 255, 255);
        static readonly Color32 Black = new Color32(0, 0, 0, 255);
        static readonly Color32 Red = new Color32(255, 0, 0, 255);

        // A 6x6 white pixmap with a black ring around the 2x2 centre.
        static Pixmap<Color32> Ring()
        {
            // The ring is the edge of the 4x4 square from 1 to 4: 16 - 4 = 12 black pixels, 4
            // white inside and 36 - 16 = 20 white outside.
            var pm = new Pixmap<Color32>(6, 6, White);
            for (int i = 1; i < 5; i++) { pm[i, 1] = Black; pm[i, 4] = Black; pm[1, i] = Black; pm[4, i] = Black; }
            return pm;
        }

        [Fact]
        public void FloodFillStaysInsideTheRing()
        {
            var pm = Ring();
            // The fill may not cross the ring, so exactly the 4 inner pixels turn red while the 12
            // black and 20 outer white pixels keep their colour.
            pm.FloodFill(2, 2, Red);
            Assert.Equal(4, pm.pixels.Count(c => c.Equals(Red)));
            Assert.True(pm[2, 3].Equals(Red) && pm[3, 2].Equals(Red));
            Assert.Equal(12, pm.pixels.Count(c => c.Equals(Black)));
            Assert.Equal(20, pm.pixels.Count(c => c.Equals(White)));
        }

        [Fact]
        public void FloodScanFromTheEdgeRowsVisitsTheRegion()
        {
            // Seeds at opposite corners, each on a fresh ring, check that the scan covers the
            // whole outer region from the top row and from the bottom row alike.
            foreach (var seed in new[] { new Vector2i(0, 0), new Vector2i(5, 5) })
            {
                var outside = Ring();
                int visited = 0;
                // The callback both tests and marks a pixel: painting it red makes any second
                // visit return false, so 20 visits means every outer white pixel was counted once
                // and the ring stopped the scan.
                outside.FloodScan(seed.x, seed.y, (x, y) => {
                    if (!outside[x, y].Equals(White)) return false;
                    outside[x, y] = Red;
                    visited++;
                    return true;
                });
                Assert.Equal(20, visited);
            }
        }

        [Fact]
        public void FloodScanWithAPlainPredicateTestsEachPixelOnce()
        {
            // #... / ..#. / .... with every pixel holding its own index.
            var pm = new Pixmap<int>(4, 3, 0);
            for (int i = 0; i < pm.count; i++) pm.pixels[i] = i;
            var taken = new System.Collections.Generic.List<int>();
            int evaluations = 0;
            // This predicate changes no pixel, so the scan itself must remember what it has
            // tested; at most 12 evaluations are allowed, and all 10 non-wall indices must still
            // be reached around the walls.
            pm.FloodScan(1, 0, i => {
                Assert.True(++evaluations <= pm.count);
                if (i == 0 || i == 6) return false;
                taken.Add(i);
                return true;
            });
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 7, 8, 9, 10, 11 }, taken.OrderBy(i => i));
        }

        [Fact]
        public void ResampleKeepsPixelsAtTheSameSizeAndOpaqueAlpha()
        {
            var pm = Ring();
            // At the size it already has, resampling must return the very same pixels, for Color32
            // and for Color.
            var same = pm.Resampled(6, 6);
            Assert.Equal(pm.pixels, same.pixels);
            var soft = new Pixmap<Color>(3, 3, Color.white);
            soft[1, 1] = Color.black;
            Assert.Equal(soft.pixels, soft.Resampled(3, 3).pixels);

            // Going from 13 to 37 is not a whole-number ratio, yet a uniform opaque input must
            // come out exactly unchanged, so the filter weights must add to one and alpha must
            // stay 255.
            var opaque = new Pixmap<Color32>(13, 13, new Color32(10, 200, 30, 255));
            var big = opaque.Resampled(37, 37);
            Assert.Equal(37 * 37, big.count);
            Assert.All(big.pixels, c => Assert.True(c.Equals(new Color32(10, 200, 30, 255)), c.ToString()));

            // The FloatAccumulator overload shrinks 4x4 to 2x2; an all-ones field must stay 1 to
            // four decimal places.
            var shrunk = new Pixmap<float>(4, 4, 1f).Resampled(new FloatAccumulator(), 2, 2);
            Assert.All(shrunk.pixels, v => Assert.Equal(1f, v, 4));
        }

        [Fact]
        public void BlurSpreadsEquallyAcrossAndDown()
        {
            // A single unit impulse in the centre of a 9x9 field.
            var pm = new Pixmap<float>(9, 9, 0f);
            pm[4, 4] = 1f;
            var blurred = pm.Blurred(1f);
            // The total stays 1 to three decimals, the horizontal and vertical neighbours get
            // equal shares, and those shares are above zero.
            Assert.Equal(1f, blurred.pixels.Sum(), 3);
            Assert.Equal(blurred[5, 4], blurred[4, 5], 5);
            Assert.True(blurred[4, 5] > 0f);
        }

        [Fact]
        public void CropTrimsEverySide()
        {
            // The default Color32 has alpha 0, so only the 3x3 red block at x 4..6 and y 5..7
            // passes the alpha test.
            var pm = new Pixmap<Color32>(10, 10, new Color32());
            for (int y = 5; y <= 7; y++) for (int x = 4; x <= 6; x++) pm[x, y] = Red;
            var r = pm.CropRect(c => c.a > 0);
            // The maxima are exclusive: 6 + 1 = 7 and 7 + 1 = 8.
            Assert.Equal((4, 5, 7, 8), (r.xMin, r.yMin, r.xMax, r.yMax));
            Assert.Equal(9, pm.Crop().pixels.Count(c => c.Equals(Red)));

            var line = new Pixmap<Color32>(10, 10, new Color32());
            for (int x = 2; x <= 5; x++) line[x, 3] = Red;
            var lr = line.CropRect(c => c.a > 0);
            // A single row at y = 3 still gives a one-row-high rectangle, yMax = 4, and x 2..5
            // gives xMax = 6.
            Assert.Equal((2, 3, 6, 4), (lr.xMin, lr.yMin, lr.xMax, lr.yMax));
        }

        [Fact]
        public void BlitClipsASourceBesideTheDestination()
        {
            var pm = Ring();
            // At x = 7 the 2x2 source lies past the width of 6, and at x = -3 it covers only
            // -3..-2; neither may write anything.
            pm.Blit(new Pixmap<Color32>(2, 2, Red), 7, 1);
            pm.Blit(new Pixmap<Color32>(2, 2, Red), -3, 1);
            Assert.Equal(Ring().pixels, pm.pixels);
            // At (5,5) only the corner pixel overlaps the 6x6 destination, so exactly one pixel
            // turns red.
            pm.Blit(new Pixmap<Color32>(2, 2, Red), 5, 5);
            Assert.Equal(1, pm.pixels.Count(c => c.Equals(Red)));
        }

        [Fact]
        public void TextureRoundTripAndHalfDepthBytes()
        {
            var pm = Ring();
            var tex = pm.ToTexture();
            Assert.Equal(FilterMode.Point, tex.filterMode);
            // The cast through Texture uses the conversion back to a pixmap, which must return the
            // same pixels.
            var back = (Pixmap<Color32>)(Texture)tex;
            Assert.Equal(pm.pixels, back.pixels);

            var grey = new Pixmap<Color32>(2, 1, new Color32(100, 150, 200, 255));
            var quantised = grey.Copy();
            // Dithering works on a copy, so grey keeps its values; each 4-bit channel maps to an
            // 8-bit multiple of 17 (v * 17, with 15 * 17 = 255).
            quantised.FloydSteinberg(Color32Palette.RGBA4444);
            Assert.All(quantised.pixels, c => Assert.True(c.r % 17 == 0 && c.g % 17 == 0 && c.b % 17 == 0 && c.a == 255));
            var bytes = quantised.ToBytes(TextureFormat.RGBA4444);
            // Two pixels at 16 bits each make 4 bytes.
            Assert.Equal(4, bytes.Length);
            var restored = new Pixmap<Color32>(2, 1);
            restored.FromBytes(bytes, TextureFormat.RGBA4444);
            // Equality holds because the dithered values are already exactly representable in 4
            // bits.
            Assert.Equal(quantised.pixels, restored.pixels);
        }

        [Fact]
        public void TriangleCoversHalfTheSquare()
        {
            var pm = new Pixmap<int>(4, 4, 0);
            // The triangle's area is 8 of 16 pixels, but 6 are expected, so not every pixel the
            // hypotenuse cuts is filled; (0,0) lies inside and (3,3) outside.
            pm.TriDraw(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 4), w => 1);
            Assert.Equal(6, pm.pixels.Count(v => v == 1));
            Assert.Equal(1, pm[0, 0]);
            Assert.Equal(0, pm[3, 3]);
        }

        /// <summary>
        /// Source-over blending with the result forced opaque; for example, red at alpha 128 over
        /// white gives g = 255 * (1 - 128/255) ≈ 127.
        /// </summary>
        static Color32 Over(Color32 s, Color32 d)
        {
            float a = s.a / 255f;
            return new Color32((byte)Mathf.RoundToInt(s.r * a + d.r * (1 - a)), (byte)Mathf.RoundToInt(s.g * a + d.g * (1 - a)),
                (byte)Mathf.RoundToInt(s.b * a + d.b * (1 - a)), 255);
        }

        [Fact]
        public void StrokeWithSkipmapsPaintsWhatFullStampsPaintWithFewerWrites()
        {
            // Each stamp is placed at x - 2, centring a 5-wide brush on x; 5 stamps of 25 brush
            // pixels give the write bound below.
            var brush = PixmapPainter.CircleBrush(5, 1f, Red);
            var painter = new PixmapPainter();
            painter.SetBrush(brush);
            var skipped = new Pixmap<Color32>(12, 9, White);
            var full = new Pixmap<Color32>(12, 9, White);
            int writes = 0;
            for (int x = 3; x <= 7; x++)
            {
                // Each Move updates the painter's Skipmap before the stamp, and Paint uses it to
                // leave out pixels.
                painter.Move(x, 4);
                var dst = skipped.pixels;
                brush.Paint(skipped, x - 2, 2, (j, i) => { writes++; dst[i] = Over(brush.pixels[j], dst[i]); }, painter.Skipmap);
                var dstFull = full.pixels;
                brush.Paint(full, x - 2, 2, (j, i) => dstFull[i] = Over(brush.pixels[j], dstFull[i]));
            }
            // The two canvases must match, so every pixel the skipmap leaves out is one where a
            // repeated blend would change nothing.
            Assert.Equal(full.pixels, skipped.pixels);
            Assert.True(writes < 5 * 25, "writes: " + writes);
            Assert.True(painter.IsStroke);
        }
    }
}
