/*
 * Reflects over a component's fields and properties to collect objects for dependency handling.
 * Values of members marked SubMembersNeedDependencies are gathered, with dictionaries and other
 * enumerables expanded into their elements, and collection elements are kept only if their own
 * type has dependency-marked members. Values of members marked FulfillsDependencies are gathered
 * and expanded the same way but are not filtered. Both public paths remove duplicates by reference
 * identity.
 */
namespace PRINOZO.Common.ComponentFramework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public static class DependencyAttributeHelpers
    {
        public static IEnumerable<object> GetObjectsWhoseSubMembersNeedDependencies<TAttribute>(object componentNeedingDependencies)
            where TAttribute : Attribute, INeedsDependencyAttribute
        {
            // Comparing by reference keeps two distinct objects that override Equals to match,
            // while a single object reached through both a field and a property appears only once.
            var result = new HashSet<object>(new ObjectReferenceComparer());

            result.UnionWith(GetObjectsWhoseSubMembersNeedDependencies<TAttribute>(
                componentNeedingDependencies,
                type => type.FieldsWith<SubMembersNeedDependenciesAttribute>()
                    .Select(o => o.GetValue(componentNeedingDependencies))));

            result.UnionWith(GetObjectsWhoseSubMembersNeedDependencies<TAttribute>(
                componentNeedingDependencies,
                type => type.PropertiesWith<SubMembersNeedDependenciesAttribute>()
                    .Select(o => o.GetValue(componentNeedingDependencies))));

            return result;
        }

        public static IEnumerable<object> GetObjectsWhoseSubMembersNeedDependencies(object componentNeedingDependencies) =>
            GetObjectsWhoseSubMembersNeedDependencies<NeedsDependencyAttribute>(componentNeedingDependencies);

        /// <summary>
        /// Null member values are dropped. A collection value yields only its elements that pass
        /// the attribute check, but a non-collection value is returned as is, without that check.
        /// </summary>
        private static IEnumerable<object> GetObjectsWhoseSubMembersNeedDependencies<TAttribute>(
            object componentNeedingDependencies, Func<Type, IEnumerable<object>> getObjectsFunc) where TAttribute : Attribute, INeedsDependencyAttribute =>
            getObjectsFunc(componentNeedingDependencies.GetType())
            .Where(parentObject => parentObject != null)
            .SelectMany(po => GetObjectsWithDependencyAttributes(po, GetChildrenWithDependencyAttributes<TAttribute>));

        private static IEnumerable<object> GetObjectsWithDependencyAttributes(object potentialCollection, Func<IEnumerable, IEnumerable<object>> getChildDependenciesFunc)
        {
            // Dictionaries are tested first so that their Values are used instead of key-value
            // entries. A string value counts as an IEnumerable and would be expanded into its
            // chars.
            var collection = (potentialCollection as IDictionary)?.Values ?? potentialCollection as IEnumerable;
            if (collection != null)
            {
                return getChildDependenciesFunc(collection);
            }
            else
            {
                // A null input gives an empty sequence, so callers can concatenate results without
                // null checks.
                return potentialCollection == null ? new object[] { } : new[] { potentialCollection };
            }
        }

        private static IEnumerable<object> GetChildrenWithDependencyAttributes<TAttribute>(
            IEnumerable collection) where TAttribute : Attribute, INeedsDependencyAttribute =>
            collection.Cast<object>().Where(HasChildWithDependencyAttributes<TAttribute>);

        /// <summary>
        /// An element qualifies if its runtime type has any field or property carrying TAttribute
        /// or SubMembersNeedDependencies.
        /// </summary>
        private static bool HasChildWithDependencyAttributes<TAttribute>(object obj) where TAttribute : Attribute, INeedsDependencyAttribute =>
            obj.GetType().FieldsWith<TAttribute>().Any() ||
            obj.GetType().FieldsWith<SubMembersNeedDependenciesAttribute>().Any() ||
            obj.GetType().PropertiesWith<TAttribute>().Any() ||
            obj.GetType().PropertiesWith<SubMembersNeedDependenciesAttribute>().Any();

        public static IEnumerable<object> GetObjectsThatFulfillDependencies(this object component)
        {
            var result = new HashSet<object>(new ObjectReferenceComparer());

            result.UnionWith(FlattenCollection(
                component.GetType().FieldsWith<FulfillsDependenciesAttribute>().Select(o => o.GetValue(component))));

            result.UnionWith(FlattenCollection(
                component.GetType().PropertiesWith<FulfillsDependenciesAttribute>().Select(o => o.GetValue(component))));

            return result;
        }

        private static List<object> FlattenCollection(IEnumerable<object> objects)
        {
            var result = new List<object>();
            foreach (var childObject in objects)
            {
                // The identity projection keeps every element, so a List field holding three items
                // adds three objects, and a plain object field adds just itself.
                result.AddRange(GetObjectsWithDependencyAttributes(childObject, collection => collection.Cast<object>()));
            }
            return result;
        }

        private class ObjectReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);

            /// <summary>
            /// Hashing with the object's own GetHashCode stays consistent with reference equality,
            /// because the same instance always gives the same hash.
            /// </summary>
            public int GetHashCode(object obj) => obj.GetHashCode();
        }
    }
}
