namespace Vulpine.Services
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Simple service container.
    /// 
    /// This can be used to register many different service types. It is useful
    /// when you want to group up a bunch of different services so you can pass
    /// them all around as a group, without havng to litter your code with a
    /// ton of different method parameters.
    /// </summary>
    public class ServiceContainer : IServiceProvider
    {
        #region Methods


        /// <summary>
        /// Adds a new service provider to the container.
        /// </summary>
        public void AddService<T>(T service)
        {
            // Keyed by the compile-time type T. Registering the same T twice throws from
            // Dictionary.Add.
            services.Add(typeof(T), service);
        }


        /// <summary>
        /// Gets a service provider from the container.
        /// </summary>
        public object GetService(Type serviceType)
        {
            // An unregistered type gives null rather than throwing. Lookups must use exactly the
            // type used at registration.
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
        #endregion


        #region Fields


        // Stores the set of registered service providers.
        Dictionary<Type, object> services = new Dictionary<Type, object>();
        #endregion
    }
}
