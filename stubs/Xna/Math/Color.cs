// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics.Color), written from the game's calls.
// XNA 3.1 keeps Color in the Graphics namespace; PackedValue is ARGB (A in the top byte, B in the lowest).
using System;
using System.Globalization;
using KnownColor = System.Drawing.KnownColor;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// 32-bit colour: R, G, B, A bytes packed as ARGB.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint packedValue;

        /// <summary>Creates an opaque colour from bytes.</summary>
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255) { }
        /// <summary>Creates a colour from bytes.</summary>
        public Color(byte r, byte g, byte b, byte a) { packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b; }
        /// <summary>Creates an opaque colour from 0..1 floats (clamped).</summary>
        public Color(Vector3 color) : this(ToByte(color.X), ToByte(color.Y), ToByte(color.Z), (byte)255) { }
        /// <summary>Creates a colour from 0..1 floats (clamped).</summary>
        public Color(Vector4 color) : this(ToByte(color.X), ToByte(color.Y), ToByte(color.Z), ToByte(color.W)) { }

        private static byte ToByte(float value) { return (byte)MathF.Round(MathHelper.Clamp(value, 0f, 1f) * 255f); }

        /// <summary>Red.</summary>
        public byte R { get { return (byte)(packedValue >> 16); } set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); } }
        /// <summary>Green.</summary>
        public byte G { get { return (byte)(packedValue >> 8); } set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); } }
        /// <summary>Blue.</summary>
        public byte B { get { return (byte)packedValue; } set { packedValue = (packedValue & 0xFFFFFF00u) | value; } }
        /// <summary>Alpha.</summary>
        public byte A { get { return (byte)(packedValue >> 24); } set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); } }
        /// <summary>The colour as 0xAARRGGBB.</summary>
        public uint PackedValue { get { return packedValue; } set { packedValue = value; } }

        /// <summary>R, G, B as 0..1 floats.</summary>
        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        /// <summary>R, G, B, A as 0..1 floats.</summary>
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        private static Color Known(KnownColor name)
        {
            System.Drawing.Color c = System.Drawing.Color.FromKnownColor(name);
            return new Color(c.R, c.G, c.B, c.A);
        }

        /// <summary>Named colour.</summary>
        public static Color AntiqueWhite => Known(KnownColor.AntiqueWhite);
        /// <summary>Named colour.</summary>
        public static Color Azure => Known(KnownColor.Azure);
        /// <summary>Named colour.</summary>
        public static Color Black => Known(KnownColor.Black);
        /// <summary>Named colour.</summary>
        public static Color Blue => Known(KnownColor.Blue);
        /// <summary>Named colour.</summary>
        public static Color BlueViolet => Known(KnownColor.BlueViolet);
        /// <summary>Named colour.</summary>
        public static Color Brown => Known(KnownColor.Brown);
        /// <summary>Named colour.</summary>
        public static Color CornflowerBlue => Known(KnownColor.CornflowerBlue);
        /// <summary>Named colour.</summary>
        public static Color Cyan => Known(KnownColor.Cyan);
        /// <summary>Named colour.</summary>
        public static Color DarkBlue => Known(KnownColor.DarkBlue);
        /// <summary>Named colour.</summary>
        public static Color DarkGray => Known(KnownColor.DarkGray);
        /// <summary>Named colour.</summary>
        public static Color DarkGreen => Known(KnownColor.DarkGreen);
        /// <summary>Named colour.</summary>
        public static Color DarkOrange => Known(KnownColor.DarkOrange);
        /// <summary>Named colour.</summary>
        public static Color DarkRed => Known(KnownColor.DarkRed);
        /// <summary>Named colour.</summary>
        public static Color DarkViolet => Known(KnownColor.DarkViolet);
        /// <summary>Named colour.</summary>
        public static Color Gold => Known(KnownColor.Gold);
        /// <summary>Named colour.</summary>
        public static Color Goldenrod => Known(KnownColor.Goldenrod);
        /// <summary>Named colour.</summary>
        public static Color Gray => Known(KnownColor.Gray);
        /// <summary>Named colour.</summary>
        public static Color Green => Known(KnownColor.Green);
        /// <summary>Named colour.</summary>
        public static Color Honeydew => Known(KnownColor.Honeydew);
        /// <summary>Named colour.</summary>
        public static Color Indigo => Known(KnownColor.Indigo);
        /// <summary>Named colour.</summary>
        public static Color Lavender => Known(KnownColor.Lavender);
        /// <summary>Named colour.</summary>
        public static Color LightBlue => Known(KnownColor.LightBlue);
        /// <summary>Named colour.</summary>
        public static Color LightCoral => Known(KnownColor.LightCoral);
        /// <summary>Named colour.</summary>
        public static Color LightGray => Known(KnownColor.LightGray);
        /// <summary>Named colour.</summary>
        public static Color Lime => Known(KnownColor.Lime);
        /// <summary>Named colour.</summary>
        public static Color LimeGreen => Known(KnownColor.LimeGreen);
        /// <summary>Named colour.</summary>
        public static Color Magenta => Known(KnownColor.Magenta);
        /// <summary>Named colour.</summary>
        public static Color Maroon => Known(KnownColor.Maroon);
        /// <summary>Named colour.</summary>
        public static Color Orange => Known(KnownColor.Orange);
        /// <summary>Named colour.</summary>
        public static Color OrangeRed => Known(KnownColor.OrangeRed);
        /// <summary>Named colour.</summary>
        public static Color PeachPuff => Known(KnownColor.PeachPuff);
        /// <summary>Named colour.</summary>
        public static Color Pink => Known(KnownColor.Pink);
        /// <summary>Named colour.</summary>
        public static Color Red => Known(KnownColor.Red);
        /// <summary>Named colour.</summary>
        public static Color SteelBlue => Known(KnownColor.SteelBlue);
        /// <summary>Named colour.</summary>
        public static Color Thistle => Known(KnownColor.Thistle);
        /// <summary>Named colour.</summary>
        public static Color Violet => Known(KnownColor.Violet);
        /// <summary>Named colour.</summary>
        public static Color White => Known(KnownColor.White);
        /// <summary>Named colour.</summary>
        public static Color Yellow => Known(KnownColor.Yellow);

        /// <summary>Equality.</summary>
        public static bool operator ==(Color a, Color b) { return a.packedValue == b.packedValue; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Color a, Color b) { return a.packedValue != b.packedValue; }
        /// <summary>Equality.</summary>
        public bool Equals(Color other) { return packedValue == other.packedValue; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Color c && this == c; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return packedValue.GetHashCode(); }
        /// <summary>"{R:r G:g B:b A:a}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A); }
    }
}
