using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Level;
using Vulpine.Character;

namespace MelveTro
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
         public static GameManager Game;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Game is assigned before Run so other code can reach the manager through Program.Game
            // while the loop is running.
            using (Game = new GameManager())
            {
                Game.Run();

                // Called after Run returns but still inside the using block, so settings are saved
                // before the manager is disposed.
                Shutdown();
            }
        }

        static void Shutdown()
        {
            GameData.SaveGameSettings();
        }
    }
}
