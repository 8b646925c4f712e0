/*
 * Static colour helpers for XNA Color and for the two-tone ColorSet, which pairs a shadow colour
 * with a light colour. Most operations come down to Mix: it interpolates RGB and then sets the
 * alpha again. Each ColorSet overload applies the same operation to Shadow and Light separately.
 * Hue and saturation changes round-trip through ColorHsv, and random colours draw each channel
 * from Data.Random.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vulpine
{
    [Serializable]
    public static class ColorHelp
    {
        public static Color Alpha(Color color, byte alpha)
        {
            return new Color(color.R, color.G, color.B, alpha);
        }
        /// <summary>
        /// ColorSet is a struct, so changing the parameter leaves the caller's copy as it was.
        /// Alpha only sets Light's A.
        /// </summary>
        public static ColorSet Alpha(ColorSet color, byte alpha)
        {
            color.Alpha = alpha;
            return color;
        }

        /// <summary>
        /// Shadow moves 60% toward black and Light 40% toward white. Example: a light channel of
        /// 100 becomes about 100 + 0.4 * 155 = 162.
        /// </summary>
        public static ColorSet Shine(ColorSet color)
        {
            return new ColorSet(
                Mix(color.Shadow, Color.Black, .6f),
                Mix(color.Light, Color.White, .4f));
        }
        public static ColorSet SoftShine(ColorSet color)
        {
            return new ColorSet(
                Mix(color.Shadow, Color.Black, .3f),
                Mix(color.Light, Color.White, .2f));
        }

        /// <summary>
        /// Extension form: the colour fills both slots, then gets the same Shine treatment.
        /// </summary>
        public static ColorSet Shine(this Color color)
        {
            return Shine(new ColorSet(color, color));
        }

        public static Color Darken(Color color, float amount)
        {
            return Mix(color, Color.Black, amount);
        }
        /// <summary>
        /// Unlike Mix, this interpolates alpha as well.
        /// </summary>
        public static Color Mix4(Color colorA, Color colorB, float amount)
        {
            return new Color(Vector4.Lerp(colorA.ToVector4(), colorB.ToVector4(), amount));
        }
        /// <summary>
        /// Only RGB is interpolated, and the result keeps colorA's alpha.
        /// </summary>
        public static Color Mix(Color colorA, Color colorB, float amount)
        {
            return Mix(colorA, colorB, colorA.A, amount);
        }
        public static Color Mix(Color colorA, Color colorB, byte alpha, float amount)
        {
            return Alpha(new Color(Vector3.Lerp(colorA.ToVector3(), colorB.ToVector3(), amount)), alpha);
        }
        /// <summary>
        /// Each half keeps its own alpha from colorA: Light from colorA.Light and Shadow from
        /// colorA.Shadow.
        /// </summary>
        public static ColorSet Mix(ColorSet colorA, ColorSet colorB, float amount)
        {
            return new ColorSet(Mix(colorA.Shadow, colorB.Shadow, amount), Mix(colorA.Light, colorB.Light, amount));
        }
        public static ColorSet Mix(ColorSet colorA, ColorSet colorB, byte alpha, float amount)
        {
            return Alpha(Mix(colorA, colorB, amount), alpha);
        }
        /// <summary>
        /// Each colour becomes the integer average of its channels. Example: (200,100,0) gives 100.
        /// </summary>
        public static ColorSet Desaturate(ColorSet color)
        {
            var Lum = (color.Light.R + color.Light.G + color.Light.B) / 3;
            var Lums = (color.Shadow.R + color.Shadow.G + color.Shadow.B) / 3;

            // Alpha is kept from Light through the last argument. The shadow colour is built
            // without alpha, so it is fully opaque.
            return new ColorSet((byte)Lums, (byte)Lums, (byte)Lums, (byte)Lum, (byte)Lum, (byte)Lum, color.Alpha);
        }

        public static Color FromHSL(float hue, float saturation, float lightness)
        {
            // ColorHsv.ToRgb uses the third value as HSV brightness on a 0..1 scale, and all three
            // values are on 0..1.
            return ColorHsv.ToRgb(hue, saturation, lightness);
        }

        public static ColorSet SetHue(ColorSet colorSet, float hue)
        {
            var light = ColorHsv.FromRgb(colorSet.Light);
            var shadow = ColorHsv.FromRgb(colorSet.Shadow);
            light.H = hue;
            shadow.H = hue;
            // Saturation and brightness stay as they were. ToRgb returns opaque colours, so the
            // set's original alpha is applied again.
            return Alpha(new ColorSet(shadow.ToRgb(), light.ToRgb()), colorSet.Alpha);
        }

        /// <summary>
        /// Saturation is clamped to 0..1. The hue offset is added on the same 0..1 scale and wraps
        /// past 1.
        /// </summary>
        public static ColorSet AddHueSat(ColorSet colorSet, float hue, float sat)
        {
            var light = ColorHsv.FromRgb(colorSet.Light);
            var shadow = ColorHsv.FromRgb(colorSet.Shadow);
            light.H = (light.H + hue) % 1f;
            light.S = MathHelper.Clamp(light.S + sat, 0, 1);
            shadow.H = (shadow.H + hue) % 1f;
            shadow.S = MathHelper.Clamp(shadow.S + sat, 0, 1);

            return Alpha(new ColorSet(shadow.ToRgb(), light.ToRgb()), colorSet.Alpha);
        }



        public static Color RandomColor()
        {
            // Each channel is drawn separately from Data.Random and cast to byte.
            return new Color((byte)Data.Random(256), (byte)Data.Random(256), (byte)Data.Random(256));
        }
        public static Color RandomColor(byte r, byte g, byte b)
        {
            // r, g and b are passed on as the per-channel arguments to Data.Random.
            return new Color((byte)Data.Random(r), (byte)Data.Random(g), (byte)Data.Random(b));
        }
    }
}
