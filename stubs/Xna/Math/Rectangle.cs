// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): Rectangle, written from the game's calls.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Integer rectangle: X, Y of the top-left corner, Width and Height.
    /// </summary>
    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        /// <summary>Top-left corner and size.</summary>
        public int X, Y, Width, Height;

        /// <summary>Creates a rectangle.</summary>
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }


        /// <summary>Grows the rectangle by the amounts on each side, keeping its centre.</summary>
        public void Inflate(int horizontalAmount, int verticalAmount)
        {
            X -= horizontalAmount;
            Y -= verticalAmount;
            Width += horizontalAmount * 2;
            Height += verticalAmount * 2;
        }

        /// <summary>Equality.</summary>
        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        /// <summary>Equality.</summary>
        public bool Equals(Rectangle other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Rectangle r && this == r; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return X ^ Y ^ Width ^ Height; }
        /// <summary>"{X:x Y:y Width:w Height:h}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height); }
    }
}
