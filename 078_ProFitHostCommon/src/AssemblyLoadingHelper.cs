/*
 * Hooks the default load context's Resolving event so that assemblies the runtime cannot find are
 * looked up next to the executing assembly. It tries the dependency resolver rooted at that
 * directory first, then a plain <name>.dll file.
 */
#nullable enable

using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace ProFit.Host.Common;

public static class AssemblyLoadingHelper
{
    #region Static

    /// <summary>
    /// Null until Initialize runs; a non-null value also marks that the handler is already
    /// attached.
    /// </summary>
    private static AssemblyDependencyResolver? _assemblyDependencyResolver;

    #endregion Static

    #region Methods

    public static void Initialize()
    {
        // Repeated calls return here, so the Resolving handler is attached only once.
        if (_assemblyDependencyResolver is not null)
        { return; }

        _assemblyDependencyResolver = new(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!);
        AssemblyLoadContext.Default.Resolving += DefaultOnResolving;
    }

    private static Assembly? DefaultOnResolving(AssemblyLoadContext context, AssemblyName assemblyName)
    {
        // The handler is attached only in Initialize, after this field is assigned, so the field
        // is set whenever this runs.
        var assemblyPath = _assemblyDependencyResolver!.ResolveAssemblyToPath(assemblyName);

        if (!string.IsNullOrEmpty(assemblyPath))
        {
            return context.LoadFromAssemblyPath(assemblyPath);
        }

        // Fallback: for assembly name Foo.Bar it probes Foo.Bar.dll in the executing assembly's
        // folder; returning null leaves the name unresolved.
        string filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, assemblyName.Name + ".dll");

        return File.Exists(filePath) ? context.LoadFromAssemblyPath(filePath) : null;
    }

    #endregion Methods
}
