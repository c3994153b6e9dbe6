using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization.Parameters.Attributes
{
    /// <summary>
    /// Finds the members of a type that the parameter association attributes mark.
    /// </summary>
    public static class ParameterAssociationExtensions
    {
        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The fields and properties that carry a <see cref="ParameterAssociationAttribute"/>.</summary>
        public static IEnumerable<MemberInfo> ParameterAssociationMembers(this Type type) => FieldsAndProperties(type).Where(m => m.IsDefined(typeof(ParameterAssociationAttribute), true));

        /// <summary>The members marked <see cref="IncludeAggregateParametersAttribute"/> that hold a single object.</summary>
        public static IEnumerable<MemberInfo> AggregateMembers(this Type type) => AggregatingMembers(type).Where(m => !IsCollection(m.GetFieldOrPropertyType()));

        /// <summary>The members marked <see cref="IncludeAggregateParametersAttribute"/> that hold a collection.</summary>
        public static IEnumerable<MemberInfo> AggregateCollectionMembers(this Type type) => AggregatingMembers(type).Where(m => IsCollection(m.GetFieldOrPropertyType()));

        /// <summary>The item type of a collection type: T of its IEnumerable&lt;T&gt;, or object.</summary>
        public static Type GetEnumerableType(this Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }

        private static IEnumerable<MemberInfo> AggregatingMembers(Type type) => FieldsAndProperties(type).Where(m => m.IsDefined(typeof(IncludeAggregateParametersAttribute), true));

        private static IEnumerable<MemberInfo> FieldsAndProperties(Type type) =>
            type.GetFields(InstanceMembers).Cast<MemberInfo>().Concat(type.GetProperties(InstanceMembers).Where(p => p.GetIndexParameters().Length == 0));

        private static bool IsCollection(Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
    }
}
