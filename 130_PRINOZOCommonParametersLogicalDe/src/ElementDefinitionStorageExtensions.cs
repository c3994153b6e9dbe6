using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>Represents extensions to the <see cref="IElementDefinitionStorage"/>.</summary>
    public static class ElementDefinitionStorageExtensions
    {
        /// <summary>Tries to gets the <see cref="IElementDefinition"/> for the specified <see cref="ElementKey"/>.</summary>
        /// <param name="elementDefinitionStorage">Specifies the element definition storage to search.</param>
        /// <param name="element">Specifies the <see cref="ElementKey"/> for which to get a reference <see cref="IElementDefinition"/>.</param>
        /// <returns>Returns the <see cref="IElementDefinition"/> for the element, or throws an <see cref="ArgumentOutOfRangeException"/> if not found.</returns>
        public static IElementDefinition GetDefinitionFor(this IElementDefinitionStorage elementDefinitionStorage, ElementKey element)
        {
            // The key must match exactly. This method does not normalise the key to the parameter
            // level, unlike TryGetParameterDefinitionFor.
            if (elementDefinitionStorage.TryGetDefinitionFor(element, out var definition))
            {
                return definition;
            }

            throw new ArgumentOutOfRangeException(nameof(element), "Element definition not found for ElementKey: {0}.".InvariantFormat(element));
        }

        /// <summary>Tries to gets the <see cref="IElementDefinition"/> for the specified <see cref="ElementKey"/>.</summary>
        /// <param name="elementDefinitionStorage">Specifies the element definition storage to search.</param>
        /// <param name="element">Specifies the <see cref="ElementKey"/> for which to get a reference <see cref="IElementDefinition"/>.</param>
        /// <param name="definition">Receives the stored parameter value if the key is found, or this parameter's default value if not.</param>
        /// <returns>Returns a value indicating whether the element was found.</returns>
        public static bool TryGetDefinitionFor(this IElementDefinitionStorage elementDefinitionStorage, ElementKey element, out IElementDefinition definition)
        {
            return elementDefinitionStorage.ElementToDefinitionMap.TryGetValue(element, out definition);
        }

        /// <summary>Tries to gets the <see cref="ILogicalParameter"/> for the specified <see cref="ElementKey"/> (the element's overarching parameter in the logical memory map).</summary>
        /// <param name="elementDefinitionStorage">Specifies the element definition storage to search.</param>
        /// <param name="element">Specifies the <see cref="ElementKey"/> for which to get a reference <see cref="ILogicalParameter"/>.</param>
        /// <param name="parameterDefinition">Receives the stored parameter value if the key is found, or this parameter's default value if not.</param>
        /// <returns>Returns a value indicating whether the element was found.</returns>
        public static bool TryGetParameterDefinitionFor(this IElementDefinitionStorage elementDefinitionStorage, ElementKey element, out ILogicalParameter parameterDefinition)
        {
            // Any element of a parameter maps to the parameter-level key with ElementIndex -1.
            // Example: (1,2,3,5) becomes (1,2,3,-1).
            var parameterElementKey = new ElementKey(element.ContextIndex, element.GroupIndex, element.ParameterIndex, -1);
            return elementDefinitionStorage.ElementToParameterDefinitionMap.TryGetValue(parameterElementKey, out parameterDefinition);
        }

        /// <summary>Gets the element value(s) for the provided parameter identifier and values.</summary>
        /// <param name="elementDefinitionStorage">Specifies the element definition storage to search.</param>
        /// <param name="parameterValuePair">Specifies the <see cref="ParameterIdentifier"/> and object value(s) to expand to the necessary element key/value pair.</param>
        /// <returns>Returns an enumeration of <see cref="KeyValuePair{TKey,TValue}"/> for the respective <see cref="ParameterIdentifier"/> and object values.</returns>
        public static IDictionary<ElementKey, object> ExpandParameterValueToElementValues(this IElementDefinitionStorage elementDefinitionStorage, KeyValuePair<ParameterIdentifier, object> parameterValuePair)
        {
            var elementValues = new Dictionary<ElementKey, object>();
            var elementKeys = GetElementKeys(elementDefinitionStorage, parameterValuePair.Key);
            // A single key means a scalar definition, so the value is stored unchanged without
            // encoding.
            if (elementKeys.Length == 1)
            {
                elementValues[elementKeys[0]] = parameterValuePair.Value;
            }
            else
            {
                // The encoded values are paired with keys by position, so the multi-element
                // definition has to encode values in the same order as its Definitions list.
                var multiElementValues = ((IMultiElementDefinition)elementDefinitionStorage.GetDefinitionFor(parameterValuePair.Key)).EncodeMultiElementParameterValue(parameterValuePair.Value).Cast<object>().ToArray(elementKeys.Length);
                for (var i = 0; i < elementKeys.Length; i++)
                {
                    elementValues[elementKeys[i]] = multiElementValues[i];
                }
            }

            return elementValues;
        }

        /// <summary>Gets the <see cref="ElementKey"/>(s) for the specified <see cref="ParameterIdentifier"/> that provides a definition.</summary>
        /// <param name="elementDefinitionStorage">Specifies the element definition storage to search.</param>
        /// <param name="identifier">Specifies the <see cref="ParameterIdentifier"/> for which to get a reference <see cref="ElementKey"/>(s).</param>
        /// <returns>Returns the <see cref="ElementKey"/> array for the provided identifier.</returns>
        public static ElementKey[] GetElementKeys(this IElementDefinitionStorage elementDefinitionStorage, ParameterIdentifier identifier)
        {
            var parameterDefinition = elementDefinitionStorage.GetDefinitionFor(identifier);
            if (parameterDefinition is IMultiElementDefinition multiDefinition)
            {
                return multiDefinition.Definitions.Select(d => d.DefinitionKey).ToArray();
            }

            return new[] { parameterDefinition.DefinitionKey };
        }

        /// <summary>Gets the <see cref="ParameterIdentifier"/> for the specified <see cref="ElementKey"/>.</summary>
        /// <param name="elementDefinitionStorage">Specifies the element definition storage to search.</param>
        /// <param name="elementKey">Specifies the <see cref="ElementKey"/> for which to get a reference <see cref="ParameterIdentifier"/>.</param>
        /// <returns>Returns the <see cref="ParameterIdentifier"/> for the element, or throws an <see cref="ArgumentOutOfRangeException"/> if not found.</returns>
        public static ParameterIdentifier GetParameterIdentifier(this IElementDefinitionStorage elementDefinitionStorage, ElementKey elementKey)
        {
            // The lookup uses the parameter-level key, so any element of a parameter resolves to
            // its identifier.
            var parameterElementKey = new ElementKey(elementKey.ContextIndex, elementKey.GroupIndex, elementKey.ParameterIndex, -1);
            if (elementDefinitionStorage.TryGetParameterIdentifier(parameterElementKey, out var identifier))
            {
                return identifier;
            }

            throw new ArgumentOutOfRangeException(nameof(elementKey), "Parameter identifier not found for element key: {0}.".InvariantFormat(elementKey));
        }
    }
}
