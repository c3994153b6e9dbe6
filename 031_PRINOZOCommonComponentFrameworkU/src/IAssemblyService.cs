/*
 * Puts reflection work behind one interface: loading an assembly by name, reading an assembly name
 * from a file, finding a type's assembly, opening embedded resource streams and creating
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Assembly access that tests can replace.
    /// </summary>
    public interface IAssemblyService
    {
        Assembly LoadAssembly(AssemblyName assemblyRef);

        AssemblyName GetAssemblyName(string assemblyFile);

        Assembly GetAssembly(Type type);

        Stream GetManifestResourceStream(Assembly assembly, string name);

        /// <summary>
        /// Limited to reference types by the class constraint.
        /// </summary>
        IEnumerable<T> CreateInstancesInAssembly<T>(Assembly assembly) where T : class;

        T CreateInstance<T>(Type type, BindingFlags bindingAttr, Binder binder, object[] arguments, CultureInfo culture);
    }
}
