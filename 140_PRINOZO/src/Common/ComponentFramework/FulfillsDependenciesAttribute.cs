using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Marks a field or property whose value (or whose items, for a collection) is offered as a
    /// candidate for the dependencies of other components.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class FulfillsDependenciesAttribute : Attribute
    {
    }
}
