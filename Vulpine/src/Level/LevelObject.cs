/*
 * Base for level items, holding editor-only hidden and selected flags that the content serializer
 * skips, plus a serialized bounding Cube.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Vulpine.Entity;
using Vulpine.Graphics;

namespace Vulpine.Level
{
    [Serializable]
    public class LevelObject
    {
        [ContentSerializerIgnore]
        public bool IsHidden;

        [ContentSerializerIgnore]
        public bool IsSelected;

        public Cube Bound;
    }
}
