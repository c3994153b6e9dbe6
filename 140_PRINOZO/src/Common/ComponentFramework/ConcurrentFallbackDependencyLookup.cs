using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Supplies a dependency of the given type when no candidate is found; null means missing. It
    /// may be called from several threads.
    /// </summary>
    public delegate object ConcurrentFallbackDependencyLookup(Type dependencyType);
}
