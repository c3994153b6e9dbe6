using System.Collections.Generic;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Chooses among several candidates for one member; null leaves the ambiguity to the resolver's
    /// default handling. It may be called from several threads.
    /// </summary>
    public delegate object ConcurrentAmbiguousDependencyResolverFunc(MemberInfo memberNeedingDependency, object componentNeedingDependency, IReadOnlyList<object> candidates);
}
