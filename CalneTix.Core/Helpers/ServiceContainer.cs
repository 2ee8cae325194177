using System;
using System.Collections.Generic;

namespace CalneTix.Core.Helpers
{
    /// <summary>
    /// Registrations are keyed by exact type; registering the same type again replaces the earlier
    /// factory.
    /// </summary>
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, Lazy<object>> services = new Dictionary<Type, Lazy<object>>();

        /// <summary>
        /// Function that registers a service according  to a type
        /// </summary>
        /// <typeparam name="T">Ttpye of the service</typeparam>
        /// <param name="function"></param>
        public static void Register<T>(Func<T> function)
        {
            // The factory runs on first resolve and its result is reused; an exception it throws
            // is cached and rethrown.
            services[typeof(T)] = new Lazy<object>(() => function());
        }

        /// <summary>
        /// Resolves a service
        /// </summary>
        /// <typeparam name="T">Type of the service</typeparam>
        /// <returns></returns>
        public static T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>
        /// Service that resolves a service by using the type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Resolve(Type type)
        {
            Lazy<object> service;

            // Unregistered types throw rather than returning null.
            services.TryGetValue(type, out service);
            if (service != null)
                return service.Value;
            else
                throw new Exception("Service not found!");
        }
    }
}
