using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// For each pixel and each move offset within ±radius, this stores where the next pixel that
    /// must really be written lies. A value of 0 means write this pixel; uint.MaxValue means
    /// nothing needs writing further on; any other value is a packed forward jump.
    /// </summary>
    public class SkipmapCache
    {
        private int datasize;
        public uint[][] skipmaps;

        private int radiusX;
        private int radiusY;
        private int windowW;
        private int windowH;
        private int windowArea;
        
        public SkipmapCache(Pixmap<Color32> pixmap = null, int rX = -1, int rY = -1)
        {
            Update(pixmap, rX, rY);
        }
        /// <summary>
        /// Offsets outside the radius fall back to (0, 0). Example: with radius 1, windowW is 3, so
        /// (1, -1) maps to 2 and (0, 0) maps to 4.
        /// </summary>
        public int ID(int dx, int dy)
        {
            if (Mathf.Abs(dx) > radiusX || Mathf.Abs(dy) > radiusY)
            {
                dx = 0;
                dy = 0;
            }
            return (dx + radiusX) + (dy + radiusY) * this.windowW;
        }

        /// <summary>
        /// Get skipmap for a move operation
        /// </summary>
        /// <param name="dx">difference between source and destination x-axis</param>
        /// <param name="dy">difference between source and destination y-axis</param>
        /// <returns>skipmap</returns>
        public uint[] this[int dx, int dy]
        {
            get
            {
                // Stays null until Update has seen a non-null pixmap.
                if (this.skipmaps == null) return null;
                int id = this.ID(dx, dy);
                return this.skipmaps[id];
            }
        }

        /// <summary>
        /// Buffers are reallocated only when the pixel count or a radius changes, and they only
        /// grow. A radius of -1 keeps the current one, which starts at 0.
        /// </summary>
        public void Update(Pixmap<Color32> pixmap, int rX = -1, int rY = -1)
        {
            if (pixmap == null) return;

            Color32[] data = pixmap.pixels;
            int _datasize = pixmap.count;
            int _w = pixmap.w;
            int _h = pixmap.h;

            if (this.skipmaps == null || _datasize != this.datasize || (rX >= 0 && rX != this.radiusX) || (rY >= 0 && rY != this.radiusY))
            {
                if (rX >= 0) this.radiusX = rX;
                if (rY >= 0) this.radiusY = rY;

                windowW = 1 + this.radiusX * 2; // number of dx candidates (possible position options)
                windowH = 1 + this.radiusY * 2; // number of dy candidates
                windowArea = windowW * windowH; // number of dx,dy combinations
                this.datasize = _datasize;

                // create new cache
                if (this.skipmaps == null || this.skipmaps.Length < this.windowArea)
                {
                    this.skipmaps = new uint[this.windowArea][];
                }
                for (int i = 0; i < this.windowArea; i++)
                {
                    if (this.skipmaps[i] == null || this.skipmaps[i].Length < this.datasize)
                    {
                        // skipmap[i] has a link to the pixmap[i+dx, i+dy], this is not neccessary line-return
                        this.skipmaps[i] = new uint[this.datasize];
                    }
                }
            }

            Color32 transparent_c = Color.clear;
            int[] found = new int[windowArea];
            for (int i = 0; i < windowArea; i++)
                found[i] = -1;
            // Walks backwards so that found always holds the nearest later pixel, in index order,
            // that must be written.
            for (int i = _datasize - 1; i >= 0; i--)
            {
                Color32 color = data[i];
                int x = i % _w;
                int y = (i - x) / _w;

                for (int ddy = -radiusY; ddy <= radiusY; ddy++)
                {
                    int yddy = y + ddy;
                    int yddyAndwRaius = yddy * _w;
                    int dddxAndddy = radiusX + (ddy + radiusY) * windowW;
                    bool c_yddy = yddy >= 0 && yddy < _h;

                    for (int ddx = -radiusX; ddx <= radiusX; ddx++)
                    {
                        int xddx = x + ddx;
                        
                        bool c_xddx = xddx >= 0 && xddx < _w;
                        int ddxAndddyAndBits = ddx + dddxAndddy;
                        Color32 color_target = c_xddx & c_yddy ? data[xddx + yddyAndwRaius] : transparent_c;

                        // check condition to mark as continuous copy
                        // when source is transparent(condition 1)
                        // when source and target has same color(condition 2)
                        bool matched = (color.a == 0);

                        // For offset (0, 0) the target is the pixel itself, so only the
                        // transparency test applies.
                        if (ddx != 0 || ddy != 0)
                            matched |= (color_target.a == 255 && color_target.r == color.r && color_target.g == color.g && color_target.b == color.b);

                        // 1. condition 2 might be rejected when drawing to borders, we have to check transparency here
                        //   since, when copying like this:
                        //   xAb ? condition 2 is not met (A not copied)
                        //   AbA ---A---A--
                        //   Aa? ? condition 1 is met (a is copied)
                        // 2. Also check when color is the same

                        if (matched)
                        {
                            // continue from last
                            int last = found[ddxAndddyAndBits];
                            if (last == -1)
                            {
                                skipmaps[ddxAndddyAndBits][i] = uint.MaxValue; // use uint.Max flag to indicate end of line, skips this pixel too
                            }
                            else
                            {
                                // get last
                                int last_x = last & ushort.MaxValue;
                                int last_y = last >> 16;

                                // get new skip to last
                                ushort x2 = (ushort)(last_x - x);
                                // The differences wrap into 16 bits, and x may go negative when
                                // the jump crosses into the next row. Example: from (5, 2) to (1,
                                // 3) gives x2 = 65532 and y2 = 1.
                                ushort y2 = (ushort)(last_y - y);
                                uint skip = (uint)x2 | (uint)y2 << 16;
                                skipmaps[ddxAndddyAndBits][i] = skip;
                            }
                        }
                        else
                        {
                            // record new last
                            int last_information = x | y << 16;
                            // Packs x into the low 16 bits and y into the high 16 bits, so this
                            // only holds for images up to 65535 pixels wide.
                            found[ddxAndddyAndBits] = last_information;
                            skipmaps[ddxAndddyAndBits][i] = 0;
                        }
                    }
                }
            }
        }
    }
}
