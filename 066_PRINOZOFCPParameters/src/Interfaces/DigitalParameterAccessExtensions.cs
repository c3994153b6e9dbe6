/*
 * Extension methods over IDigitalParameterAccess read single parameters as a requested type and
 * turn anchored instrument values into digital values. The single-value helpers wrap the
 * identifier in a one-element array, call the batch read, and then look up the result by that same
 * identifier. ToDigitalValues first converts the full anchored set through the electro-acoustic
 * model. When partial element values are present, it also reads those parameters from the device,
 * overlays the partial elements on that device copy, and appends the converted result.
 */
namespace PRINOZO.FCP.Parameters.Interfaces
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.EAModel.AcousticTranslations;
    using PRINOZO.Common.Extensions.System;

    public static class DigitalParameterAccessExtensions
    {
        /// <summary>
        /// Blocks the caller until the async read completes, passing the verify and volatile flags
        /// through unchanged.
        /// </summary>
        public static T ReadValue<T>(this IDigitalParameterAccess access, ParameterIdentifier parameterIdentifier, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            return ReadValueAsync<T>(access, parameterIdentifier, verify, preferVolatileWhenAvailable).AwaitSynchronously();
        }

        public static async Task<T> ReadValueAsync<T>(this IDigitalParameterAccess access, ParameterIdentifier parameterIdentifier, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            DigitalInstrumentValues digitalInstrumentValues = await access.ReadValuesAsync(new[] { parameterIdentifier }, verify, preferVolatileWhenAvailable).ConfigureAwait(false);
            // Indexing by the requested identifier expects the batch read to return an entry under
            // it, and ConvertTo then produces T from the stored object.
            return digitalInstrumentValues[parameterIdentifier].ConvertTo<T>();
        }

        public static async Task<T> RefreshCachedValueAsync<T>(this IDigitalParameterAccess access, ParameterIdentifier parameterIdentifier, bool verify = true, bool preferVolatileWhenAvailable = true)
        {
            // Same shape as ReadValueAsync, but goes through RefreshCachedValuesAsync instead of
            // ReadValuesAsync.
            DigitalInstrumentValues digitalInstrumentValues = await access.RefreshCachedValuesAsync(new[] { parameterIdentifier }, verify, preferVolatileWhenAvailable).ConfigureAwait(false);
            return digitalInstrumentValues[parameterIdentifier].ConvertTo<T>();
        }

        public static DigitalInstrumentValues ToDigitalValues(this IAnchoredInstrumentElementValues anchoredInstrumentElementValues, IDigitalParameterAccess parameterAccess, IElectroAcousticModel eaModel)
        {
            eaModel.ThrowIfNull(nameof(eaModel));

            DigitalInstrumentValues newInstrumentValues = anchoredInstrumentElementValues.AnchoredInstrumentValues.ToModeledValues(eaModel).ToDigitalValues();
            if (!anchoredInstrumentElementValues.PartialInstrumentValues.Any())
            {
                return newInstrumentValues;
            }

            // This check comes after the early return, so parameterAccess may be null whenever
            // there are no partial values.
            parameterAccess.ThrowIfNull(nameof(parameterAccess));

            ParameterIdentifier[] workingParameters = anchoredInstrumentElementValues.PartialInstrumentValues.Keys.ToArray();

            // Fetch all required parameters from Device.
            AnchoredInstrumentValues deviceRepresentation = parameterAccess.ReadValues(workingParameters, true, true).ToModeledValues(eaModel).ToAnchoredValues();

            // Each partial entry maps a parameter to element-index/value pairs; merging them onto
            // the device copy keeps the device values for every element not given.
            foreach (var outerParameterPair in anchoredInstrumentElementValues.PartialInstrumentValues)
            {
                // Element key, element value pair for single parameter.
                foreach (var innerParameterPair in outerParameterPair.Value)
                {
                    // check if single value: handles cases like {Preset: 3, Value: 100; Preset: 8, Value: 95}
                    if (outerParameterPair.Key.Preset.HasValue && innerParameterPair.Value is ICollection == false)
                    {
                        // The whole parameter entry is replaced by the inner value stored under
                        // the key's preset index, not by the inner pair currently being visited.
                        deviceRepresentation[outerParameterPair.Key] = outerParameterPair.Value[outerParameterPair.Key.Preset.Value];
                    }
                    else
                    {
                        // For list parameters o is the device list, e.g. device {10, 20, 30} with
                        // partial {1: 25} becomes {10, 25, 30}.
                        object o = deviceRepresentation[outerParameterPair.Key];

                        // This way only one unboxing is needed.
                        switch (o)
                        {
                            case IList<int> intList:
                                // The cast unboxes the stored object and needs its exact boxed
                                // type, so a value boxed as another numeric type throws
                                // InvalidCastException.
                                intList[innerParameterPair.Key] = (int)innerParameterPair.Value;
                                break;
                            case IList<double> doubleList:
                                doubleList[innerParameterPair.Key] = (double)innerParameterPair.Value;
                                break;
                            case IList<uint> uintList:
                                uintList[innerParameterPair.Key] = (uint)innerParameterPair.Value;
                                break;
                            case IList<bool> boolList:
                                boolList[innerParameterPair.Key] = (bool)innerParameterPair.Value;
                                break;
                            default:
                                // Any non-list value, or a list of another element type, ends the
                                // conversion with this exception.
                                throw new InvalidOperationException("Unsupported type " + deviceRepresentation[outerParameterPair.Key].GetType().Name);
                        }
                    }
                }
            }

            // The merged device copy goes back through the model and is added to the values
            // converted from the full anchored set.
            DigitalInstrumentValues processedPartialValues = deviceRepresentation.ToModeledValues(eaModel).ToDigitalValues();
            newInstrumentValues.AddRange(processedPartialValues);
            return newInstrumentValues;
        }
    }
}
