/*
 * Provides one shared ContentManager able to load graphics content through Render.Device.
 */
namespace Vulpine
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Vulpine.Graphics;
    using Vulpine.Services;

    internal static class VulpineContent
    {
        private static ContentManager Create()
        {
            GraphicsDeviceService gsvc = new GraphicsDeviceService(Render.Device);
            GameServiceContainer sc = new GameServiceContainer();
            sc.AddService(typeof(IGraphicsDeviceService), gsvc);
            return new ContentManager(sc);
        }
        /// <summary>
        /// Create runs once during type initialization, no later than the first read of Content, so
        /// Render.Device must be set by then.
        /// </summary>
        public static ContentManager Content = Create();
    }
}
