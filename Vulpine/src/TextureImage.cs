using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Vulpine
{
    /// <summary>
    /// A TextureImage is the small image data that exists inside of a TextureAtlas.
    /// </summary>
    public class TextureImage
    {
        /// <summary>
        /// The Texture is the image data. OpenGL or DirectX texture.
        /// </summary>
        private Texture2D texture;
        /// <summary>
        /// The base Texture2D of this image.
        /// May be null as Not all TextureImages are stored on the GPU at all times.
        /// Currently, no ContentManager exists in Haggard Engine to automatically
        /// manage LRU-ish Textures.
        /// </summary>
        public Texture2D Texture
        {
            get { return texture; }
        }

        /// <summary>
        /// The Name of this image, used as the Key in a TextureAtlas.Image's respective SortedList.
        /// </summary>
        private string name;
        /// <summary>
        /// The Name of this image, used as the Key in a TextureAtlas.Image's respective SortedList.
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// The Category of this image, used to maintain multiple-keyed indecies of Atlases.
        /// </summary>
        private string category;
        /// <summary>
        /// The Category of this image, used to maintain multiple-keyed indecies of Atlases.
        /// </summary>
        public string Category
        {
            get { return category; }
        }
        /// <summary>
        /// The local path to find the image file.
        /// </summary>
        private string filename;
        /// <summary>
        /// The Filename where this image will be saved in. 
        /// Relative to the directory the game is running in.
        /// </summary>
        public string Filename
        {
            get { return filename; }
        }
        // size of the image
        private int width;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        private int height;
        public int Height
        {
            get { return height; }
            set { height = value; }
        }
        /// <summary>
        /// The Position where this image starts within the texture atlas.
        /// </summary>
        public Vector2 TextureCoordinate;

        /// <summary>
        /// A TextureImage is the small image data that exists inside of a TextureAtlas.
        /// </summary>
        public TextureImage()
        {
        }

        /// <summary>
        /// Return the Width, Height as Vector2.
        /// </summary>
        public Vector2 GetSize()
        {
            return new Vector2(Width, Height);
        }
        /// <summary>
        /// Set the internal Texture with a new Texture2D, and record its dimensions.
        /// </summary>
        private TextureImage Set(Texture2D newTexture, string imgName, string imgCategory, string file)
        {
            this.texture = newTexture;
            this.name = imgName;
            this.category = imgCategory;
            this.filename = file;

            width = newTexture.Width;
            height = newTexture.Height;
            return this;
        }

        /// <summary>
        /// Set the image position with the following width, height, x-position, y-position
        /// </summary>
        public void Set(int w, int h, float x, float y, string imgName, string imgCategory, string file)
        {
            this.name = imgName;
            this.category = imgCategory;
            this.filename = file;
            this.width = w;
            this.height = h;
            this.TextureCoordinate = new Vector2(x, y);
        }

        /// <summary>
        /// Load an image with size information, and location within an atlas.
        /// </summary>
        /// <returns>A new TextureImage with the loaded Texture as its Texture.</returns>
        public static TextureImage Load(Texture2D tex, string imgName, string imgCategory, string file)
        {
            TextureImage ret = new TextureImage();
            ret.Set(tex, imgName, imgCategory, file);
            return ret;
        }

        public override string ToString()
        {
            // Returns null for images that have not been Set.
            return name;
        }
    }
}
