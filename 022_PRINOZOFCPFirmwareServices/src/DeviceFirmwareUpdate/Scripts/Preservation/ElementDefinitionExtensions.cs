using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public static class ElementDefinitionExtensions
    {
        /// <summary>
        /// Returns a setting's current values keyed by element index, with enumeration strings
        /// turned into their integer values. Returns null when no value for the setting or any of
        /// its children is found.
        /// </summary>
        public static IReadOnlyDictionary<int, object> GetNormalizedParameterElementValuesByElementIndex(
            this IElementDefinition elementDefinition,
            IElementDefinitionStorage definitionStorage,
            DigitalInstrumentValues instrumentValues)
        {
            elementDefinition.ThrowIfNull(nameof(elementDefinition));
            definitionStorage.ThrowIfNull(nameof(definitionStorage));
            instrumentValues.ThrowIfNull(nameof(instrumentValues));

            ElementKey parameterElementKey = elementDefinition.DefinitionKey;
            // The parameter identifier is looked up by the parameter's own key, so an element key
            // is widened to its parameter by setting the element index to -1.
            if (parameterElementKey.ElementIndex != -1)
            {
                parameterElementKey = new ElementKey(
                    parameterElementKey.ContextIndex,
                    parameterElementKey.GroupIndex,
                    parameterElementKey.ParameterIndex,
                    -1);
            }

            // A parameter missing from the definition storage is treated as an error rather than
            // as an absent value.
            if (!definitionStorage.TryGetParameterIdentifier(parameterElementKey, out var parameterIdentifier))
            {
                throw new KeyNotFoundException(
                    $"Failed to find a {nameof(ParameterIdentifier)} for element key {parameterElementKey}."
                );
            }

            if (elementDefinition is Utf8ElementDefinition)
            {
                throw new InvalidOperationException("Utf8ElementDefinitions are not supported.");
            }
            else
            {
                Dictionary<int, object> normalizedElementValuesByElementIndex = null;
                // Only one level of multi element nesting can be flattened into index-value pairs,
                // and only the first child is checked for deeper nesting. An empty Definitions
                // list throws from First().
                if (elementDefinition is IMultiElementDefinition groupDefinition && groupDefinition.Definitions.First() is IMultiElementDefinition)
                {
                    throw new InvalidOperationException(
                        $"Definition key {elementDefinition.DefinitionKey} has multiple layers of multi element definitions which cannot be flattened into a collection" +
                        "of element key-value pairs.");
                }

                // Otherwise, get the normalized element key-values on the instrument values by parameter identifier
                if (!instrumentValues.TryGetValue(parameterIdentifier, out var elementValueObject))
                {
                    // If there is no root element key in the instrument values, it's possible that the root parameter is something like a byte
                    // but there are many children of that definition that have their own element values.  A good example of this is gain tables.
                    // In that case, we must try to get each child element definition's parameter element key in the instrument values and construct a
                    // dictionary from them.
                    if (elementDefinition is IMultiElementDefinition multiElementDefinition)
                    {
                        // Children are read one by one under the parent's context and name with
                        // their own element index. Children without a value are skipped, so the
                        // result can have gaps in its indexes.
                        var normalizedElementValues = new Dictionary<int, object>(multiElementDefinition.Definitions.Count);
                        bool normalizedElementValueFound = false;
                        foreach (var childElementDefinition in multiElementDefinition.Definitions)
                        {
                            var childElementIdentifier = new ParameterIdentifier(
                                parameterIdentifier.Context,
                                parameterIdentifier.Name,
                                childElementDefinition.DefinitionKey.ElementIndex);
                            if (instrumentValues.TryGetValue(childElementIdentifier, out var childElementValueObject))
                            {
                                normalizedElementValues[childElementDefinition.DefinitionKey.ElementIndex] = childElementValueObject;
                                normalizedElementValueFound = true;
                            }
                        }
                        // If no child had a value, the result stays null and the method returns
                        // null below.
                        if (normalizedElementValueFound)
                        {
                            normalizedElementValuesByElementIndex = normalizedElementValues;
                        }
                    }
                }
                else
                {
                    // Handle Utf8MultiElementDefinition separately because it's basically a String element
                    // definition for our intents and purposes. We can't use the Byte-only path of the
                    // other else-statement below.
                    if (elementDefinition is Utf8MultiElementDefinition utf8MultiElementDefinition)
                    {
                        // A missing or non-string value is encoded as an empty string, so it comes
                        // back as a run of zero bytes.
                        return ExpandStringValueToBytesByDefinition(utf8MultiElementDefinition, elementValueObject as string ?? string.Empty);
                    }

                    // Any other elements that are not a part of a parameter group with a corresponding root element definition or group of element definitions
                    // can treat the value as a single element that is of an unknown type.
                    int elementIndex = 0;
                    // A multi element value is expected to be enumerable, and its items are
                    // numbered from 0 in order. A single element goes under index 0, even when its
                    // value is null.
                    normalizedElementValuesByElementIndex = elementDefinition is IMultiElementDefinition
                        ? (elementValueObject as IEnumerable).Cast<object>().ToArray().ToDictionary(x => elementIndex++)
                        : new Dictionary<int, object>() { [0] = elementValueObject };
                }

                // Element value was not found
                if (normalizedElementValuesByElementIndex == null || normalizedElementValuesByElementIndex.Count == 0)
                {
                    return null;
                }

                // Normalize enumeration string values into enumeration integer values.
                CheckForEnumerationDefinitionsAndNormalizeIfNeeded(normalizedElementValuesByElementIndex, elementDefinition, definitionStorage, parameterIdentifier);

                return normalizedElementValuesByElementIndex;
            }
        }

        /// <summary>
        /// Encodes a string into one byte per element, padded with zero bytes up to the number of
        /// child definitions. For example, "ab" with 4 children gives {0:'a', 1:'b', 2:0, 3:0}.
        /// Longer encodings are not cut.
        /// </summary>
        private static Dictionary<int, object> ExpandStringValueToBytesByDefinition(
            ElementDefinition<string> stringElementDefinition,
            string stringValue)
        {
            int elementByteSize = 1; // Default non-multi element definition element size
            if (stringElementDefinition is IMultiElementDefinition multiElementDefinition)
            {
                elementByteSize = multiElementDefinition.Definitions.Count;
            }

            // Out-of-range characters are ignored here because the callback does nothing.
            var bytes = stringElementDefinition.EncodeValue(stringValue, EmptyOutOfRangeCallback);

            // Pad the string to meet element byte size length.
            if (bytes.Length < elementByteSize)
            {
                // Pad the string with null bytes to meet the element byte size.
                bytes = bytes.Concat(Enumerable.Repeat(0, elementByteSize - bytes.Length).Select(i => (byte)i).ToArray());
            }

            int elementIndex = 0;
            return bytes.Select(i => (object)i).ToDictionary(x => elementIndex++);

            static void EmptyOutOfRangeCallback(
                IElementDefinition sender,
                OutOfRangeOperation operation,
                object value,
                object minValue,
                object maxValue)
            {
            }
        }

        /// <summary>
        /// For a multi element definition, only the first child decides whether the values are
        /// enumeration strings. Every value must then be a string that is present in the
        /// enumeration table, or the cast or lookup throws.
        /// </summary>
        private static void CheckForEnumerationDefinitionsAndNormalizeIfNeeded(
            Dictionary<int, object> elementValuesToNormalize,
            IElementDefinition elementDefinition,
            IElementDefinitionStorage definitionStorage,
            ParameterIdentifier parameterIdentifier)
        {
            var elementDefinitionToCheck = elementDefinition;
            if (elementDefinitionToCheck is IMultiElementDefinition multiElementDefinition)
            {
                elementDefinitionToCheck = multiElementDefinition.Definitions.First();
            }

            if (elementDefinitionToCheck is EnumElementDefinition definition)
            {
                // The keys are copied first because the loop writes back into the same dictionary.
                var keysToNormalize = elementValuesToNormalize.Keys.ToArray();

                if (!definitionStorage.TryGetParameterDefinitionFor(definition.DefinitionKey, out var parameterDefinition))
                {
                    throw new KeyNotFoundException($"Could not locate the logical definition for parameter {parameterIdentifier} to convert enum string values to ints.");
                }

                var enumValues = parameterDefinition.Properties.GetEnumerationValues();

                foreach (int key in keysToNormalize)
                {
                    var enumValueString = (string)elementValuesToNormalize[key];
                    elementValuesToNormalize[key] = enumValues[enumValueString];
                }
            }
        }
    }
}
