using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Marks a field or property whose value (or whose items, for a collection) has dependencies
    /// of its own to resolve together with its owner.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SubMembersNeedDependenciesAttribute : Attribute
    {
    }
}
