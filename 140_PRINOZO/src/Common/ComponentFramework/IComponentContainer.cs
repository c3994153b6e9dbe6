using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Gives access to the components a container holds. Hidden components take part in
    /// dependency resolution but are not offered to callers.
    /// </summary>
    public interface IComponentContainer
    {
        /// <summary>
        /// The single available component of type T, or null when there is none.
        /// </summary>
        T GetComponent<T>() where T : class;

        IEnumerable<T> GetComponentsOfType<T>() where T : class;

        IEnumerable<string> AvailableComponents { get; }

        bool IsComponentSupported<T>(bool includeHidden = false) where T : class;

        bool IsComponentSupported(Type componentType, bool includeHidden = false);

        /// <summary>
        /// True when every dependency the type declares has exactly one candidate here.
        /// </summary>
        bool CanFulfillDependencies(Type typeNeedingDependencies);
    }
}
