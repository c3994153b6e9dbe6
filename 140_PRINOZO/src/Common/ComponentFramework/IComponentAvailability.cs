using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Tells whether a collection of components holds one of a type.
    /// </summary>
    public interface IComponentAvailability
    {
        bool Contains<T>(bool includeHidden = false) where T : class;

        bool Contains(Type componentType, bool includeHidden = false);
    }
}
