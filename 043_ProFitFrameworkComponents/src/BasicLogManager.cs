/*
 * Hands out one shared logger per key from a process-wide cache guarded by a single lock, each
 * logger bound to a category of the common logger.
 */
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;

namespace ProFit.Framework.Components
{
    public class BasicLogManager
    {
        private static readonly Dictionary<string, IBasicLog> Instances = new Dictionary<string, IBasicLog>();
        private static readonly object InstanceLock = new object();

        /// <summary>
        /// Redirect to PRINOZO log level feature.
        /// </summary>
        public static void SetLogLevel(LogLevel level)
        {
            Logger.Common().SetLogLevel(level);
        }

        /// <summary>
        /// A name and a type's full name share one dictionary, so GetLogger("A.B") and a type whose
        /// full name is A.B return the same logger.
        /// </summary>
        public static IBasicLog GetLogger(string name)
        {
            lock (InstanceLock)
            {
                if (!Instances.TryGetValue(name, out var log))
                {
                    log = new Dormerex2LoggerImpl(Logger.Common().BindCategory(name));
                    Instances.Add(name, log);
                }

                return log;
            }
        }

        public static IBasicLog GetLogger(Type type)
        {
            lock (InstanceLock)
            {
                if (!Instances.TryGetValue(type.FullName, out var log))
                {
                    // The cache key is the full name but the category is the short name, so types
                    // named Foo in two namespaces get separate loggers with the same category.
                    log = new Dormerex2LoggerImpl(Logger.Common().BindCategory(type.Name));
                    Instances.Add(type.FullName, log);
                }

                return log;
            }
        }

        public static IBasicLog GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }
    }
}
