using System;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Marks a field or property that the <see cref="DependencyResolver"/> fills with the single
    /// compatible component (or, for a collection type, with all of them).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NeedsDependencyAttribute : Attribute, INeedsDependencyAttribute
    {
        public bool Required { get; set; } = true;

        public bool Rebindable { get; set; }

        /// <summary>
        /// Documents that the dependency is a service of this type.
        /// </summary>
        public Type Service { get; set; }

        /// <summary>
        /// Documents that the dependency is a feature of this type.
        /// </summary>
        public Type Feature { get; set; }
    }
}
