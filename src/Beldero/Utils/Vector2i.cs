using System;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Integer point or size, such as a pixel or a tile key; compared by value.
    /// </summary>
    public struct Vector2i : IEquatable<Vector2i>
    {
        public int x;
        public int y;

        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The smaller of x and y.
        /// </summary>
        public int min { get { return Math.Min(x, y); } }

        public int max { get { return Math.Max(x, y); } }

        /// <summary>
        /// The pixel the point falls in.
        /// </summary>
        public static explicit operator Vector2i(Vector2 v)
        {
            return new Vector2i(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
        }

        public static explicit operator Vector2(Vector2i v)
        {
            return new Vector2(v.x, v.y);
        }

        public static bool operator ==(Vector2i a, Vector2i b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2i a, Vector2i b) { return !(a == b); }

        public bool Equals(Vector2i other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2i && this == (Vector2i)obj; }
        public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
