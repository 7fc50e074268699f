/*
 * Sums weighted values of one type in four double components, so samples can be added, taken back
 * out and read back scaled as one value. Create picks the subclass for T from a table. Each
 * subclass says how a value splits into components (Split) and how the sums become a value again
 * (Make). Integer scalars round and clamp on read, vectors and colours use one field per
 * component, and Color32 rounds and clamps each channel to a byte. The sums stay as they are
 * across Get calls until Reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    /// <summary>
    /// Weighted sum of values, for resampling and running box sums. Each kind splits its value
    /// into up to four components summed in double precision; integer kinds round and clamp on Get.
    /// </summary>
    public abstract class Accumulator<T>
    {
        /// <summary>
        /// Running sums of the four components; kinds with fewer fields always split the unused
        /// ones as zero, so those sums stay zero.
        /// </summary>
        private double x, y, z, w;

        /// <summary>
        /// Each kind writes its unused outputs as zero.
        /// </summary>
        protected abstract void Split(T v, out double a, out double b, out double c, out double d);
        /// <summary>
        /// Receives the sums already scaled by Get; the integer scalar kinds round and clamp here.
        /// </summary>
        protected abstract T Make(double a, double b, double c, double d);

        public void Reset()
        {
            x = y = z = w = 0;
        }

        public void Add(T v)
        {
            Add(v, 1f);
        }

        /// <summary>
        /// Adds each component times weight, so a weight of 0.25 counts a sample as a quarter and a
        /// negative weight takes it back out.
        /// </summary>
        public void Add(T v, float weight)
        {
            Split(v, out double a, out double b, out double c, out double d);
            x += a * weight;
            y += b * weight;
            z += c * weight;
            w += d * weight;
        }

        /// <summary>
        /// Undoes an earlier Add(v) of weight 1, as a sliding box sum needs when a sample leaves
        /// the window: add 3, 5 and 7, subtract 3, and Get gives 12.
        /// </summary>
        public void Sub(T v)
        {
            Add(v, -1f);
        }

        public T Get()
        {
            return Make(x, y, z, w);
        }

        /// <summary>
        /// Scales before Make, so rounding and clamping see the scaled value: bytes 200 and 100
        /// added give 300, which Get() clamps to 255 and Get(0.5f) turns into 150.
        /// </summary>
        public T Get(float scale)
        {
            return Make(x * scale, y * scale, z * scale, w * scale);
        }

        /// <summary>
        /// Maps each supported T to a factory; as a static field of a generic class, each
        /// Accumulator&lt;T&gt; type holds its own copy of this table.
        /// </summary>
        private static readonly Dictionary<Type, Func<object>> kinds = new Dictionary<Type, Func<object>>
        {
            { typeof(byte), () => new ByteAccumulator() },
            { typeof(sbyte), () => new SByteAccumulator() },
            { typeof(ushort), () => new UShortAccumulator() },
            { typeof(short), () => new ShortAccumulator() },
            { typeof(uint), () => new UIntAccumulator() },
            { typeof(int), () => new IntAccumulator() },
            { typeof(ulong), () => new ULongAccumulator() },
            { typeof(long), () => new LongAccumulator() },
            { typeof(float), () => new FloatAccumulator() },
            { typeof(double), () => new DoubleAccumulator() },
            { typeof(Vector4), () => new Vector4Accumulator() },
            { typeof(Vector3), () => new Vector3Accumulator() },
            { typeof(Vector2), () => new Vector2Accumulator() },
            { typeof(Color), () => new ColorAccumulator() },
            { typeof(Color32), () => new Color32Accumulator() },
        };

        /// <summary>
        /// The accumulator for T; throws for a type that has none.
        /// </summary>
        public static Accumulator<T> Create()
        {
            Func<object> make;
            // Any type not listed, such as decimal, has no kind and throws.
            if (!kinds.TryGetValue(typeof(T), out make))
            {
                throw new ArgumentException("No accumulator for " + typeof(T).Name);
            }
            // The cast holds because each factory is keyed by the very type it builds an
            // accumulator for.
            return (Accumulator<T>)make();
        }
    }

    /// <summary>
    /// One component, rounded and clamped to [min, max] when min &lt; max.
    /// </summary>
    public abstract class ScalarAccumulator<T> : Accumulator<T>
    {
        /// <summary>
        /// Bounds for the result; the default 0 and 0 turn rounding and clamping off, as the float
        /// and double kinds use.
        /// </summary>
        private readonly double min, max;

        protected ScalarAccumulator(double min = 0, double max = 0)
        {
            this.min = min;
            this.max = max;
        }

        protected abstract double ToDouble(T v);
        protected abstract T FromDouble(double v);

        protected override void Split(T v, out double a, out double b, out double c, out double d)
        {
            a = ToDouble(v);
            b = c = d = 0;
        }

        protected override T Make(double a, double b, double c, double d)
        {
            // Math.Round sends midpoints to the even integer, so 2.5 becomes 2 and 3.5 becomes 4;
            // the clamp then keeps the value in the type's range before FromDouble casts it.
            if (min < max)
            {
                a = Math.Min(max, Math.Max(min, Math.Round(a)));
            }
            return FromDouble(a);
        }
    }

    public class ByteAccumulator : ScalarAccumulator<byte>
    {
        public ByteAccumulator() : base(byte.MinValue, byte.MaxValue) { }
        protected override double ToDouble(byte v) { return v; }
        protected override byte FromDouble(double v) { return (byte)v; }
    }

    public class SByteAccumulator : ScalarAccumulator<sbyte>
    {
        public SByteAccumulator() : base(sbyte.MinValue, sbyte.MaxValue) { }
        protected override double ToDouble(sbyte v) { return v; }
        protected override sbyte FromDouble(double v) { return (sbyte)v; }
    }

    public class UShortAccumulator : ScalarAccumulator<ushort>
    {
        public UShortAccumulator() : base(ushort.MinValue, ushort.MaxValue) { }
        protected override double ToDouble(ushort v) { return v; }
        protected override ushort FromDouble(double v) { return (ushort)v; }
    }

    public class ShortAccumulator : ScalarAccumulator<short>
    {
        public ShortAccumulator() : base(short.MinValue, short.MaxValue) { }
        protected override double ToDouble(short v) { return v; }
        protected override short FromDouble(double v) { return (short)v; }
    }

    public class UIntAccumulator : ScalarAccumulator<uint>
    {
        public UIntAccumulator() : base(uint.MinValue, uint.MaxValue) { }
        protected override double ToDouble(uint v) { return v; }
        protected override uint FromDouble(double v) { return (uint)v; }
    }

    public class IntAccumulator : ScalarAccumulator<int>
    {
        public IntAccumulator() : base(int.MinValue, int.MaxValue) { }
        protected override double ToDouble(int v) { return v; }
        protected override int FromDouble(double v) { return (int)v; }
    }

    public class ULongAccumulator : ScalarAccumulator<ulong>
    {
        public ULongAccumulator() : base(ulong.MinValue, ulong.MaxValue) { }
        protected override double ToDouble(ulong v) { return v; }
        /// <summary>
        /// ulong.MaxValue as a double rounds up to 2^64, just past the type, so a sum clamped to
        /// that bound returns MaxValue instead of being cast.
        /// </summary>
        protected override ulong FromDouble(double v) { return v >= ulong.MaxValue ? ulong.MaxValue : (ulong)v; }
    }

    public class LongAccumulator : ScalarAccumulator<long>
    {
        public LongAccumulator() : base(long.MinValue, long.MaxValue) { }
        protected override double ToDouble(long v) { return v; }
        /// <summary>
        /// long.MaxValue as a double becomes 2^63, one past the type, so values at or above it
        /// return long.MaxValue; long.MinValue is exact and needs no check.
        /// </summary>
        protected override long FromDouble(double v) { return v >= long.MaxValue ? long.MaxValue : (long)v; }
    }

    /// <summary>
    /// No bounds are passed, so sums come back unrounded and unclamped.
    /// </summary>
    public class FloatAccumulator : ScalarAccumulator<float>
    {
        protected override double ToDouble(float v) { return v; }
        protected override float FromDouble(double v) { return (float)v; }
    }

    public class DoubleAccumulator : ScalarAccumulator<double>
    {
        protected override double ToDouble(double v) { return v; }
        protected override double FromDouble(double v) { return v; }
    }

    public class Vector4Accumulator : Accumulator<Vector4>
    {
        protected override void Split(Vector4 v, out double a, out double b, out double c, out double d) { a = v.x; b = v.y; c = v.z; d = v.w; }
        protected override Vector4 Make(double a, double b, double c, double d) { return new Vector4((float)a, (float)b, (float)c, (float)d); }
    }

    public class Vector3Accumulator : Accumulator<Vector3>
    {
        /// <summary>
        /// The fourth component stays zero and Make ignores it.
        /// </summary>
        protected override void Split(Vector3 v, out double a, out double b, out double c, out double d) { a = v.x; b = v.y; c = v.z; d = 0; }
        protected override Vector3 Make(double a, double b, double c, double d) { return new Vector3((float)a, (float)b, (float)c); }
    }

    public class Vector2Accumulator : Accumulator<Vector2>
    {
        protected override void Split(Vector2 v, out double a, out double b, out double c, out double d) { a = v.x; b = v.y; c = d = 0; }
        protected override Vector2 Make(double a, double b, double c, double d) { return new Vector2((float)a, (float)b); }
    }

    public class ColorAccumulator : Accumulator<Color>
    {
        protected override void Split(Color v, out double a, out double b, out double c, out double d) { a = v.r; b = v.g; c = v.b; d = v.a; }
        protected override Color Make(double a, double b, double c, double d) { return new Color((float)a, (float)b, (float)c, (float)d); }
    }

    public class Color32Accumulator : Accumulator<Color32>
    {
        protected override void Split(Color32 v, out double a, out double b, out double c, out double d) { a = v.r; b = v.g; c = v.b; d = v.a; }
        protected override Color32 Make(double a, double b, double c, double d) { return new Color32(ToByte(a), ToByte(b), ToByte(c), ToByte(d)); }
        /// <summary>
        /// Each channel is rounded and clamped: averaging 255 and 0 with Get(0.5f) gives 127.5,
        /// which rounds to the even 128.
        /// </summary>
        private static byte ToByte(double v) { return (byte)Math.Min(255, Math.Max(0, Math.Round(v))); }
    }
}
