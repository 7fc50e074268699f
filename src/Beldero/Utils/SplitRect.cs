using UnityEngine;

/// <summary>
/// Набор утилит для изменения или создания копии прямоугольника с заданными размерами
/// Полезно для создания интерфейсов
/// </summary>
namespace Beldero.Utils
{
    public static class SplitRect
    {
        /// <summary>
        /// Разбить прямоугольник на 4 части по размерам, указанным в W и H
        /// wEnd - W считать с конца прямоугольника, а не с начала
        /// hEnd - H считать с конца прямоугольника, а не с начала
        /// </summary>
        public static void WH(Rect src, out Rect r00, out Rect r10, out Rect r01, out Rect r11, float w, float h, bool wEnd = false, bool hEnd = false)
        {
            // Splits at column w and row h. Example: src 100x50 with w 30 and h 20 gives r00
            // 30x20, r10 70x20 at x+30, r01 30x30 and r11 70x30. With wEnd, w is measured from the
            // right, so w 30 puts the split at 70.
            if (wEnd)
            {
                w = src.width - w;
            }
            if (hEnd)
            {
                h = src.height - h;
            }

            // Nothing is clamped: a w or h larger than the size gives negative widths or heights.
            float w2 = src.width - w;
            float h2 = src.height - h;
            r00 = new Rect(src.x, src.y, w, h);
            r10 = new Rect(src.x + w, src.y, w2, h);
            r01 = new Rect(src.x, src.y + h, w, h2);
            r11 = new Rect(src.x + w, src.y + h, w2, h2);
        }

        /// <summary>
        /// Разбить прямоугольник на 2 части по заданного W
        /// wEnd - W считать с конца прямоугольника, а не с начала
        /// </summary>
        public static void W(Rect src, out Rect r0, out Rect r1, float w, bool wEnd = false)
        {
            // With wEnd, w is measured from the right: width 100 and w 30 split at 70.
            if (wEnd)
            {
                w = src.width - w;
            }

            float w2 = src.width - w;
            r0 = new Rect(src.x, src.y, w, src.height);
            r1 = new Rect(src.x + w, src.y, w2, src.height);
        }

        /// <summary>
        /// Разбить прямоугольник на 2 части по заданной H
        /// hEnd - H считать с конца прямоугольника, а не с начала
        /// </summary>
        public static void H(Rect src, out Rect r0, out Rect r1, float h, bool hEnd = false)
        {
            if (hEnd)
            {
                h = src.height - h;
            }

            float h2 = src.height - h;
            r0 = new Rect(src.x, src.y, src.width, h);
            r1 = new Rect(src.x, src.y + h, src.width, h2);
        }

        /// <summary>
        /// Отсечь слева или справа (wEnd) от прямоугольника (ref src) полоску, указанной шириной (w)
        /// Вернуть результат обрезки
        /// wEnd - W считать с конца прямоугольника, а не с начала
        /// </summary>
        public static Rect W0(ref Rect src, float w, bool wEnd = false)
        {
            // src keeps the remainder. Example: width 100 and w 30 return the strip x..x+30, and
            // src moves right by 30 with width 70.
            if (wEnd)
            {
                w = src.width - w;
            }

            var r0 = new Rect(src.x, src.y, w, src.height);
            src.width -= w;
            src.x += w;
            return r0;
        }

        /// <summary>
        /// Отсечь справа или слева (wEnd) от прямоугольника (ref src) полоску, указанной шириной (w)
        /// Вернуть результат обрезки
        /// wEnd - W считать с конца прямоугольника, а не с начала
        /// </summary>
        public static Rect W1(ref Rect src, float w, bool wEnd = false)
        {
            // The strip comes from the right: width 100 and w 30 return the last 30, and src keeps
            // its x with width 70. With wEnd, w is instead the width that src keeps.
            if (wEnd)
            {
                w = src.width - w;
            }

            src.width -= w;
            return new Rect(src.x + src.width, src.y, w, src.height);
        }

        /// <summary>
        /// Отсечь сверху или снизу (hEnd) от прямоугольника (ref src) полоску, указанной высотой (h)
        /// Вернуть результат обрезки
        /// hEnd - H считать с конца прямоугольника, а не с начала
        /// </summary>
        public static Rect H0(ref Rect src, float h, bool hEnd = false)
        {
            // src keeps the remainder below the strip: height 50 and h 20 return the first 20, and
            // src moves down by 20 with height 30.
            if (hEnd)
            {
                h = src.height - h;
            }

            var r0 = new Rect(src.x, src.y, src.width, h);
            src.height -= h;
            src.y += h;
            return r0;
        }

        /// <summary>
        /// Отсечь снизу или сверху (hEnd) от прямоугольника (ref src) полоску, указанной высотой (h)
        /// Вернуть результат обрезки
        /// hEnd - H считать с конца прямоугольника, а не с начала
        /// </summary>
        public static Rect H1(ref Rect src, float h, bool hEnd = false)
        {
            // The strip comes from the bottom, and src keeps its y. With hEnd, h is instead the
            // height that src keeps.
            if (hEnd)
            {
                h = src.height - h;
            }

            src.height -= h;
            return new Rect(src.x, src.y + src.height, src.width, h);
        }

        /// <summary>
        /// Увеличить прямоугольник (src) равномерно по всему периметру на заданную величину (v)
        /// </summary>
        public static Rect Grow(Rect src, float v)
        {
            return Grow(src, v, v, v, v);
        }

        /// <summary>
        /// Увеличить прямоугольник (src) равномерно по всему периметру,
        /// но отдельно по горизонтали (x) и вертикали (y)
        /// </summary>
        public static Rect Grow(Rect src, float x, float y)
        {
            return Grow(src, x, y, x, y);
        }

        /// <summary>
        /// Увеличить прямоугольник (src) по всему периметру
        /// (x0, y0) - слева-снизу, (x1, y1) - справа-сверху
        /// </summary>
        public static Rect Grow(Rect src, float x0, float y0, float x1, float y1)
        {
            // Setting xMin or yMin moves that edge and adjusts the size, so the opposite edge
            // stays in place. Negative values shrink instead.
            src.xMin -= x0;
            src.yMin -= y0;
            src.xMax += x1;
            src.yMax += y1;
            return src;
        }

        /// <summary>
        /// Уменьшить прямоугольник (src) равномерно по всему периметру на заданную величину (v)
        /// </summary>
        public static Rect Shrink(Rect src, float v)
        {
            return Shrink(src, v, v, v, v);
        }

        /// <summary>
        /// Уменьшить прямоугольник (src) равномерно по всему периметру,
        /// но отдельно по горизонтали (x) и вертикали (y)
        /// </summary>
        public static Rect Shrink(Rect src, float x, float y)
        {
            return Shrink(src, x, y, x, y);
        }

        /// <summary>
        /// Уменьшить прямоугольник (src) по всему периметру
        /// (x0, y0) - слева-снизу, (x1, y1) - справа-сверху
        /// </summary>
        public static Rect Shrink(Rect src, float x0, float y0, float x1, float y1)
        {
            // Margins larger than the size give a negative width or height; nothing is clamped.
            src.xMin += x0;
            src.yMin += y0;
            src.xMax -= x1;
            src.yMax -= y1;
            return src;
        }
    }
}
