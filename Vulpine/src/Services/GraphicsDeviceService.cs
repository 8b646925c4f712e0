namespace Vulpine.Services
{
    using System;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Graphics device service around an existing device.
    /// 
    /// A content manager finds its graphics device through IGraphicsDeviceService; this
    /// hands it the device the engine already created instead of creating one.
    /// </summary>
    public class GraphicsDeviceService : IGraphicsDeviceService
    {
        #region Methods


        /// <summary>
        /// Creates the service for the given device.
        /// </summary>
        public GraphicsDeviceService(GraphicsDevice device)
        {
            graphicsDevice = device;
        }


        /// <summary>
        /// Gets the device this service was created with.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }
        #endregion


        #region Events


        // The device belongs to the engine, not to this service, so none of these
        // events is raised here.

        /// <summary>
        /// Raised when the device is created.
        /// </summary>
        public event EventHandler DeviceCreated;

        /// <summary>
        /// Raised before the device is disposed.
        /// </summary>
        public event EventHandler DeviceDisposing;

        /// <summary>
        /// Raised after the device is reset.
        /// </summary>
        public event EventHandler DeviceReset;

        /// <summary>
        /// Raised before the device is reset.
        /// </summary>
        public event EventHandler DeviceResetting;
        #endregion


        #region Fields


        // The device handed in at construction.
        GraphicsDevice graphicsDevice;
        #endregion
    }
}
