using System;
using System.Reflection;

namespace PRINOZO.Common.Extensions.System
{
    public static class MemberInfoExtensions
    {
        /// <summary>
        /// The type of a field or property; any other member throws.
        /// </summary>
        public static Type GetFieldOrPropertyType(this MemberInfo member)
        {
            return member switch
            {
                FieldInfo field => field.FieldType,
                PropertyInfo property => property.PropertyType,
                _ => throw new ArgumentException("Member must be a field or property.", nameof(member))
            };
        }
    }
}
