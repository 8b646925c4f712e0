// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A texture.</summary>
    public abstract class Texture : IDisposable
    {
        /// <summary>The device.</summary>
        public GraphicsDevice GraphicsDevice { get; protected set; }

        /// <summary>Releases the texture.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A 2-D texture: keeps its size and the data given to SetData.
    /// </summary>
    public class Texture2D : Texture
    {
        private Array data;

        /// <summary>Makes a blank texture of a size.</summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
        }

        /// <summary>Width in pixels.</summary>
        public int Width { get; private set; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; private set; }

        /// <summary>Stores a copy of the pixel data.</summary>
        public void SetData<T>(T[] data) where T : struct
        {
            this.data = (T[])data.Clone();
        }

        /// <summary>Copies the stored pixel data out (zeros where none was set).</summary>
        public void GetData<T>(T[] data) where T : struct
        {
            T[] stored = this.data as T[];
            if (stored == null)
                Array.Clear(data, 0, data.Length);
            else
                Array.Copy(stored, data, Math.Min(stored.Length, data.Length));
        }
    }
}
