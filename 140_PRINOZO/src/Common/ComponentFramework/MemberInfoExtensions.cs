using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Finds the fields and properties that carry an attribute, including the private ones of
    /// base classes, and reads the dependency settings of such a member.
    /// </summary>
    public static class MemberInfoExtensions
    {
        private const BindingFlags DeclaredInstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static IEnumerable<FieldInfo> FieldsWith<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return TypeHierarchy(type).SelectMany(t => t.GetFields(DeclaredInstanceMembers))
                                      .Where(f => f.IsDefined(typeof(TAttribute), true));
        }

        /// <summary>
        /// Each level of the hierarchy is read declared-only, so the private properties of base
        /// classes are found as well as the public ones. Public properties belong to that walk
        /// either way (dependencies are injected into public properties too), so includePublic
        /// changes nothing; it stays for the callers that pass it.
        /// </summary>
        public static IEnumerable<PropertyInfo> PropertiesWith<TAttribute>(this Type type, bool includePublic = true) where TAttribute : Attribute
        {
            return TypeHierarchy(type).SelectMany(t => t.GetProperties(DeclaredInstanceMembers))
                                      .Where(p => p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(TAttribute), true));
        }

        public static bool IsRequired<TAttribute>(this MemberInfo member) where TAttribute : Attribute, INeedsDependencyAttribute
        {
            return member.GetCustomAttribute<TAttribute>(true)?.Required ?? false;
        }

        public static bool MayRebind<TAttribute>(this MemberInfo member) where TAttribute : Attribute, INeedsDependencyAttribute
        {
            return member.GetCustomAttribute<TAttribute>(true)?.Rebindable ?? false;
        }

        /// <summary>
        /// The compiler-generated field of an auto-property, or null for any other property.
        /// </summary>
        public static FieldInfo GetBackingField(this PropertyInfo property)
        {
            return property.DeclaringType?.GetField($"<{property.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        private static IEnumerable<Type> TypeHierarchy(Type type)
        {
            for (var current = type; current != null && current != typeof(object); current = current.BaseType)
            {
                yield return current;
            }
        }
    }
}
