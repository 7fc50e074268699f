using System;

namespace Beldero.Utils
{
    /// <summary>
    /// Integer rectangle. The max edges are exclusive where pixels are walked; the *Abs members
    /// give the rect normalised, whichever way round its edges were set.
    /// </summary>
    public struct IntRect
    {
        public int xMin;
        public int yMin;
        public int xMax;
        public int yMax;

        public IntRect(int x, int y, int width, int height)
        {
            xMin = x;
            yMin = y;
            xMax = x + width;
            yMax = y + height;
        }

        public int xMinAbs { get { return Math.Min(xMin, xMax); } }
        public int yMinAbs { get { return Math.Min(yMin, yMax); } }
        public int xMaxAbs { get { return Math.Max(xMin, xMax); } }
        public int yMaxAbs { get { return Math.Max(yMin, yMax); } }
        public int wAbs { get { return xMaxAbs - xMinAbs; } }
        public int hAbs { get { return yMaxAbs - yMinAbs; } }

        /// <summary>
        /// Grows the rect so that the point lies inside it, edges included.
        /// </summary>
        public void Encapsulate(int x, int y)
        {
            xMin = Math.Min(xMin, x);
            yMin = Math.Min(yMin, y);
            xMax = Math.Max(xMax, x);
            yMax = Math.Max(yMax, y);
        }

        public override string ToString() { return "[" + xMin + "," + yMin + ".." + xMax + "," + yMax + "]"; }
    }
}
