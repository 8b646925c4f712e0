/*
 * Holds one appearance slot of a level: a texture index and a ColorSet whose Shadow and Light
 * colors can be read or set directly; only the two private fields are written by the content
 * serializer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Entity;

namespace Vulpine.Level
{
    [Serializable]
    public struct LevelDesign
    {
        [ContentSerializerIgnore]
        public ColorSet Color { get { return color; } set { color = value; } }

        [ContentSerializerIgnore]
        public Color Shadow { get { return color.Shadow; } set { color.Shadow = value; } }

        [ContentSerializerIgnore]
        public Color Light { get { return color.Light; } set { color.Light = value; } }

        [ContentSerializerIgnore]
        public int TextureID { get { return textureID; } set { textureID = value; } }

        [ContentSerializer]
        private int textureID;

        [ContentSerializer]
        private ColorSet color;
    }
}
