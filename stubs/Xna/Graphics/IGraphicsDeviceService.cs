// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Gives access to the graphics device.
    /// </summary>
    public interface IGraphicsDeviceService
    {
        /// <summary>The device.</summary>
        GraphicsDevice GraphicsDevice { get; }

        /// <summary>Raised when the device is created.</summary>
        event EventHandler DeviceCreated;

        /// <summary>Raised before the device is disposed.</summary>
        event EventHandler DeviceDisposing;

        /// <summary>Raised after the device is reset.</summary>
        event EventHandler DeviceReset;

        /// <summary>Raised before the device is reset.</summary>
        event EventHandler DeviceResetting;
    }
}
