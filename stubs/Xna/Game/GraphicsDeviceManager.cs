// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): written from the game's calls; nothing here is XNA's own code.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Creates and configures the game's graphics device (a stand-in device that draws nothing).
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable
    {
        private GraphicsDevice device;

        /// <summary>Makes the manager of a game and registers it in the game's services.</summary>
        public GraphicsDeviceManager(Game game)
        {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            PreferredBackBufferFormat = SurfaceFormat.Color;
            PreferredDepthStencilFormat = DepthFormat.Depth24;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.GraphicsManager = this;
        }

        /// <summary>The device; made by Game.Run before Initialize.</summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return device; }
        }

        /// <summary>Back buffer width applied by ApplyChanges.</summary>
        public int PreferredBackBufferWidth { get; set; }

        /// <summary>Back buffer height applied by ApplyChanges.</summary>
        public int PreferredBackBufferHeight { get; set; }

        /// <summary>Back buffer format.</summary>
        public SurfaceFormat PreferredBackBufferFormat { get; set; }

        /// <summary>Depth/stencil format.</summary>
        public DepthFormat PreferredDepthStencilFormat { get; set; }

        /// <summary>Whether multisampling is wanted.</summary>
        public bool PreferMultiSampling { get; set; }

        /// <summary>Whether presentation waits for the vertical retrace.</summary>
        public bool SynchronizeWithVerticalRetrace { get; set; }

        /// <summary>Whether the game runs full screen.</summary>
        public bool IsFullScreen { get; set; }

        /// <summary>Raised when the device is created.</summary>
        public event EventHandler DeviceCreated;

        /// <summary>Raised before the device is disposed.</summary>
        public event EventHandler DeviceDisposing;

        /// <summary>Raised after the device is reset.</summary>
        public event EventHandler DeviceReset;

        /// <summary>Raised before the device is reset.</summary>
        public event EventHandler DeviceResetting;

        /// <summary>Applies the preferred settings to the device (making it if there is none).</summary>
        public void ApplyChanges()
        {
            if (device == null)
            {
                CreateDevice();
                return;
            }

            if (DeviceResetting != null)
                DeviceResetting(this, EventArgs.Empty);
            device.Reset(MakeParameters());
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        /// <summary>Makes the device from the preferred settings.</summary>
        internal void CreateDevice()
        {
            device = new GraphicsDevice(MakeParameters());
            if (DeviceCreated != null)
                DeviceCreated(this, EventArgs.Empty);
        }

        private PresentationParameters MakeParameters()
        {
            PresentationParameters parameters = new PresentationParameters();
            parameters.BackBufferWidth = PreferredBackBufferWidth;
            parameters.BackBufferHeight = PreferredBackBufferHeight;
            parameters.BackBufferFormat = PreferredBackBufferFormat;
            parameters.AutoDepthStencilFormat = PreferredDepthStencilFormat;
            parameters.IsFullScreen = IsFullScreen;
            return parameters;
        }

        /// <summary>Releases the device.</summary>
        public void Dispose()
        {
            if (device != null && DeviceDisposing != null)
                DeviceDisposing(this, EventArgs.Empty);
            device = null;
        }
    }
}
