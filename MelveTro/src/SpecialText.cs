/*
 * A Text that drifts by Movement on each update and can expire after a timed span. Its alpha fades
 * over the final part of that span, and IsClear is set once the span runs out. A text converted
 * implicitly has no time limit and only moves.
 */
using Vulpine;
using Vulpine.Input;
using Microsoft.Xna.Framework;

namespace MelveTro
{
    public class SpecialText
    {
        public Text Text;
        public Vector2 Movement;
        public float DisplaySpan;
        public int FadeOutPoint;
        public bool IsClear;

        public SpecialText(Text text, int duration)
            : this(text, duration, 0.5F, Vector2.Zero)
        { }

        public SpecialText(Text text, int duration, float fadeOutPercent)
            : this(text, duration, fadeOutPercent, Vector2.Zero)
        { }

        public SpecialText(Text text, int duration, float fadeOutPercent, Vector2 move)
        {
            this.Text = text;
            this.DisplaySpan = duration;
            // Example: duration 2000 with the default 0.5 gives FadeOutPoint 1000, so fading
            // starts once 1000 remain.
            this.FadeOutPoint = (int)(duration * fadeOutPercent);
            this.Movement = move;
        }

        public static implicit operator SpecialText(Text t)
        {
            // A duration of -1 makes Update return before any fading or countdown, so IsClear
            // never becomes true.
            return new SpecialText(t, -1);
        }

        public void Update()
        {
            this.Update(1F);
        }

        public void Update(float delta)
        {
            this.Text.Position += this.Movement * delta;

            if (DisplaySpan <= 0) return;

            if (DisplaySpan <= FadeOutPoint && FadeOutPoint > 0)
            {
                // The remaining fraction is scaled to 0–255 and truncated. For example, a span of
                // 500 against a point of 1000 gives 127.
                byte dest = (byte)((DisplaySpan / FadeOutPoint) * 255);

                // Alpha is only ever lowered, so a text that is already fainter is not brightened.
                if (dest < Text.Color.Light.A)
                    Text.Color.Light.A = dest;
                if (dest < Text.Color.Shadow.A)
                    Text.Color.Shadow.A = dest;
            }

            // Each unit of delta consumes 1000/60 ≈ 16.67. A duration of 1000 therefore lasts 60
            // updates at delta 1.
            DisplaySpan -= 1000F / 60F * delta;

            if (DisplaySpan <= 0)
                IsClear = true;
        }
    }
}
