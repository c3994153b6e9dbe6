/*
 * Creates an instance of each concrete type in an assembly that implements or derives from T and
 * can be built without supplying arguments. Types are found by reflection, then built either
 * through the constructor returned by GetCtorWithOnlyOptionalParams, with each parameter given its
 * DefaultValue, or through a public parameterless constructor. A creation failure is passed to an
 * optional callback, and that type is left out of the results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework
{
    public static class AssemblyExtensions
    {
        public static IEnumerable<T> GetInstancesUsingConstructorsWithNoRequiredParameters<T>(this Assembly self,
                                                                                             Action<Type, Exception>
                                                                                                 onLoadError = null)
        {
            // A null callback falls back to a no-op, so creation failures are skipped silently
            // unless the caller supplies one.
            onLoadError = onLoadError ?? DefaultOnLoadErrorBehavior;

            // Get all derived types of componentType
            var subclassTypes = self.GetTypes()
                                    .Where(t => (t.GetInterfaces()
                                                  .Contains(typeof(T)) || t.IsSubclassOf(typeof(T))) && !t.IsAbstract)
                                    .Select(t => new {Type = t, OptionParameterOnlyConstructor = t.GetCtorWithOnlyOptionalParams()})
                                    .Where(t => t.OptionParameterOnlyConstructor != null || t.Type.GetConstructors()
                                                    .Any(ctor => !ctor.GetParameters().Any()))
                                    .Select(t =>
                                    {
                                        try
                                        {
                                            // Attempt to create an instance assuming all options.
                                            // If not, attempt to create an instance without options.
                                            if (t.OptionParameterOnlyConstructor != null)
                                            {
                                                // Each parameter's declared default value is passed
                                                // in order as the argument list.
                                                return Activator.CreateInstance(t.Type,
                                                                                t.OptionParameterOnlyConstructor
                                                                                 .GetParameters()
                                                                                 .Select(pi => pi.DefaultValue)
                                                                                 .ToArray());
                                            }
                                            // Reached only when no optional-only constructor was
                                            // found, which the earlier filter allows only if a
                                            // public parameterless constructor exists.
                                            return Activator.CreateInstance(t.Type);
                                        }
                                        catch (Exception e)
                                        {

                                            // The failing type and exception go to the callback;
                                            // the null return marks the entry for removal by the
                                            // following Where.
                                            onLoadError(t.Type, e);
                                            return null;
                                        }
                                    })
                                    .Where(t => t != null)
                                    .Cast<T>();
            // The query is deferred: types are scanned and instances created each time the result
            // is enumerated, so two enumerations give different instances and report the same
            // failures again.
            return subclassTypes;
        }

        private static void DefaultOnLoadErrorBehavior(Type t, Exception ex)
        {
            // Do nothing
        }

    }
}
