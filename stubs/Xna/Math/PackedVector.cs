// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics.PackedVector), written from the game's calls.
// The game sends these over the network, so host and client must pack and unpack identically.
using System;

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>
    /// Two signed normalised bytes: X in the low byte, Y in the high byte, each round(clamp(v, -1, 1) * 127).
    /// </summary>
    public struct NormalizedByte2 : IEquatable<NormalizedByte2>
    {
        private ushort packedValue;

        /// <summary>Packs a vector.</summary>
        public NormalizedByte2(Vector2 vector) : this(vector.X, vector.Y) { }
        /// <summary>Packs two floats.</summary>
        public NormalizedByte2(float x, float y) { packedValue = (ushort)(Pack(x) | (Pack(y) << 8)); }

        private static int Pack(float value) { return (int)MathF.Round(MathHelper.Clamp(value, -1f, 1f) * 127f) & 0xFF; }
        private static float Unpack(int value) { return Math.Max((sbyte)(byte)value / 127f, -1f); }

        /// <summary>The packed bits.</summary>
        public ushort PackedValue { get { return packedValue; } set { packedValue = value; } }

        /// <summary>Unpacks to a vector in -1..1.</summary>
        public Vector2 ToVector2() { return new Vector2(Unpack(packedValue), Unpack(packedValue >> 8)); }

        /// <summary>Equality.</summary>
        public static bool operator ==(NormalizedByte2 a, NormalizedByte2 b) { return a.packedValue == b.packedValue; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(NormalizedByte2 a, NormalizedByte2 b) { return a.packedValue != b.packedValue; }
        /// <summary>Equality.</summary>
        public bool Equals(NormalizedByte2 other) { return packedValue == other.packedValue; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is NormalizedByte2 n && this == n; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return packedValue; }
        /// <summary>The packed value in hex.</summary>
        public override string ToString() { return packedValue.ToString("X4"); }
    }

    /// <summary>
    /// One 16-bit IEEE half-precision float.
    /// </summary>
    public struct HalfSingle : IEquatable<HalfSingle>
    {
        private ushort packedValue;

        /// <summary>Packs a float.</summary>
        public HalfSingle(float value) { packedValue = BitConverter.HalfToUInt16Bits((Half)value); }

        /// <summary>The packed bits.</summary>
        public ushort PackedValue { get { return packedValue; } set { packedValue = value; } }

        /// <summary>Unpacks to a float.</summary>
        public float ToSingle() { return (float)BitConverter.UInt16BitsToHalf(packedValue); }

        /// <summary>Equality.</summary>
        public static bool operator ==(HalfSingle a, HalfSingle b) { return a.packedValue == b.packedValue; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(HalfSingle a, HalfSingle b) { return a.packedValue != b.packedValue; }
        /// <summary>Equality.</summary>
        public bool Equals(HalfSingle other) { return packedValue == other.packedValue; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is HalfSingle h && this == h; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return packedValue; }
        /// <summary>The unpacked value.</summary>
        public override string ToString() { return ToSingle().ToString(); }
    }
}
