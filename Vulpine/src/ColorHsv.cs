/*
 * Holds a colour as hue, saturation and brightness floats, each on a 0..1 scale, and converts it
 * to and from XNA Color. FromRgb takes channels in the 0..255 byte range, turns hue from degrees
 * into a 0..1 value and divides brightness by 255. ToRgb takes the 0..1 values and scales the
 * result back to bytes. ColorHelp uses the pair for its hue and saturation edits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vulpine
{
    public struct ColorHsv
    {
        public float H;
        public float S;
        public float B;

        public ColorHsv(float Hue, float Satruation, float Brightness)
        {
            H = Hue;
            S = Satruation;
            B = Brightness;
        }

        public Color ToRgb()
        {
            return ToRgb(H, S, B);
        }
        public static Color ToRgb(float h, float s, float v)
        {
            // Hue 1 is the same angle as 0. Wrapping it keeps h * 6 below 6, so it lands in sector
            // 0 (red) instead of the final branch.
            if (h == 1)
                h = 0;

            double red;
            double green;
            double blue;


            // Zero saturation gives a grey at brightness v.
            if (s == 0)
            {
                red = v;
                green = v;
                blue = v;
            }
            else
            {
                double i;
                double fraction;
                double unequal;
                double comp1;
                double comp2;

                // The hue picks one of six 60-degree sectors, and fraction is the position inside
                // that sector. Example: h 0.5, s 1, v 1 gives sector 3 and fraction 0, which
                // yields red 0, green 1, blue 1 (cyan).
                h *= 6;
                i = Math.Floor(h);
                fraction = h - i;

                // unequal is the lowest channel. comp1 falls and comp2 rises as fraction goes
                // across the sector.
                unequal = v * (1 - s);
                comp1 = v * (1 - s * fraction);
                comp2 = v * (1 - s * (1 - fraction));

                if (i == 0)
                {
                    red = v;
                    green = comp2;
                    blue = unequal;
                }
                else if (i == 1)
                {
                    red = comp1;
                    green = v;
                    blue = unequal;
                }
                else if (i == 2)
                {
                    red = unequal;
                    green = v;
                    blue = comp2;
                }
                else if (i == 3)
                {
                    red = unequal;
                    green = comp1;
                    blue = v;
                }
                else if (i == 4)
                {
                    red = comp2;
                    green = unequal;
                    blue = v;
                }
                else
                {
                    red = v;
                    green = unequal;
                    blue = comp1;
                }
            }

            // Channels are truncated, not rounded, and the result is opaque.
            return new Color((byte)(red * 255), (byte)(green * 255), (byte)(blue * 255));
        }

        public static ColorHsv FromRgb(Color color)
        {
            return FromRgb(color.R, color.G, color.B);
        }
        public static ColorHsv FromRgb(float r, float g, float b)
        {
            float h = 0;
            float s = 0;

            float min;
            float max;

            min = Math.Min(r, Math.Min(g, b));
            max = Math.Max(r, Math.Max(g, b));

            float diff = max - min;


            // For black, saturation is 0, which also avoids dividing by max when it is zero.
            if (max == 0)
                s = 0;
            else
                s = diff / max;

            if (s == 0)
                h = 0;
            else
            {
                // The hue in degrees depends on which channel is largest, and red is checked first
                // on ties. Example: (0,255,255) gives 120 + 60 * 255 / 255 = 180, stored as 0.5.
                if (r == max)
                    h = 60 * (g - b) / diff;
                else if (g == max)
                    h = 120 + 60 * (b - r) / diff;
                else
                    h = 240 + 60 * (r - g) / diff;
            }

            // A red maximum with blue above green gives a negative angle. For (255,0,128) that is
            // about -30.1, which wraps to about 329.9.
            if (h < 0)
                h = h + 360f;

            return new ColorHsv(h / 360f, s, max / 255f);
        }
    }
}
