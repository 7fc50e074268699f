/*
 * Rasterizes one triangle given in pixel coordinates by stepping integer edge functions across
 * pixel centres on a fixed-point subpixel grid, calling back with each covered pixel and its
 * barycentric weights. It first normalizes the winding, then snaps the bounding box to pixel
 * centres and clips it to an optional rectangle. Rows are scanned outward from the row of the
 * leftmost vertex, downward first and then upward. A 32-bit loop handles small boxes, and a 64-bit
 * copy of the same loop handles larger ones.
 */
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>Rasterizing triangle as tuple of vertices</summary>
    public static class TriRasterizer
    {
        /// <summary>
        /// cull &gt; 0 drops positively wound triangles, cull &lt; 0 drops negative ones, and 0
        /// keeps both; zero-area triangles never draw. r is applied only when it is non-empty, and
        /// its max edges are exclusive.
        /// </summary>
        public static void Rasterize(Vector2 v0, Vector2 v1, Vector2 v2, IntRect r, System.Action<int, int, Vector3> callback, int cull = 0, int sub_bits = 4)
        {
            // Triangle orientation
            float c0 = ((v1.x - v0.x) * (v2.y - v0.y) - (v1.y - v0.y) * (v2.x - v0.x));
            bool isFlipped = false;

            if (c0 > 0) {
                if (cull > 0) return;
            } else if (c0 < 0) {
                if (cull < 0) return;
                // Swapping v1 and v2 makes the winding positive so that one loop serves both
                // cases; isFlipped later swaps the v1 and v2 weights back into the caller's order.
                Vector2 swap = v2;
                v2 = v1;
                v1 = swap;
                isFlipped = true;
            } else {
                return;
            }

            // Convert to subpixel
            sub_bits = Mathf.Clamp(sub_bits, 0, 16);
            int f = 1 << sub_bits;
            int f_from_1 = f - 1; // mask
            int half = f >> 1;

            // Subpixelated triangle points
            int x0 = (int)(v0.x * f) - half; // fix rounding to fit with Ceil/Floor approaches
            int y0 = (int)(v0.y * f) - half;
            int x1 = (int)(v1.x * f) - half;
            int y1 = (int)(v1.y * f) - half;
            int x2 = (int)(v2.x * f) - half;
            int y2 = (int)(v2.y * f) - half;

            // Bounding box. Adjusting top left.
            int xMin;
            int yMin;
            int xMax;
            int yMax;
            int yRow; // y of the leftmost vertex

            // X
            if (x1 < x2)
            {
                if (x1 < x0)
                {
                    xMin = x1;
                    yRow = y1;
                }
                else
                {
                    xMin = x0;
                    yRow = y0;
                }
            }
            else
            {
                if (x2 < x0)
                {
                    xMin = x2;
                    yRow = y2;
                }
                else
                {
                    xMin = x0;
                    yRow = y0;
                }
            }
            if (y1 < y2)
            {
                yMin = y1 < y0 ? y1 : y0;
            }
            else
            {
                yMin = y2 < y0 ? y2 : y0;
            }

            if (x1 > x2)
            {
                xMax = x1 > x0 ? x1 : x0;
            }
            else
            {
                xMax = x2 > x0 ? x2 : x0;
            }
            if (y1 > y2)
            {
                yMax = y1 > y0 ? y1 : y0;
            }
            else
            {
                yMax = y2 > y0 ? y2 : y0;
            }

            // Bounding box extent in subpixels
            int dx_full = xMax - xMin;
            int dy_full = yMax - yMin;

            // Ceil xMin and yMin // clamp starting position
            xMin = (xMin + f_from_1 & ~f_from_1);
            // The mask rounds up to a multiple of f, and the floor below rounds down, negative
            // values included: with f = 16, 37 becomes 48 and 90 becomes 80, so only centres
            // inside the box are visited.
            yMin = (yMin + f_from_1 & ~f_from_1);
            // Floor xMax and yMax // clamp ending position
            xMax &= ~f_from_1;
            yMax &= ~f_from_1;

            // Check box outside of the region
            if (r.xMin < r.xMax && r.yMin < r.yMax)
            {
                // The last pixel inside r is xMax - 1, so its centre is at (r.xMax - 1) * f. A box
                // lying wholly beyond any side returns; otherwise it is cut to the region.
                var fxMin = r.xMin * f;
                if (xMax < fxMin) return;
                var fyMin = r.yMin * f;
                if (yMax < fyMin) return;
                var fxMax = (r.xMax - 1) * f;
                if (xMin > fxMax) return;
                var fyMax = (r.yMax - 1) * f;
                if (yMin > fyMax) return;

                if (xMin < fxMin) xMin = fxMin;
                if (yMin < fyMin) yMin = fyMin;
                if (xMax > fxMax) xMax = fxMax;
                if (yMax > fyMax) yMax = fyMax;
            }

            // Check for empty buffer, should not be after clamping
            if (xMin > xMax | yMin > yMax) return;

            // Edge weight configuration
            int w0 = CalcEdgeBias(x1, y1, x2, y2);
            // A bias of -1 turns an exact zero weight negative. An edge shared by two triangles
            // with the same winding is walked in opposite directions, so exactly one of them
            // claims the pixel centres lying on it.
            int w1 = CalcEdgeBias(x2, y2, x0, y0);
            int w2 = CalcEdgeBias(x0, y0, x1, y1);

            // Start row at the leftmost vertex, clamped to the box
            yRow = yRow < yMin ? yMin : (yRow > yMax ? yMax : ( yRow & ~f_from_1));

            Vector3 barrycoords = default; // barycentric coords

            /////////////////////////
            // INT LOOP
            /////////////////////////

            #region Int Loop

            if ((dx_full | dy_full) <= 46340)
            {
                // Triangle setup
                int Z = SignedArea32(x0, y0, x1, y1, x2, y2);
                // This loop runs only when dx_full | dy_full is at most 46340. That OR is at least
                // as large as either extent, and 46340² = 2,147,395,600 still fits in an int. Z is
                // twice the area in subpixels and is positive after the swap, so weight / Z gives
                // barycentric weights summing to about 1.
                float Zrcp = 1f / Z;

                // rows below the start row first, then the start row and above
                int looptype = -1;
                for (; looptype <= 0; looptype++)
                {
                    int f0 = f;
                    int vx0 = xMin;
                    int vx1 = xMax + f0;
                    int fy;
                    int vy0;
                    int vy1;
                    if (looptype == 0)
                    {
                        // up
                        fy = f;
                        vy0 = yRow;
                        vy1 = yMax + fy;
                    }
                    else
                    {
                        // down
                        fy = -f;
                        vy0 = yRow + fy;
                        vy1 = yMin + fy;
                        // When the start row is already yMin, there are no rows below it.
                        if (vy0 == vy1) continue; // out of range
                    }

                    // Baked multiplications
                    int dx12 = (y1 - y2) * f0;
                    // An edge function changes by (ya - yb) * f per step right and by (xb - xa) *
                    // fy per row step, so weights are stepped by addition instead of being
                    // recomputed.
                    int dy12 = (x2 - x1) * fy;
                    int dx20 = (y2 - y0) * f0;
                    int dy20 = (x0 - x2) * fy;
                    int dx01 = (y0 - y1) * f0;
                    int dy01 = (x1 - x0) * fy;

                    // Edge weights at the row start
                    int x00 = SignedArea32(x1, y1, x2, y2, vx0, vy0) + w0;
                    // x00, x01 and x02 are the biased weights opposite v0, v1 and v2 at the row's
                    // first column.
                    int x01 = SignedArea32(x2, y2, x0, y0, vx0, vy0) + w1;
                    int x02 = SignedArea32(x0, y0, x1, y1, vx0, vy0) + w2;

                    if (isFlipped)
                    {
                        int swapy0 = x01;
                        x01 = x02;
                        x02 = swapy0;

                        int swapy1 = dy20;
                        dy20 = dy01;
                        dy01 = swapy1;
                        int swapy2 = dx20;
                        dx20 = dx01;
                        dx01 = swapy2;
                    }

                    // Loop though the texels within the triangle acceptance
                    for (int yTextel = vy0; yTextel != vy1; yTextel += fy)
                    {
                        // Barycentric coords differentials
                        int x10 = x00;
                        int x11 = x01;
                        int x12 = x02;

                        for (int vx = vx0; vx != vx1; vx += f0)
                        {
                            // The OR is negative exactly when any weight has its sign bit set, so
                            // a single test checks that all three are non-negative. vx >> sub_bits
                            // turns a centre position back into a pixel index.
                            if ((x10 | x11 | x12) >= 0)
                            {
                                barrycoords.x = x10 * Zrcp;
                                barrycoords.y = x11 * Zrcp;
                                barrycoords.z = x12 * Zrcp;

                                callback.Invoke(vx >> sub_bits, yTextel >> sub_bits, barrycoords);
                            }
                            else
                            {
                                // A sign bit survives the AND only when a weight and its x step
                                // are both negative, meaning the pixel is outside that edge and
                                // moving right only takes it further out.
                                if ((x10 & dx12 | x11 & dx20 | x12 & dx01) < 0) break; // break early when past the triangle
                                // The triangle's left boundary only moves right as rows move away
                                // from the leftmost vertex, so cells left of the triangle here
                                // stay left on every later row and are skipped by advancing vx0
                                // and the start weights.
                                if (yTextel != yRow)
                                {
                                    // following rows start further right
                                    vx0 += f0;
                                    x00 += dx12;
                                    x01 += dx20;
                                    x02 += dx01;
                                }
                            }

                            x10 += dx12;
                            x11 += dx20;
                            x12 += dx01;
                        }
                        x00 += dy12;
                        x01 += dy20;
                        x02 += dy01;
                    }
                }
                return;
            }

            #endregion

            /////////////////////////
            // LONG LOOP
            /////////////////////////

            #region Long Loop

            // Triangle setup
            long _Z = SignedArea64(x0, y0, x1, y1, x2, y2);
            // This runs the same scan for larger boxes, using 64-bit edge weights and a double
            // reciprocal that is narrowed to float when stored.
            double _Zrcp = 1d / _Z;

            {
                int looptype = -1;
                for (; looptype <= 0; looptype++)
                {
                    long f0 = f;
                    long vx0 = xMin;
                    long vx1 = xMax + f0;
                    long fy;
                    long vy0;
                    long vy1;
                    if (looptype == 0)
                    {
                        // up
                        fy = f;
                        vy0 = yRow;
                        vy1 = yMax + fy;
                    }
                    else
                    {
                        // down
                        fy = -f;
                        vy0 = yRow + fy;
                        vy1 = yMin + fy;
                        if (vy0 == vy1) continue; // out of range
                    }

                    // Baked multiplications
                    long dx12f = (y1 - y2) * f0;
                    long dy12f = (x2 - x1) * fy;
                    long dx20f = (y2 - y0) * f0;
                    long dy20f = (x0 - x2) * fy;
                    long dx01f = (y0 - y1) * f0;
                    long dy01f = (x1 - x0) * fy;

                    // Edge weights at the row start
                    long x00 = SignedArea64(x1, y1, x2, y2, vx0, vy0) + w0;
                    long x01 = SignedArea64(x2, y2, x0, y0, vx0, vy0) + w1;
                    long x02 = SignedArea64(x0, y0, x1, y1, vx0, vy0) + w2;

                    if (isFlipped)
                    {
                        long swapy0 = x01;
                        x01 = x02;
                        x02 = swapy0;

                        long swapy1 = dy20f;
                        dy20f = dy01f;
                        dy01f = swapy1;
                        long swapy2 = dx20f;
                        dx20f = dx01f;
                        dx01f = swapy2;
                    }

                    // Loop though the texels within the triangle acceptance
                    for (long yTextel = vy0; yTextel != vy1; yTextel += fy)
                    {
                        // Barycentric coords differentials
                        long x10 = x00;
                        long x11 = x01;
                        long x12 = x02;

                        for (long vx = vx0; vx != vx1; vx += f0)
                        {
                            if ((x10 | x11 | x12) >= 0)
                            {
                                barrycoords.x = (float)(x10 * _Zrcp);
                                barrycoords.y = (float)(x11 * _Zrcp);
                                barrycoords.z = (float)(x12 * _Zrcp);

                                callback.Invoke((int)(vx >> sub_bits), (int)(yTextel >> sub_bits), barrycoords);
                            }
                            else
                            {
                                if ((x10 & dx12f | x11 & dx20f | x12 & dx01f) < 0) break; // break early when past the triangle
                                if (yTextel != yRow)
                                {
                                    // following rows start further right
                                    vx0 += f0;
                                    x00 += dx12f;
                                    x01 += dx20f;
                                    x02 += dx01f;
                                }
                            }

                            x10 += dx12f;
                            x11 += dx20f;
                            x12 += dx01f;
                        }
                        x00 += dy12f;
                        x01 += dy20f;
                        x02 += dy01f;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Computes the edge function of a→b at point c, which is twice the signed area of a, b, c
        /// and is positive for points inside a positively wound triangle.
        /// </summary>
        private static int SignedArea32(int ax, int ay, int bx, int by, int cx, int cy)
        {
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        private static long SignedArea64(long ax, long ay, long bx, long by, long cx, long cy)
        {
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        /// <summary>
        /// Returns 0 for edges heading toward smaller y, or horizontal edges heading toward smaller
        /// x, and -1 for all other edges.
        /// </summary>
        private static int CalcEdgeBias(int x0, int y0, int x1, int y1) // bias or offset
        {
            if (y0 == y1)
            {
                if (x1 < x0)
                {
                    return 0;
                }
            }
            else if (y1 < y0)
            {
                return 0;
            }

            return -1;
        }
    }
}
