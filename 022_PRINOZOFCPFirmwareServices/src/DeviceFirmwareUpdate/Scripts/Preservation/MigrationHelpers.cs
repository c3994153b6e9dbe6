using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public static class MigrationHelpers
    {
        /// <summary>
        /// Formats the source value for the parameter as the correct type to be attempted
        /// to be copied onto the target.
        /// </summary>
        public static DigitalInstrumentValues GetTargetParameterValueWithPreservedSourceElements(
                DigitalInstrumentValues sourceValues,
                DigitalInstrumentValues targetShipSettings,
                ParameterIdentifier parameterId,
                IReadOnlyCollection<ElementRange> preservedElements,
                ILogicalParameter sourceParameter,
                ILogicalParameter targetParameter,
                ICategorizedLogger logger)
        {
            // Notice that we're using sourceValues[parameterId] after all these validations and calculations instead of targetShipSettings[parameterId]...
            // That is because we're never taking the target's value for the parameter, since some or all of the elements have been preserved.
            // If no value for the parameter has previously been defined for the shipsettings, then we need to preserve it entirely from the source. 
            if (!targetShipSettings.TryGetValue(parameterId, out object targetValue))
            {
                logger.Info($"Parameter {parameterId} did not have a value available in the target ship settings and is selected for preservation.");
                return new DigitalInstrumentValues()
                {
                    [parameterId] = sourceValues[parameterId]
                };
            }

            var sourceValue = sourceValues[parameterId];

            // An ElementCount of 0 or 1 counts as single-element here.
            bool isSourceParameterMultiElement = sourceParameter.ElementCount > 1;
            bool isTargetParameterMultiElement = targetParameter.ElementCount > 1;

            var result = new DigitalInstrumentValues();

            bool areBothParametersSingleElement = !isSourceParameterMultiElement && !isTargetParameterMultiElement;
            bool areBothParametersMultiElement = isSourceParameterMultiElement && isTargetParameterMultiElement;

            // There's a special case here - a parameter may be stored as a utf-8 and can be represented as a double (which is not common).
            // Normally for a single-element parameter, we just copy the value over (but of the correct type); however, for this parameter, we
            // wouldn't be able to convert the source's string into the target's something else.
            if (areBothParametersMultiElement
                && (sourceParameter.DecodedType == ParameterType.Utf8 || targetParameter.DecodedType == ParameterType.Utf8))
            {
                // If the source is multi-element Utf8 and the target is multi-element of another
                // type, or the other way round, the migration stops before anything is written.
                if (sourceParameter.DecodedType != targetParameter.DecodedType)
                {
                    logger.Error($"{parameterId} is a string parameter in either the source or target firmware but not the other; this is an illegal LPI change.");
                    throw new ArgumentException($"{parameterId} is a string parameter in either the source or target firmware but not the other; this is an illegal LPI change.");
                }
            }

            // When the target is a multi-element string, the source value is copied as-is with no
            // type conversion, because the block below is skipped for this case.
            bool targetIsStringSourceIsNot = areBothParametersMultiElement && targetParameter.DecodedType == ParameterType.Utf8;
            if (areBothParametersSingleElement || targetIsStringSourceIsNot)
            {
                if (!targetIsStringSourceIsNot)
                {
                    // Before trying to convert the source value to the type that should be passed into the target value, we use the value currently
                    // inside the target shipsetting to determine what type to convert it to. If the target firmware's new type is not still the same
                    // as the target setting's, something is very wrong.
                    var currentTargetShipSettingValue = targetShipSettings[parameterId];
                    // The check uses the runtime type of the value already stored in the target,
                    // not the declared type. A target that holds a double but has zero fractional
                    // bits is not converted by this branch.
                    if (currentTargetShipSettingValue is double
                        && !(sourceValue is double)
                        && targetParameter.Properties.FractionalBitCount != 0)
                    {
                        // It is not valid to set a float with .Single() as it loses precision, so we have to set it as a double.
                        // Parameters like AF_Cal_Curve_60Hz need this support.
                        // 
                        // However, this does not account for integer parameters whose value is stored in doubles; by setting
                        // the value as a double, a validation error is triggered which disallows the use of the target.
                        sourceValue = Convert.ToDouble(sourceValue, CultureInfo.InvariantCulture);
                    }
                    else if (currentTargetShipSettingValue is uint
                             && !(sourceValue is uint))
                    {
                        // We're not using uint.Parse because the value may be in the format "0x7FFFFF0C", where
                        // uint.Parse cannot handle the 0x at the beginning.
                        sourceValue = sourceValue is string hex && hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                            ? (object)uint.Parse(hex.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                            : Convert.ToDouble(sourceValue, CultureInfo.InvariantCulture).ToMobileCompliantUInt();
                    }
                    else if (currentTargetShipSettingValue is int
                             && targetParameter.Properties.FractionalBitCount == 0
                             && !(sourceValue is int))
                    {
                        // Real value is always an integer since it reflects a raw value stored in memory
                        // All integers are stored in shipsettings as strongly-typed ints
                        sourceValue = Convert.ToInt32(sourceValue, CultureInfo.InvariantCulture);
                    }
                }

                // If none of the branches above matched, the source value is stored unchanged.
                result[parameterId] = sourceValue;
            }
            else if (isSourceParameterMultiElement && !isTargetParameterMultiElement)
            {
                logger.Error($"{parameterId} is a multi-element parameter in the source firmware but not the target firmware; this is an illegal LPI change.");
                throw new ArgumentException($"{parameterId} is a multi-element parameter in the source firmware but not the target firmware; this is an illegal LPI change.");
            }
            else if (targetValue is IEnumerable targetValue_Enumerable)
            {
                // Notice that unlike in the Single-element handling, where we convert the source value to the type already stored in
                // the target's shipsettings, we actually start with a copy of the target's shipsettings, which we'll be modifying to
                // inject the preserved elements of the source and leave all other elements as-is.

                //capture first item to get type
                var enumerator = targetValue_Enumerable.GetEnumerator();
                // The first element is needed to learn the element type, so an empty target
                // collection cannot be handled.
                if (!enumerator.MoveNext())
                {
                    logger.Error($"Parameter {parameterId} was an IEnumerable but IEnumerator.MoveNext() returned false.");
                    throw new ArgumentException($"{parameterId} was included in a provided {typeof(DigitalInstrumentValues)} but could not be enumerated.");
                }

                //create a new list comprised of target's values
                var targetAsList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(enumerator.Current.GetType()));
                var targetListType = enumerator.Current.GetType();
                var isTargetListDouble = enumerator.Current is double;
                var isTargetListUnsignedInt = enumerator.Current is uint;
                var isTargetListInt = enumerator.Current is int && targetParameter.Properties.FractionalBitCount == 0;

                foreach (var item in targetValue_Enumerable)
                {
                    // Converting each item to its own type keeps the value the same. The new list
                    // is the working copy that gets modified, so the target setting is not changed
                    // in place.
                    targetAsList.Add(Convert.ChangeType(item, item.GetType(), CultureInfo.InvariantCulture));
                }

                void ConvertAndSetSourceValueAtIndex(int index, object sourceValue)
                {
                    // When the types already match, the value is stored without conversion. This
                    // also covers strings and other types that none of the branches below handle.
                    if (sourceValue.GetType() == targetListType)
                    {
                        targetAsList[index] = sourceValue;
                    }
                    else if (isTargetListDouble && !(sourceValue is double))
                    {
                        targetAsList[index] = Convert.ToDouble(sourceValue, CultureInfo.InvariantCulture);
                    }
                    else if (isTargetListUnsignedInt && !(sourceValue is uint))
                    {
                        // We're not using uint.Parse because the value may be in the format "0x7FFFD983", where
                        // uint.Parse cannot handle the 0x at the beginning.
                        targetAsList[index] = Convert.ToDouble(sourceValue, CultureInfo.InvariantCulture).ToMobileCompliantUInt();
                    }
                    else if (isTargetListInt && !(sourceValue is int))
                    {
                        targetAsList[index] = Convert.ToInt32(sourceValue, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // If no conversion applies, the raw source value is stored. If its type
                        // does not match the list's element type, the generic list's Add or the
                        // indexer will throw.
                        targetAsList[index] = sourceValue;
                    }
                }

                //source parameter has 1 element but target parameter has multiple
                if (isTargetParameterMultiElement && !isSourceParameterMultiElement)
                {
                    // Both firmwares declare Utf8, but the single-element source stores a number,
                    // not a string. That number is read as one byte and turned into a
                    // one-character string.
                    if (sourceParameter.DecodedType == ParameterType.Utf8
                            && !(sourceValue is string)
                            && targetParameter.DecodedType == ParameterType.Utf8)
                    {
                        //example:
                        //  DeviceSerialNumber source param value: byte[] with 1 element
                        //  DeviceSerialNumber target param value: byte[] with 20 elements
                        logger.Debug($"Parameter {parameterId} is decoded as a utf8 and has one element; its value is stored as a byte. The parameter's element count grew in the target; the byte will be converted to a string.");
                        var convertedSourceValue = new byte[] { Convert.ToByte(sourceValue, CultureInfo.InvariantCulture) }.Utf8ToString();

                        // A multi-element Utf8 target must already be a string. Otherwise the
                        // string result could not replace it consistently.
                        if (!(targetValue is string))
                        {
                            logger.Error($"Parameter {parameterId} is a multi-element Utf8 parameter in the target firmware, but its value {targetValue} was not a string.");
                            throw new ArgumentException($"Parameter {parameterId} is a multi-element Utf8 parameter in the target firmware, but its value {targetValue} was not a string.", nameof(targetShipSettings));
                        }

                        //preserved elements not used; we're just going to replace the one element
                        logger.Info($"Preserving specific elements of parameters of type string is not allowed; the entire parameter {targetValue} will be replaced with {convertedSourceValue}.");
                        // The whole string replaces the target value, and preservedElements is
                        // ignored for this case.
                        result[parameterId] = convertedSourceValue;
                        return result;
                    }
                    else
                    {
                        //Make assumption that it is safe to copy source to target element 0. If source element count is > 1, then it is a bug, always!
                        ConvertAndSetSourceValueAtIndex(0, sourceValue);
                    }
                }
                else //iEnumerable to iEnumerable
                {
                    //all other situations require iterating the sourceValues enumerable
                    enumerator = (sourceValue as IEnumerable).GetEnumerator();
                    // The source must also be a non-empty collection. If the source value is null
                    // or not an IEnumerable, the cast gives null and the call throws a
                    // NullReferenceException instead.
                    if (!enumerator.MoveNext())
                    {
                        logger.Error($"Parameter {parameterId} was an IEnumerable but IEnumerator.MoveNext() returned false.");
                        throw new ArgumentException($"{parameterId} was included in a provided {typeof(DigitalInstrumentValues)} but could not be enumerated.");
                    }

                    var sourceAsList = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(enumerator.Current.GetType()));

                    foreach (var item in (IEnumerable)sourceValue)
                    {
                        sourceAsList.Add(Convert.ChangeType(item, item.GetType(), CultureInfo.InvariantCulture));
                    }

                    //convert default values for Utf8 string params
                    if (targetAsList[0].GetType() == typeof(char)
                        && targetAsList.Count > 1
                        && preservedElements.Any(x => x.Index != 0 || x.Count != targetAsList.Count))
                    {
                        var ex = new InvalidOperationException($"Class {nameof(MigrationHelpers)} method {nameof(GetTargetParameterValueWithPreservedSourceElements)} encountered a parameter whose value is treated as a string and didn't have all elements preserved. Parameter: {parameterId}");
                        logger.Error(ex.Message);
                        throw ex;
                    }

                    // This holds the range being copied so the catch block can report which range
                    // failed.
                    var elementRange = new ElementRange();

                    try
                    {
                        foreach (var preservedElement in preservedElements)
                        {
                            elementRange = preservedElement;

                            //propagate preserved elements in the source into the target index range
                            for (int offset = preservedElement.Index; offset < (preservedElement.Index + preservedElement.Count); offset++)
                            {
                                ConvertAndSetSourceValueAtIndex(offset, sourceAsList[offset]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        StringBuilder logBuilder = new StringBuilder(512);
                        logBuilder.AppendLine(FormattableString.Invariant($"Caught exception {ex.Message} copying preserved source elements to target parameter {parameterId}, at range index {elementRange.Index} and count {elementRange.Count}"));
                        logBuilder.AppendLine(FormattableString.Invariant($"{parameterId} (target group ID {targetParameter.ParameterGroup.Id}, parameter ID {targetParameter.Id}) has {targetParameter.ElementCount} target elements and {sourceParameter.ElementCount} source elements"));

                        logger.Error(logBuilder.ToString(), ex);

                        // A bare throw keeps the original exception and its stack trace for the
                        // caller.
                        throw;
                    }
                }

                // The stored value is a List of the element type, not the original collection
                // type.
                result[parameterId] = targetAsList;
            }
            else
            {
                //All other types should be copied the same way.
                result[parameterId] = sourceValue;
            }

            return result;
        }

        public static IReadOnlyCollection<ParameterIdentifier> GetNewParameterIdentifiersInTargetFirmware(ILogicalFirmwareMetadata sourceMetadata, ILogicalFirmwareMetadata targetMetadata)
        {
            // These are contexts whose Id exists only in the target. They are handled by the loop
            // at the end, and only when they are AFS files.
            var newContextIds = targetMetadata
                .Contexts
                .Select(x => x.Id)
                .Except(sourceMetadata.Contexts.Select(x => x.Id))
                .ToList();
            // This is a cache keyed by group key. A null entry means the group was already checked
            // and has no new parameters. The key leaves out the context, so it is cleared for each
            // context.
            Dictionary<ushort, IReadOnlyCollection<ILogicalParameter>> groupsOriginallyPresentInSource = new Dictionary<ushort, IReadOnlyCollection<ILogicalParameter>>();

            // The 16 per new context is only an initial capacity guess. The list grows as needed.
            var newParameters = new List<ParameterIdentifier>(newContextIds.Count * 16);

            //existing contexts
            foreach (var targetContext in targetMetadata.Contexts.Where(x => !newContextIds.Contains(x.Id)))
            {
                // Contexts that are not AFS files never contribute new parameters.
                if (targetContext.AfsFile == false)
                {
                    continue;
                }

                // Single throws if the source has zero or more than one context with this Id.
                // Every context that is not new must appear in the source exactly once.
                var sourceContext = sourceMetadata.Contexts.Single(x => x.Id == targetContext.Id);
                groupsOriginallyPresentInSource.Clear();

                foreach (var targetGroup in targetContext.Groups)
                {
                    //don't spam every custom/empty parameter into newParams by adding custom groups
                    if (targetGroup.Key == 0x55)
                    {
                        continue;
                    }

                    IReadOnlyCollection<ILogicalParameter> sourceGroup;

                    //these don't exist in the source firmware; add all of their parameters
                    if (!sourceContext.Groups.TryGetValue(targetGroup.Key, out _))
                    {
                        // A group that is missing from the source contributes all of its
                        // parameters, and is not added to the cache.
                        newParameters.AddRange(targetGroup.Value.Parameters.Values.Select(x => new ParameterIdentifier(targetContext.Name, x.Name)));
                        continue;
                    }

                    bool existsInDict = groupsOriginallyPresentInSource.TryGetValue(targetGroup.Key, out sourceGroup);

                    if (existsInDict && sourceGroup is null)
                    {
                        //group was determined to be exempt
                        continue;
                    }

                    if (!existsInDict)
                    {
                        // These are the parameters in the target group whose key is not in the
                        // source group of the same key, which means they were added in the target.
                        sourceGroup = targetGroup.Value.Parameters
                            .Where(x => !(sourceContext.Groups[targetGroup.Key].Parameters.ContainsKey(x.Key)))
                            .Select(x => x.Value)
                            .AsReadOnlyCollection();

                        if (sourceGroup.Count == 0)
                        {
                            // An empty result is stored as null so later lookups of the same key
                            // are skipped.
                            sourceGroup = null;
                        }

                        groupsOriginallyPresentInSource.Add(targetGroup.Key, sourceGroup);
                    }

                    if (!(sourceGroup is null) && sourceGroup.Count > 0)
                    {
                        //language group is either brand new or brand new parameters in an existing LI context
                        newParameters.AddRange(sourceGroup.Select(x => new ParameterIdentifier(targetContext.Name, x.Name)));
                    }
                }
            }
            
            //entire force-preserved contexts (i.e.: core DFU files)
            foreach (var context in targetMetadata.Contexts.Where(x => newContextIds.Contains(x.Id) && x.AfsFile == true))
            {
                foreach (var group in context.Groups.Values)
                {
                    newParameters.AddRange(group.Parameters.Values.Select(x => new ParameterIdentifier(context.Name, x.Name)).AsReadOnlyCollection());
                }
            }

            // The same parameter identifier can appear more than once if it is reached through
            // more than one path, because no de-duplication is done.
            return newParameters.AsReadOnlyCollection();
        }
    }
}
