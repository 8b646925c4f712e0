/*
 * Classifies a 3D direction by testing a value derived from its Y component against a threshold.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace MelveTro
{
    public static class GameWorld
    {
        public static bool IsPoleBar(Vector3 direction)
        {
            // Only Y matters here, so X and Z never change the result.
            return Vulpine.Data.Positive(direction.Y) < 0.7f;
        }
    }
}
