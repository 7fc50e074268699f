/*
 * Holds a brush and the current stroke position, and on each move selects from the brush's
 * SkipmapCache the skipmap for the offset since the previous position. SetBrush and EndStroke both
 * end the stroke and select the zero-offset skipmap.
 */
using UnityEngine;

namespace Beldero.Utils
{

    ///<summary>It uses skipmaps for quick drawing over small area of the image
    /// useful for drawing with brushes and lines</summary>
    public class PixmapPainter
    {
        public uint[] Skipmap { get; private set; }

        /// <summary>
        /// This cache is built from no pixmap, so it has no skipmaps and Skipmap stays null until a
        /// brush is set.
        /// </summary>
        private SkipmapCache skipmap_cache = new SkipmapCache(null, -1, -1);

        private void SetSkipmap(int dx, int dy)
        {
            this.Skipmap = skipmap_cache == null ? null : skipmap_cache[dx, dy];
        }

        public Pixmap<Color32> Brush { get; private set; }

        public bool IsStroke {
            get
            {
                return this.is_stroke;
            }
        }

        public static Pixmap<Color32> CircleBrush(float size, float feather = 1.0f)
        {
            return CircleBrush(size, feather, Color.white);
        }
        public static Pixmap<Color32> CircleBrush(float size, float feather, Color32 color)
        {
            int size_ceil = Mathf.CeilToInt(size);

            Pixmap<Color32> brush = new Pixmap<Color32>(size_ceil, size_ceil);
            // A centre at (n - 1) / 2 lands on a pixel centre: size 5 gives centre 2 and, with the
            // default feather, radius (5 - 1) / 2 = 2.
            brush.ApplyCircle(
                (size_ceil - 1) * 0.5f, // makes sense that brush size is odd and we aim for pixel center to get marker visual position
                (size_ceil - 1) * 0.5f,
                (size_ceil - feather) * 0.5f,
                feather,
                (x, y, c, f) =>
                {
                    color.a = (byte)(f * 255f);
                    return color;
                }
            );
            return brush;
        }

        ///<summary>Optimization: preparing skip map for brush</summary>
        public void SetBrush(Pixmap<Color32> brush)
        {
            SkipmapCache brush_cache = null;

            if (brush != null)
            {
                // A radius of 1 per axis covers moves of up to one pixel each way; SkipmapCache.ID
                // maps larger moves to the zero offset.
                brush_cache = new SkipmapCache(brush, 1, 1);
            }
            
            this.SetBrush(brush, brush_cache);
        }
        ///<summary>brush must have odd number of pixels along both axises</summary>
        public void SetBrush(Pixmap<Color32> brush, SkipmapCache skipmap_cache)
        {
            this.Brush = brush;
            this.skipmap_cache = skipmap_cache;
            this.EndStroke();
        }

        public void Move(int x, int y, bool end_stroke = false)
        {
            if (end_stroke)
            {
                this.EndStroke();
            }

            if (is_stroke)
            {
                if (x == prev_x && y == prev_y)
                    return;

                // A repeated position returned early above; otherwise the offset from the last
                // position picks the skipmap.
                SetSkipmap(x - prev_x, y - prev_y);
            }
            else
            {
                is_stroke = true;
            }

            prev_x = x;
            prev_y = y;
        }

        private bool is_stroke = false;
        private int prev_x;
        private int prev_y;

        public void EndStroke()
        {
            this.is_stroke = false;
            SetSkipmap(0, 0);
        }
    }
}
