// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Content): written from the game's calls; nothing here is XNA's own code.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads assets. Names resolve under the program's folder joined with RootDirectory, with
    /// '\' read as '/'. Texture2D comes from "&lt;asset&gt;.png" (its size read from the PNG header),
    /// SpriteFont and Effect need no file, any other type is read from "&lt;asset&gt;.json"
    /// (see ContentJson).
    /// </summary>
    public class ContentManager : IDisposable
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        /// <summary>Makes a manager whose assets lie under the program's folder.</summary>
        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, "")
        {
        }

        /// <summary>Makes a manager whose assets lie under a root folder.</summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        /// <summary>The services (the graphics device service among them).</summary>
        public IServiceProvider ServiceProvider { get; private set; }

        /// <summary>The folder assets are found in, relative to the program's folder.</summary>
        public string RootDirectory { get; set; }

        /// <summary>Loads an asset once; later loads of the same name give the same object.</summary>
        public virtual T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            object asset;
            if (loaded.TryGetValue(key, out asset))
                return (T)asset;
            T result = ReadAsset<T>(assetName, null);
            loaded.Add(key, result);
            return result;
        }

        /// <summary>Reads an asset anew, bypassing the cache.</summary>
        protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
        {
            string path = Path.Combine(AppContext.BaseDirectory, (RootDirectory ?? "").Replace('\\', '/'), assetName.Replace('\\', '/'));
            Type type = typeof(T);

            if (type == typeof(SpriteFont))
                return (T)(object)new SpriteFont(path.EndsWith("GiantFont") ? 72 : path.EndsWith("DebugFont") ? 16 : 32);
            if (type == typeof(Effect))
                return (T)(object)new Effect(Path.GetFileName(path));
            if (type == typeof(Texture2D))
            {
                byte[] header = new byte[24];
                using (FileStream stream = OpenAsset(assetName, path + ".png"))
                    stream.ReadExactly(header, 0, 24);
                int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
                IGraphicsDeviceService service = ServiceProvider == null ? null : (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                return (T)(object)new Texture2D(service == null ? null : service.GraphicsDevice, width, height);
            }

            string json;
            using (FileStream stream = OpenAsset(assetName, path + ".json"))
            using (StreamReader reader = new StreamReader(stream))
                json = reader.ReadToEnd();
            return (T)ContentJson.Read(type, json);
        }

        private static FileStream OpenAsset(string assetName, string file)
        {
            if (!File.Exists(file))
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found: " + file);
            return File.OpenRead(file);
        }

        /// <summary>Forgets the loaded assets.</summary>
        public virtual void Unload()
        {
            loaded.Clear();
        }

        /// <summary>Releases the manager.</summary>
        public void Dispose()
        {
            Unload();
        }
    }
}
