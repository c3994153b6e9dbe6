/*
 * Wraps reflection calls on assemblies behind an instance reached through a shared Common
 * property, so callers can depend on IAssemblyService instead of static APIs. Most methods forward
 * directly; CreateInstancesInAssembly builds objects for the types that implement a given
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    public class AssemblyService : IAssemblyService
    {
        private static AssemblyService _common;

        public static IAssemblyService Common => ThreadSafe.LazyInit(ref _common);

        public Assembly LoadAssembly(AssemblyName assemblyRef)
        {
            return Assembly.Load(assemblyRef);
        }

        public AssemblyName GetAssemblyName(string assemblyFile)
        {
            return AssemblyName.GetAssemblyName(assemblyFile);
        }

        public Assembly GetAssembly(Type type)
        {
            return Assembly.GetAssembly(type);
        }

        public Stream GetManifestResourceStream(Assembly assembly, string name)
        {
            return assembly.GetManifestResourceStream(name);
        }

        public IEnumerable<T> CreateInstancesInAssembly<T>(Assembly assembly) where T : class
        {
            // Only types that list T among their interfaces and have a public parameterless
            // constructor are kept, so a T that is a class never matches. The Where and Select run
            // lazily, so new instances are created each time the result is enumerated.
            return assembly.GetTypes()
                           .Where(t => t.GetInterfaces()
                                        .Contains(typeof(T)) &&
                                       t.GetConstructor(Type.EmptyTypes) != null)
                           .Select(t => Activator.CreateInstance(t) as T);
        }

        public T CreateInstance<T>(Type type, BindingFlags bindingAttr, Binder binder, object[] arguments, CultureInfo culture)
        {
            // The cast throws InvalidCastException when the created object is not a T.
            return (T)Activator.CreateInstance(type, bindingAttr, binder, arguments, culture);
        }
    }
}
