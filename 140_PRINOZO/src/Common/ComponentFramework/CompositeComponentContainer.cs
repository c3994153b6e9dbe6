/*
 * Presents several dependency-resolving containers as one, passing each query to the children. A
 * single-component lookup accepts at most one non-null answer among the children, enumerations
 * concatenate the children's results in list order, and a support or dependency check succeeds
 * when any child answers yes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A composite implementation of <see cref="IComponentContainer"/>. Query methods pass through to the
    /// set of child component containers. If multiple containers respond, the caller should be careful
    /// to handle that case appropriately.
    /// </summary>
    /// <remarks>Useful for composing configured containers after the fact.</remarks>
    public class CompositeComponentContainer : IComponentContainer
    {
        private readonly IReadOnlyList<DependencyResolvingContainer> _containers;

        public CompositeComponentContainer(IReadOnlyList<DependencyResolvingContainer> containers)
        {
            _containers = containers.ThrowIfNull("containers");
        }

        public T GetComponent<T>() where T : class
        {
            // Keeps the non-null answer from each child in list order; if two or more children
            // return an instance, the call throws instead of choosing one.
            var results =
                _containers.Select(container => container.GetComponent<T>()).Where(containerResult => containerResult != null).AsArray();
            if(results.Length > 1)
            {
                throw new InvalidOperationException($"More than one component of type {typeof(T)} found in composite container.");
            }

            // When no child has the component, the result is null.
            return results.FirstOrDefault();
        }

        public IEnumerable<T> GetComponentsOfType<T>() where T : class
        {
            // Concatenates in child order without removing duplicates, so a component present in
            // two containers appears twice.
            return _containers.SelectMany(container => container.GetAvailableComponents().OfType<T>());
        }

        public IEnumerable<string> AvailableComponents
        {
            get { return _containers.SelectMany(container => container.GetAvailableComponentNames()); }
        }

        public bool IsComponentSupported<T>(bool includeHidden = false) where T : class
        {
            // Any stops at the first child that reports support, so later children are not
            // queried.
            return _containers.Any(container => container.Contains<T>(includeHidden));
        }

        public bool IsComponentSupported(Type componentType, bool includeHidden = false)
        {
            return _containers.Any(container => container.Contains(componentType, includeHidden));
        }

        public bool CanFulfillDependencies(Type typeNeedingDependencies)
        {
            return _containers.Any(container => container.CanFulfillDependencies(typeNeedingDependencies));
        }

    }
}
