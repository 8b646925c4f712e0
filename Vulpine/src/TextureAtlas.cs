using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;

namespace Vulpine
{
    /// <summary>
    /// The TextureAtlas is used to organize textures and manages new entries.
    /// TextureAtlases can also save themselves into files, and load thems via
    /// files (via static method TextureAtlas.Load).
    /// </summary>
    public class TextureAtlas
    {
        /// <summary>
        /// The data to be used to create a Texture.
        /// </summary>
        public uint[] Data;
        /// <summary>
        /// The texture size.
        /// </summary>
        public uint Size;

        /// <summary>
        /// The image associated with this TextureAtlas.
        /// </summary>
        public Texture2D Texture;

        public TextureAtlas()
        {
        }



        // various search indeces
        public SortedList<string, SortedList<string, TextureImage>> Image 
            = new SortedList<string, SortedList<string, TextureImage>>();

        /// <summary>
        /// Save this TextureAtlas as a binary file. If the file is already
        /// made, it will overwrite the file.
        /// </summary>
        /// <param name="file">The path to save this TextureAtlas.</param>
        public void Save(string file)
        {
            // FileMode.Create truncates any existing file.
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                BinaryWriter writer = new BinaryWriter(fs);
                // size
                writer.Write(Size);

                // data
                for (int i = 0; i < Data.Length; i++)
                {
                    writer.Write(Data[i]);
                }

                // atlas count
                writer.Write(Image.Count);
                // SortedList keys come out in sorted order, so the file order is deterministic.
                for (int i = 0; i < Image.Count; i++)
                {
                    string curKey = Image.Keys[i];
                    // category
                    writer.Write(curKey);

                    // images count
                    writer.Write(Image[curKey].Count);

                    for (int j = 0; j < Image[curKey].Count; j++)
                    {
                        // Filename and Texture are not written; only the name, width, height and
                        // texture coordinate are stored.
                        string imageName = Image[curKey].Keys[j];
                        TextureImage ti = Image[curKey][imageName];

                        // image name
                        writer.Write(imageName);

                        // image width, height, texcoordX, texcoordY
                        writer.Write(ti.Width);
                        writer.Write(ti.Height);
                        writer.Write(ti.TextureCoordinate.X);
                        writer.Write(ti.TextureCoordinate.Y);
                    }
                }
                writer.Close();
            }
        }

        /// <summary>
        /// Load a TextureAtlas from a binary file.
        /// </summary>
        public static TextureAtlas Load(string file)
        {
            TextureAtlas ret = new TextureAtlas();
            using (Stream input = System.IO.File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryReader reader = new BinaryReader(input);
                ret.Size = reader.ReadUInt32();

                // data
                ret.Data = new uint[ret.Size * ret.Size];
                for (int i = 0; i < ret.Data.Length; i++)
                {
                    ret.Data[i] = reader.ReadUInt32();
                }

                // atlas count
                ret.Image = new SortedList<string, SortedList<string, TextureImage>>();
                int atlasLen = reader.ReadInt32();
                for (int i = 0; i < atlasLen; i++)
                {
                    string curKey = reader.ReadString();
                    // Add throws on a duplicate category key.
                    ret.Image.Add(curKey, new SortedList<string, TextureImage>());

                    // image count
                    int imageLen = reader.ReadInt32();
                    for (int j = 0; j < imageLen; j++)
                    {
                        string imageName = reader.ReadString();

                        TextureImage img = new TextureImage();
                        int width        = reader.ReadInt32();
                        int height       = reader.ReadInt32();
                        float texCoordX  = reader.ReadSingle();
                        float texCoordY  = reader.ReadSingle();
                        // filename is missing here, will need to create a 
                        // base directory again
                        img.Set(width, height, texCoordX, texCoordY, imageName, curKey, null);
                        // Add also throws on a duplicate image name within a category.
                        ret.Image[curKey].Add(imageName, img);
                    }
                }
                reader.Close();
            }
            return ret;
        }
    }
}
