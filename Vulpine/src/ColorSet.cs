using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vulpine
{
    /// <summary>
    /// A shadow and light pair. Alpha is carried on Light only; Shadow stays opaque when built from
    /// bytes.
    /// </summary>
    [Serializable]
    public struct ColorSet
    {
        public Color Light, Shadow;

        /// <summary>
        /// Blends the two sets halfway rather than summing them. The result keeps a's per-tone
        /// alpha.
        /// </summary>
        public static ColorSet operator +(ColorSet a, ColorSet b)
        {
            return ColorHelp.Mix(a, b, .5f);
        }
        /// <summary>
        /// Compares full colours including alpha, so sets that differ only in alpha are not equal.
        /// </summary>
        public static bool operator ==(ColorSet a, ColorSet b)
        {
            return a.Light == b.Light && a.Shadow == b.Shadow;
        }
        public static bool operator !=(ColorSet a, ColorSet b)
        {
            return !(a == b);
        }

        public ColorSet(Color solidColor)
        {
            Light = solidColor;
            Shadow = solidColor;
        }
        /// <summary>
        /// Note the argument order: shadow first, then light.
        /// </summary>
        public ColorSet(Color shadow, Color light)
        {
            Light = light;
            Shadow = shadow;
        }
        public ColorSet(byte rs, byte gs, byte bs, byte rl, byte gl, byte bl) : this(rs, gs, bs, rl, gl, bl, 255)
        {

        }
        /// <summary>
        /// The alpha goes to Light only. Shadow is built without an alpha argument and stays
        /// opaque.
        /// </summary>
        public ColorSet(byte rs, byte gs, byte bs, byte rl, byte gl, byte bl, byte a)
        {
            Light = new Color(rl, gl, bl, a);
            Shadow = new Color(rs, gs, bs);
        }
        /// <summary>
        /// Reads and writes Light.A. Shadow's alpha is never touched here.
        /// </summary>
        public byte Alpha
        {
            get
            {
                return Light.A;
            }
            set
            {
                Light = new Color(Light.R, Light.G, Light.B, value);
            }
        }
        #region Presets


        /// <summary>
        /// A white black pair
        /// </summary>
        public static ColorSet Normal = new ColorSet(Color.Black, Color.White);
        /// <summary>
        /// A dark white pair
        /// </summary>
        public static ColorSet White = new ColorSet(new Color(125, 125, 125), new Color(255, 255, 255));
        /// <summary>
        /// A dark black pair
        /// </summary>
        public static ColorSet Black = new ColorSet(Color.Black, new Color(30, 30, 30));
        /// <summary>
        /// A dark gray lgiht gray pair
        /// </summary>
        public static ColorSet Gray = new ColorSet(ColorHelp.Darken(Color.Gray, .3f), Color.LightGray);
        /// <summary>
        /// A dark red red pair
        /// </summary>
        public static ColorSet Red = new ColorSet(new Color(80, 0, 0), new Color(160, 20, 20));
        /// <summary>
        /// A dark blue blue pair
        /// </summary>
        public static ColorSet Blue = new ColorSet(new Color(0, 0, 70), new Color(20, 20, 160));
        /// <summary>
        /// A dark yellow yellow pair
        /// </summary>
        public static ColorSet Yellow = new ColorSet(new Color(100, 100, 0), new Color(215, 215, 0));
        /// <summary>
        /// A dark green green pair
        /// </summary>
        public static ColorSet Green = new ColorSet(new Color(0, 30, 0), new Color(0, 160, 0));
        /// <summary>
        /// A darkish orange pair
        /// </summary>
        public static ColorSet Orange = new ColorSet(Color.DarkOrange, Color.Orange);
        /// <summary>
        /// A mixed red and blue pair
        /// </summary>
        public static ColorSet Purple = ColorHelp.Mix(ColorSet.Red, ColorSet.Blue, .5f);
        /// <summary>
        /// A solid black color
        /// </summary>
        public static ColorSet SolidBlack = new ColorSet(Color.Black);
        /// <summary>
        /// A solid white color
        /// </summary>
        public static ColorSet SolidWhite = new ColorSet(Color.White);
        /// <summary>
        /// A solid gray color
        /// </summary>
        public static ColorSet SolidGray = new ColorSet(Color.Gray);
        /// <summary>
        /// Black shadow with a dark gray light, fully opaque.
        /// </summary>
        public static ColorSet DisabledGray = new ColorSet(0, 0, 0, 70, 70, 70);
        /// <summary>
        /// A very dark red with another orange red pair
        /// </summary>
        public static ColorSet SynolinRed = new ColorSet(new Color(60, 0, 0), new Color(165, 70, 10));
        /// <summary>
        /// A dark gray gray pair
        /// </summary>
        public static ColorSet Keyboard = new ColorSet(ColorHelp.Darken(Color.Gray, .7f), ColorHelp.Darken(Color.Gray, .3f));


        #endregion
    }
}
