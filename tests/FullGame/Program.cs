using System;
using Microsoft.Xna.Framework.GamerServices;

namespace FullGame
{
    /// <summary>
    /// Runs the game's own entry point as the full game: the test's own call switches the billing
    /// stand-in's trial off. With the argument "debug" it also turns the game's debug mode on.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Guide.SimulateTrialMode = false;
            MelveTro.Debug.IsDebugEnabled = Array.IndexOf(args, "debug") >= 0;
            typeof(MelveTro.GameManager).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
        }
    }
}
