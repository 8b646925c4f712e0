// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.GamerServices): the gamer services component, written from the game's calls.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Runs gamer services for the game: a plain component, since the stand-in's services need no
    /// per-frame work.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        /// <summary>Creates the component for the game.</summary>
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
