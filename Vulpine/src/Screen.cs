/*
 * Loads five named fonts from content into static fields. Text pairs a font, string, scale,
 * position and light/shadow ColorSet to measure, place and draw a string, optionally with a
 * two-step drop shadow. All drawing uses SpriteEffects.FlipVertically.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Vulpine
{
    public static class TextFont
    {
        /// <summary>
        /// Null until LoadFonts runs, which needs VulpineContent.Content ready; a Text constructed
        /// with a null font throws.
        /// </summary>
        public static SpriteFont DebugFont;
        public static SpriteFont FelixFont;
        public static SpriteFont NumberFont;
        public static SpriteFont GiantFont;
        public static SpriteFont CinemaFont;

        public static void LoadFonts()
        {
            DebugFont = VulpineContent.Content.Load<SpriteFont>("Content\\Font\\DebugFont");
            FelixFont = VulpineContent.Content.Load<SpriteFont>("Content\\Font\\FelixFont");
            NumberFont = VulpineContent.Content.Load<SpriteFont>("Content\\Font\\NumberFont");
            GiantFont = VulpineContent.Content.Load<SpriteFont>("Content\\Font\\GiantFont");
            CinemaFont = VulpineContent.Content.Load<SpriteFont>("Content\\Font\\CinemaFont");
        }
    }

    public class Text : ICloneable
    {
        private SpriteFont font;
        /// <summary>
        /// Light colours the text and Shadow its drop shadow; the Alpha setter writes both alphas.
        /// </summary>
        public ColorSet Color;
        public Vector2 Position;
        private string textString;
        /// <summary>
        /// Multiplies the measured size and the drawn glyphs.
        /// </summary>
        public float Scale;

        /// <summary> Ajust both shadow and light alphas at once. </summary>
        public byte Alpha { set { Color.Light.A = value; Color.Shadow.A = value; } }
        public float Width { get { return Size.X; } }
        public float Height { get { return Size.Y; } }
        public float X { get { return Position.X; } set { Position.X = value; } }
        public float Y { get { return Position.Y; } set { Position.Y = value; } }
        public SpriteFont Font { get { return font; } }
        /// <summary>
        /// Zero when either the string or the font is null, so placement math then has no offset.
        /// </summary>
        public Vector2 Size { get { return textString == null || font == null ? Vector2.Zero : font.MeasureString(textString) * Scale; } }
        public Rectangle GetRectangle() { return new Rectangle((int)X, (int)Y, (int)Width, (int)Height); }
        public string String { get { return textString; } set { textString = value; } }

        /// <summary>
        /// Makes the instance Draw and DrawShadowed calls do nothing; the static overloads ignore
        /// it.
        /// </summary>
        public bool IsHidden;
        
        public Text(SpriteFont textFont, string str, ColorSet color)
            : this(textFont, str, 1, Vector2.Zero, Vector2.Zero, color) { }

        public Text(SpriteFont textFont, string str, float scale, ColorSet color)
            : this(textFont, str, scale, Vector2.Zero, Vector2.Zero, color) { }

        public Text(SpriteFont textFont, string str, Vector2 pos, ColorSet color)
            : this(textFont, str, 1, pos, Vector2.Zero, color) { }

        public Text(SpriteFont textFont, string str, float scale, Vector2 pos, ColorSet color)
            : this(textFont, str, scale, pos, Vector2.Zero, color) { }

        /// <summary>
        /// Origin is a fraction of the text's size subtracted from pos. For example, (0.5, 0.5)
        /// centres the text on pos and (1, 0) right-aligns it.
        /// </summary>
        public Text(SpriteFont textFont, string str, float scale, Vector2 pos, Vector2 origin, ColorSet color)
        {
            if (textFont == null)
                throw new NullReferenceException();

            Color = color;
            Position = pos;
            font = textFont;
            Position = pos;
            textString = str;
            Scale = scale;
            Position -= Size * origin;
        }

        /// <summary>
        /// The string is assigned before measuring so that the origin offset uses the new size.
        /// </summary>
        public void Set(string str, Vector2 pos, Vector2 origin)
        {
            this.String = str;
            Position = pos - Size * origin;
        }

        /// <summary>
        /// Centres horizontally on x and keeps the current Y.
        /// </summary>
        public void SetCentered(string str, float x)
        {
            this.String = str;
            Position = new Vector2(x, Position.Y) - Size * Vector2.UnitX * 0.5f;
        }

        public void SetCentered(string str, float x, float y)
        {
            this.String = str;
            Position = new Vector2(x, y) - Size * 0.5f;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (IsHidden) return;

            Draw(spriteBatch, font, textString, Position, Scale, Color.Light);
        }

        public void DrawShadowed(SpriteBatch spriteBatch)
        {
            if (IsHidden) return;

            DrawShadowed(spriteBatch, font, String, Position, Scale, Color);
        }

        public void DrawShadowed(SpriteBatch spriteBatch, Vector2 pos)
        {
            if (IsHidden) return;

            DrawShadowed(spriteBatch, font, String, pos, Scale, Color);
        }

        public static void Draw(SpriteBatch spriteBatch, SpriteFont font, string str, Vector2 pos, Color color)
        {
            Draw(spriteBatch, font, str, pos, 1, color);
        }

        public static void Draw(SpriteBatch spriteBatch, SpriteFont font, string str, Vector2 pos, float scale, Color color)
        {
            if (str == null) return;
            if (font == null) return;

            // Rotation 0 and origin zero; the text is drawn flipped vertically.
            spriteBatch.DrawString(font, str, pos, color, 0, Vector2.Zero, scale,
                SpriteEffects.FlipVertically, 0);
        }

        /// <summary>
        /// The origin offset uses the unscaled string size, measured before the scale is applied.
        /// </summary>
        public static void DrawShadowed(SpriteBatch spriteBatch, SpriteFont font, string str, Vector2 pos, Vector2 origin, float scale, ColorSet color)
        {
            pos -= font.MeasureString(str) * origin;
            DrawShadowed(spriteBatch, font, str, pos, scale, color);
        }

        /// <summary>
        /// Two shadow copies offset by (-1, -1) and (-2, -2) are drawn first, so the light text
        /// lands on top.
        /// </summary>
        public static void DrawShadowed(SpriteBatch spriteBatch, SpriteFont font, string str, Vector2 pos, float scale, ColorSet color)
        {
            Draw(spriteBatch, font, str, pos - Vector2.One * 1, scale, color.Shadow);
            Draw(spriteBatch, font, str, pos - Vector2.One * 2, scale, color.Shadow);
            Draw(spriteBatch, font, str, pos, scale, color.Light);
        }

        /// <summary>
        /// A memberwise copy; the font reference is shared with the original.
        /// </summary>
        public object Clone()
        {
            return base.MemberwiseClone();
        }
    }
}
