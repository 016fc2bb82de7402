using System;
using System.Collections.Generic;

namespace Tormera.Common
{
    /// <summary>
    /// Named factories that the program registers at start-up, such as the controllers of a
    /// device's windows, and that the library asks for by name.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly Dictionary<string, Func<object>> Factories = new Dictionary<string, Func<object>>();

        /// <summary>
        /// A later registration under the same type and name replaces the earlier one.
        /// </summary>
        public static void Register<T>(string name, Func<T> create) where T : class
        {
            lock (Factories)
            {
                Factories[Key<T>(name)] = create;
            }
        }

        /// <summary>
        /// Null (the type's default) when nothing is registered for that type under that name.
        /// </summary>
        public static T TryGetInstance<T>(string name)
        {
            Func<object> create;
            lock (Factories)
            {
                if (!Factories.TryGetValue(Key<T>(name), out create)) return default(T);
            }
            return (T) create();
        }

        private static string Key<T>(string name)
        {
            return typeof(T).FullName + "|" + name;
        }
    }
}
