/*
 * Creates one instance of every type in the executing assembly that implements T and has a public
 * parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    public static class ReflectionUtilities
    {
        public static IEnumerable<T> CreateInstancesInCurrentAssembly<T>() where T : class
        {
            // The query is deferred, so each enumeration builds fresh instances. The cast with as
            // cannot yield null, because every selected type implements T.
            return Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.GetInterfaces().Contains(typeof(T)) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => Activator.CreateInstance(t) as T);
        }
    }
}
