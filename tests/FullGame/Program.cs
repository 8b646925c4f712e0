using System;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace FullGame
{
    /// <summary>
    /// Runs the game's own entry point as the full game: the test's own call switches the billing
    /// stand-in's trial off. With the argument "debug" it also turns the game's debug mode on, and
    /// when the game has ended prints what its first scene held and the device's last back buffer.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            bool debug = Array.IndexOf(args, "debug") >= 0;
            Guide.SimulateTrialMode = false;
            MelveTro.Debug.IsDebugEnabled = debug;
            typeof(MelveTro.GameManager).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            if (!debug)
                return;
            Vulpine.Entity.Scene scene = MelveTro.GameScene.Scenes.FirstOrDefault();
            if (scene != null)
                Console.WriteLine("Scene " + scene.Tag + ": " + string.Join(", ", scene.Characters.Select(c => c.Name))
                    + "; weapons: " + scene.Weapons.Count);
            GraphicsDevice device = Vulpine.Graphics.Render.Device;
            Console.WriteLine("Back buffer " + device.PresentationParameters.BackBufferWidth + "x" + device.PresentationParameters.BackBufferHeight
                + ", viewport " + device.Viewport.Width + "x" + device.Viewport.Height + ", full screen " + device.PresentationParameters.IsFullScreen);
        }
    }
}
