// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): written from the game's calls; nothing here is XNA's own code.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Services keyed by type.
    /// </summary>
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>Registers a service under a type.</summary>
        public void AddService(Type type, object provider)
        {
            services.Add(type, provider);
        }

        /// <summary>The service of a type, or null.</summary>
        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }
}
