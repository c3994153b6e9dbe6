/*
 * Reads and writes the parameter values of an object by reflecting over its type. Members marked
 * with ParameterAssociationAttribute give one value each. Aggregate members are handled by a
 * nested serializer of the member's type with the same index. Aggregate collection members get one
 * nested serializer per item, built for the item's runtime type. GetValues collects everything
 * into one dictionary, and DeserializeParametersInto walks the same three groups in the same order
 * to set the values back. The generic class only forwards to a dynamic serializer for typed
 * callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters.Attributes;
using PRINOZO.Common.Serialization.Parameters.Compiled;

namespace PRINOZO.Common.Serialization.Parameters.Reflection
{
    /// <summary>
    /// A parameter serializer that reads and writes the associated members of one type through reflection,
    /// by the same rules as <see cref="CompiledParameterSerializer{T}"/>: a member's identifier is its
    /// context and name, or its name and the serializer's index; aggregated objects add their parameters,
    /// and with <see cref="IncludeAggregateParametersAttribute.AssumePresetIndexes"/> each collection item
    /// carries its position from 1 as its index.
    /// </summary>
    public class ReflectionParameterSerializer : IDynamicParameterSerializer
    {
        private readonly Type _type;
        /// <summary>
        /// When set, every identifier built here without a context name carries this index. Nested
        /// aggregate serializers inherit it, and collection items replace it with their position or
        /// null.
        /// </summary>
        private readonly int? _identifierIndex;

        public ReflectionParameterSerializer(Type type, int? identifierIndex)
        {
            _type = type;
            _identifierIndex = identifierIndex;
        }

        public Dictionary<ParameterIdentifier, object> GetParameterValues(object obj) => GetValues(obj, _ => true);

        /// <summary>
        /// Builds the whole value dictionary, reading every member and copying collections, only to
        /// return its keys.
        /// </summary>
        public IEnumerable<ParameterIdentifier> ParameterAssociations(object obj) => GetParameterValues(obj).Keys;

        /// <summary>
        /// The Required flag on each attribute splits this type's own members into the required and
        /// optional lists.
        /// </summary>
        public IEnumerable<ParameterIdentifier> RequiredParameterAssociations(object obj) => GetValues(obj, a => a.Required).Keys;

        public IEnumerable<ParameterIdentifier> OptionalParameterAssociations(object obj) => GetValues(obj, a => !a.Required).Keys;

        public void DeserializeParametersInto(Dictionary<ParameterIdentifier, object> parameters, object obj)
        {
            Check.Type(obj, _type);
            foreach (var member in _type.ParameterAssociationMembers())
            {
                var association = member.GetCustomAttribute<ParameterAssociationAttribute>(true);
                var memberType = member.GetFieldOrPropertyType();
                // The writability check comes before the parameter lookup, so a read-only
                // associated member makes every call throw, even when its parameter is absent.
                if (member is PropertyInfo { CanWrite: false } || member is FieldInfo { IsInitOnly: true })
                {
                    throw new InvalidOperationException($"Cannot deserialize into {member.DeclaringType.Name}.{member.Name} because it cannot be written.");
                }

                // A missing parameter leaves the member with its current value.
                if (!parameters.TryGetValue(Identifier(association), out var value))
                {
                    continue;
                }

                // Collections are held as lists; an array member takes the list's items.
                if (memberType.IsArray && value is IList list && value.GetType() == typeof(List<>).MakeGenericType(memberType.GetElementType()))
                {
                    var array = Array.CreateInstance(memberType.GetElementType(), list.Count);
                    list.CopyTo(array, 0);
                    value = array;
                }

                // Null skips the type check and is written as is.
                if (value != null && !memberType.IsInstanceOfType(value))
                {
                    throw new InvalidOperationException("Types do not match for " + association.ParameterName);
                }

                SetValue(member, obj, value);
            }

            foreach (var member in _type.AggregateMembers())
            {
                // Deserializes into the object the aggregate member already holds; no new instance
                // is created or assigned.
                new ReflectionParameterSerializer(member.GetFieldOrPropertyType(), _identifierIndex).DeserializeParametersInto(parameters, GetValue(member, obj));
            }

            // Items are read from the collection and filled in place, each by its runtime type,
            // with its position or null as the index.
            ForEachCollectionItem(obj, (item, index) => new ReflectionParameterSerializer(item.GetType(), index).DeserializeParametersInto(parameters, item));
        }

        private Dictionary<ParameterIdentifier, object> GetValues(object obj, Func<ParameterAssociationAttribute, bool> filter)
        {
            Check.Type(obj, _type);
            var result = new Dictionary<ParameterIdentifier, object>();
            foreach (var member in _type.ParameterAssociationMembers())
            {
                var association = member.GetCustomAttribute<ParameterAssociationAttribute>(true);
                if (!filter(association))
                {
                    continue;
                }

                var value = GetValue(member, obj);
                // Strings are enumerable, but they are stored as single values.
                if (value is IEnumerable items && !(value is string))
                {
                    // The collection is copied, so later changes to it do not reach the values; a member
                    // type that cannot hold the list gets the copy rebuilt as that type.
                    var memberType = member.GetFieldOrPropertyType();
                    var copy = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(memberType.GetEnumerableType()));
                    foreach (var item in items)
                    {
                        copy.Add(item);
                    }

                    var copyConstructor = memberType.GetConstructor(new[] { copy.GetType() });
                    // Arrays keep the list, so that DeserializeParametersInto can turn it back
                    // into an array. Example: an int[] holding 1 and 2 is stored as a List<int>
                    // holding 1 and 2.
                    value = memberType.IsArray || memberType.IsInstanceOfType(copy) || copyConstructor == null ? copy : copyConstructor.Invoke(new object[] { copy });
                }

                // Dictionary.Add throws ArgumentException when two members map to the same
                // identifier; AddAll below does the same for nested values.
                result.Add(Identifier(association), value);
            }

            foreach (var member in _type.AggregateMembers())
            {
                AddAll(result, new ReflectionParameterSerializer(member.GetFieldOrPropertyType(), _identifierIndex).GetParameterValues(GetValue(member, obj)));
            }

            ForEachCollectionItem(obj, (item, index) => AddAll(result, new ReflectionParameterSerializer(item.GetType(), index).GetParameterValues(item)));
            return result;
        }

        private void ForEachCollectionItem(object obj, Action<object, int?> action)
        {
            foreach (var member in _type.AggregateCollectionMembers())
            {
                var assumePresetIndexes = member.GetCustomAttribute<IncludeAggregateParametersAttribute>(true).AssumePresetIndexes;
                // A collection that assigns preset indexes cannot sit inside an object that
                // already has an index, since the item position would replace the outer index.
                if (assumePresetIndexes && _identifierIndex.HasValue)
                {
                    throw new InvalidOperationException($"Member {member} in type {member.DeclaringType} may not have PerMemoryAssociation if the object itself is in a memory.");
                }

                // Positions start at 1: items a, b and c get indexes 1, 2 and 3 when
                // AssumePresetIndexes is set, and null otherwise.
                var position = 0;
                // The collection must not be null, since foreach over a null reference throws
                // NullReferenceException.
                foreach (var item in (IEnumerable)GetValue(member, obj))
                {
                    position++;
                    action(item, assumePresetIndexes ? position : (int?)null);
                }
            }
        }

        private ParameterIdentifier Identifier(ParameterAssociationAttribute association)
        {
            // A context name wins and the index is ignored. Example: ParameterName Gain with no
            // context and index 3 gives (Gain, 3), and with no index just (Gain).
            if (association.ContextName != null)
            {
                return new ParameterIdentifier(association.ContextName, association.ParameterName);
            }

            return _identifierIndex.HasValue ? new ParameterIdentifier(association.ParameterName, _identifierIndex.Value) : new ParameterIdentifier(association.ParameterName);
        }

        private static void AddAll(Dictionary<ParameterIdentifier, object> result, Dictionary<ParameterIdentifier, object> values)
        {
            foreach (var pair in values)
            {
                result.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Associated members are fields or properties, so anything that is not a field is taken as
        /// a property.
        /// </summary>
        private static object GetValue(MemberInfo member, object obj) => member is FieldInfo field ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj);

        private static void SetValue(MemberInfo member, object obj, object value)
        {
            if (member is FieldInfo field)
            {
                field.SetValue(obj, value);
            }
            else
            {
                ((PropertyInfo)member).SetValue(obj, value);
            }
        }
    }

    /// <summary>
    /// The typed face of a <see cref="ReflectionParameterSerializer"/>.
    /// </summary>
    public class ReflectionParameterSerializer<T> : IParameterSerializer<T>
    {
        private readonly IDynamicParameterSerializer _serializer;

        public ReflectionParameterSerializer(IDynamicParameterSerializer serializer)
        {
            _serializer = serializer;
        }

        public Dictionary<ParameterIdentifier, object> GetParameterValues(T obj) => _serializer.GetParameterValues(obj);

        public void DeserializeParametersInto(IDictionary<ParameterIdentifier, object> parameters, T obj) =>
            _serializer.DeserializeParametersInto(parameters as Dictionary<ParameterIdentifier, object> ?? new Dictionary<ParameterIdentifier, object>(parameters), obj);

        public IEnumerable<ParameterIdentifier> ParameterAssociations(T obj) => _serializer.ParameterAssociations(obj);

        public IEnumerable<ParameterIdentifier> RequiredParameterAssociations(T obj) => _serializer.RequiredParameterAssociations(obj);

        public IEnumerable<ParameterIdentifier> OptionalParameterAssociations(T obj) => _serializer.OptionalParameterAssociations(obj);
    }
}
