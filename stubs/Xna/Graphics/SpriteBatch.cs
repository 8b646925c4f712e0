// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Draws sprites and text. Nothing is drawn: each DrawString text goes to the screen lines
    /// printed after the frame (see ScreenText).
    /// </summary>
    public class SpriteBatch : IDisposable
    {
        private bool saveState;
        private CullMode savedCullMode;

        /// <summary>Makes a sprite batch on a device.</summary>
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        /// <summary>The device.</summary>
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>Starts a batch.</summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            Begin(blendMode, sortMode, stateMode, Matrix.Identity);
        }

        /// <summary>Starts a batch with a transform; sets the cull mode sprites need.</summary>
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
        {
            saveState = stateMode == SaveStateMode.SaveState;
            savedCullMode = GraphicsDevice.RenderState.CullMode;
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        /// <summary>Queues a text.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            ScreenText.Add(text);
        }

        /// <summary>Queues a rotated, scaled text.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            ScreenText.Add(text);
        }

        /// <summary>Ends the batch (restoring the cull mode when begun with SaveState).</summary>
        public void End()
        {
            if (saveState)
                GraphicsDevice.RenderState.CullMode = savedCullMode;
        }

        /// <summary>Releases the batch.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A font with a fixed glyph size: every character is LineSpacing / 2 wide.
    /// </summary>
    public class SpriteFont
    {
        /// <summary>Makes a font whose lines are lineSpacing pixels apart.</summary>
        internal SpriteFont(int lineSpacing)
        {
            LineSpacing = lineSpacing;
        }

        /// <summary>Distance between lines.</summary>
        public int LineSpacing { get; set; }

        /// <summary>Extra space between characters.</summary>
        public float Spacing { get; set; }

        /// <summary>Size of a text: widest line by the number of lines.</summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            int widest = 0;
            foreach (string line in lines)
                widest = Math.Max(widest, line.Length);
            float width = widest * (LineSpacing / 2f) + Math.Max(0, widest - 1) * Spacing;
            return new Vector2(width, lines.Length * LineSpacing);
        }
    }

    /// <summary>
    /// The screen: the texts drawn in a frame, printed as one line to standard output when they
    /// differ from the last line printed: <c>[frame N] text | text | ...</c>.
    /// </summary>
    internal static class ScreenText
    {
        private static readonly System.Collections.Generic.List<string> texts = new System.Collections.Generic.List<string>();
        private static string lastPrinted = "";

        /// <summary>Collects a text of the current frame; a text drawn again at once (its shadow) counts once.</summary>
        internal static void Add(string text)
        {
            text = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
            if (texts.Count == 0 || texts[texts.Count - 1] != text)
                texts.Add(text);
        }

        /// <summary>Prints the frame's texts if they changed, then starts a new frame.</summary>
        internal static void EndFrame(long frame)
        {
            string joined = string.Join(" | ", texts);
            texts.Clear();
            if (joined == lastPrinted)
                return;
            lastPrinted = joined;
            Console.Out.WriteLine("[frame " + frame + "] " + joined);
            Console.Out.Flush();
        }
    }
}
