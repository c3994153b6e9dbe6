/*
 * Turns a discovered LpiDefinition into LogicalFirmwareMetadata by walking its contexts, then each
 * context's group instances, then each group's parameters, and building one logical entity at each
 * level. At every level the entity's Id is looked up in the known metadata list, searched in list
 * order with the first match winning. A match supplies the name and descriptive fields, while a
 * miss yields a placeholder name such as _ContextID_7 and values read from the definition itself.
 * Bit counts, element counts, ranges and enumeration items always come from the definition's
 * shared tables, reached through indexes stored on each parameter. Each level's list is sorted by
 * name before it is returned, so Index values, which are assigned before sorting, need not match
 * list positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters
{
    /// <summary>
    /// Holds no fields and every helper is static, so one instance can serve any number of calls.
    /// </summary>
    public class DiscoveredFirmwareMetadataFactory : IDiscoveredFirmwareMetadataFactory
    {
        /// <summary>
        /// With an empty knownMetadata list every context, group and parameter gets a placeholder
        /// name. The version is cast to the concrete LogicalParameterInterfaceVersion class, so
        /// another implementation of the interface throws InvalidCastException here.
        /// </summary>
        public LogicalFirmwareMetadata CreateLogicalFirmwareMetadata(LpiDefinition discoveredLpiDefinition, List<ILogicalFirmwareMetadata> knownMetadata, ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)
        {
            List<LogicalParameterContext> discoveredContexts = CreateContextData(knownMetadata, discoveredLpiDefinition);

            LogicalFirmwareMetadata metadataFirmwareMetadata = new LogicalFirmwareMetadata
            {
                MutableContexts = discoveredContexts,
                MutableLogicalParameterInterfaceVersion = (LogicalParameterInterfaceVersion)logicalParameterInterfaceVersion
            };
            return metadataFirmwareMetadata;
        }

        private static List<LogicalParameterContext> CreateContextData(List<ILogicalFirmwareMetadata> knownMetadata, LpiDefinition discoveredLpiDefinition)
        {
            List<LogicalParameterContext> metadataContexts = new List<LogicalParameterContext>();

            // Position of the context in the definition's order; it is stored as Index before the
            // final sort by name.
            ushort contextIndex = 0;
            foreach (LpiDefinitionContext discoveredContext in discoveredLpiDefinition.Contexts)
            {
                ILogicalParameterContext metadataContext = null;
                // Scans known firmware in list order and stops at the first context with the same
                // Id; matching contexts in later entries are ignored.
                foreach (ILogicalFirmwareMetadata fw in knownMetadata)
                {
                    metadataContext = fw.Contexts.FirstOrDefault(x => x.Id == discoveredContext.Id);
                    if (metadataContext is not null)
                    {
                        break;
                    }
                }

                LogicalParameterContext newContextForMetadataFile;

                if (metadataContext is not null)
                {
                    // Known context: name, AFS flag and persistence come from the known metadata,
                    // but Index is still the discovery position.
                    newContextForMetadataFile = new LogicalParameterContext
                    {
                        Id = metadataContext.Id,
                        Name = metadataContext.Name,
                        AfsFile = metadataContext.AfsFile,
                        Index = contextIndex,
                        IsPersistent = metadataContext.IsPersistent
                    };
                }
                else
                {
                    // Unknown context: the placeholder name embeds the Id, so Id 12 becomes
                    // _ContextID_12, and both flags come from the definition.
                    newContextForMetadataFile = new LogicalParameterContext
                    {
                        Id = discoveredContext.Id,
                        Name = $"_ContextID_{discoveredContext.Id}",
                        AfsFile = discoveredContext.IsAfsFile,
                        Index = contextIndex,
                        IsPersistent = discoveredContext.IsPersistent
                    };
                }

                // Groups come from this context's own group instances, but the group and parameter
                // lookups search every context of every known firmware, not only the context that
                // matched here.
                List<LogicalParameterGroup> metadataGroups = CreateGroupData(discoveredContext, knownMetadata, discoveredLpiDefinition);
                newContextForMetadataFile.SetContextGroups(metadataGroups);

                metadataContexts.Add(newContextForMetadataFile);

                contextIndex++;
            }

            // Sorting happens only after every context and its groups are built, so the Index
            // values set above keep the definition order.
            return ReorderDiscoveredContexts(metadataContexts);
        }

        private static List<LogicalParameterGroup> CreateGroupData(LpiDefinitionContext discoveredContext, List<ILogicalFirmwareMetadata> knownMetadata, LpiDefinition discoveredLpiDefinition)
        {
            List<LogicalParameterGroup> metadataGroups = new List<LogicalParameterGroup>();

            ushort groupIndex = 0;
            foreach (ushort[] groupInstance in discoveredContext.GroupInstances)
            {
                // Element 0 of a group instance indexes the definition's shared Groups table and
                // element 1 carries the cacheable flag used for unknown groups, so each instance
                // array needs at least two entries.
                LpiDefinitionGroup discoveredGroup = discoveredLpiDefinition.Groups[groupInstance[0]];

                // TryGetValue overwrites this initial object, with null on a miss, so it is read
                // only when foundMetadataGroup is true.
                ILogicalParameterGroup metadataParameterGroup = new LogicalParameterGroup();
                bool foundMetadataGroup = false;
                // Searches all known firmware and all of their contexts by group Id, stopping both
                // loops at the first hit.
                foreach (ILogicalFirmwareMetadata fw in knownMetadata)
                {
                    foreach (ILogicalParameterContext context in fw.Contexts)
                    {
                        foundMetadataGroup = context.Groups.TryGetValue(discoveredGroup.Id, out metadataParameterGroup);
                        if (foundMetadataGroup)
                        {
                            break;
                        }
                    }
                    if (foundMetadataGroup)
                    {
                        break;
                    }
                }

                // Parameters are always built from the discovered group's parameter list, whether
                // or not the group itself is known.
                List<LogicalParameter> metadataParameters = CreateParameterData(discoveredGroup, knownMetadata, discoveredLpiDefinition);

                LogicalParameterGroup newGroupForMetadataFile;
                if (foundMetadataGroup)
                {
                    // Known group: Index is the discovery position, while name, caching and
                    // Major/Minor come from the known metadata, so the instance's cacheable
                    // element is not used.
                    newGroupForMetadataFile = new LogicalParameterGroup
                    {
                        Index = groupIndex,
                        Id = metadataParameterGroup.Id,
                        Name = metadataParameterGroup.Name,
                        Cacheable = metadataParameterGroup.Cacheable,
                        Major = metadataParameterGroup.Major,
                        Minor = metadataParameterGroup.Minor,                        
                    };
                }
                else
                {
                    // Unknown group: cacheable only when the instance's second element equals 1,
                    // and both version numbers start at 0.
                    newGroupForMetadataFile = new LogicalParameterGroup
                    {
                        Index = groupIndex,
                        Id = discoveredGroup.Id,
                        Name = $"_GroupID_{discoveredGroup.Id}",
                        Cacheable = groupInstance[1] == 1,
                        Major = 0,
                        Minor = 0
                    };
                }

                // Direction always comes from the discovered group definition, even for a known
                // group.
                newGroupForMetadataFile.SetGroupParametersAndDirection(metadataParameters, discoveredGroup.Direction);
                metadataGroups.Add(newGroupForMetadataFile);

                groupIndex++;
            }

            return ReorderDiscoveredGroups(metadataGroups);
        }

        private static List<LogicalParameter> CreateParameterData(LpiDefinitionGroup discoveredGroup, List<ILogicalFirmwareMetadata> knownMetadata, LpiDefinition discoveredLpiDefinition)
        {
            List<LogicalParameter> metadataParameters = new List<LogicalParameter>();

            // Discovery position within the group; used as Index only for parameters absent from
            // the known metadata.
            ushort parameterIndex = 0;
            foreach (LpiDefinitionParameter discoveredParameter in discoveredGroup.Parameters)
            {
                // Starts as the default pair (0, null) and keeps that value unless a known
                // parameter is found; CreateParameterProperties tests its Value for null.
                KeyValuePair<ushort, ILogicalParameter> parameterFromDiskWithId = new KeyValuePair<ushort, ILogicalParameter>();

                ILogicalParameter parameterFromDisk = null;
                bool foundMetadataParameter = false;
                // Searches every group of every context of every known firmware. TryGetValue sets
                // parameterFromDisk to null on each miss, so after the loops it holds either the
                // first match or null.
                foreach (ILogicalFirmwareMetadata fw in knownMetadata)
                {
                    foreach (ILogicalParameterContext context in fw.Contexts)
                    {
                        foreach (KeyValuePair<ushort, ILogicalParameterGroup> group in context.Groups)
                        {
                            foundMetadataParameter = group.Value.Parameters.TryGetValue(discoveredParameter.Id, out parameterFromDisk);
                            if (foundMetadataParameter)
                            {
                                parameterFromDiskWithId = new KeyValuePair<ushort, ILogicalParameter>(parameterFromDisk.Id, parameterFromDisk);
                                break;
                            }
                        }
                        if (foundMetadataParameter)
                        {
                            break;
                        }
                    }
                    if (foundMetadataParameter)
                    {
                        break;
                    }
                }

                // The parameter stores indexes into the definition's shared BitCounts and
                // ElementCounts tables rather than the values themselves.
                LpiDefinitionBitCount discoveredBitCount = discoveredLpiDefinition.BitCounts[discoveredParameter.BitCountIndex];
                LpiDefinitionElementCount discoveredElementCount = discoveredLpiDefinition.ElementCounts[discoveredParameter.ElementCountIndex];

                var range = CalculateRange(discoveredParameter, discoveredBitCount, discoveredLpiDefinition);
                // Total width, e.g. 1 sign, 15 integer and 0 fractional bits give 16.
                var sizeInBits = discoveredBitCount.SignBitCount + discoveredBitCount.IntegerBitCount + discoveredBitCount.FractionalBitCount;

                // The decoded type must be known before the properties are built, because the
                // properties for EnumIndex 254 branch on it.
                var decodedType = GetDecodedType(discoveredBitCount, range, sizeInBits, discoveredParameter, parameterFromDisk);

                LpiDefinitionEnumeration enumerationItems = null;
                // EnumIndex 255 marks no enumeration; items are looked up only for parameters
                // flagged IsEnum, so enumerationItems stays null otherwise.
                if (discoveredParameter.IsEnum && discoveredParameter.EnumIndex != 255)
                {
                    enumerationItems = discoveredLpiDefinition.Enumerations[discoveredParameter.EnumIndex];
                }
                var parameterProperties = CreateParameterProperties(discoveredParameter, range, discoveredBitCount, sizeInBits, parameterFromDiskWithId, decodedType, enumerationItems);

                LogicalParameter parameter = CreateLogicalParameter(parameterProperties, discoveredParameter, parameterIndex, parameterFromDisk, discoveredElementCount, decodedType);

                metadataParameters.Add(parameter);

                parameterIndex++;
            }
            return ReorderDiscoveredParameters(metadataParameters);
        }

        /// <summary>
        /// A known parameter keeps its own Index, name, decoded type and read-only flag and ignores
        /// parameterIndex and decodedType; only ElementCount is always taken from the definition.
        /// </summary>
        private static LogicalParameter CreateLogicalParameter(ParameterProperties properties, LpiDefinitionParameter discoveredParameter, ushort parameterIndex, ILogicalParameter parameterFromDisk, LpiDefinitionElementCount discoveredElementCount, ParameterType decodedType)
        {
            LogicalParameter parameter;
            if (parameterFromDisk is not null)
            {
                parameter = new LogicalParameter
                {
                    Id = parameterFromDisk.Id,
                    Index = parameterFromDisk.Index,
                    Name = parameterFromDisk.Name,
                    ElementCount = discoveredElementCount.NumberOfElements,
                    DecodedType = parameterFromDisk.DecodedType,
                    IsReadOnly = parameterFromDisk.IsReadOnly,
                };
            }
            else
            {
                // Unknown parameter: Index is its discovery position within the group and the name
                // embeds the Id, e.g. _ParameterID_40.
                parameter = new LogicalParameter
                {
                    Id = discoveredParameter.Id,
                    Index = parameterIndex,
                    Name = $"_ParameterID_{discoveredParameter.Id}",
                    ElementCount = discoveredElementCount.NumberOfElements,
                    DecodedType = decodedType,
                };
            }
            // Properties are attached in both branches, so their content depends only on the
            // definition and the known parameter passed to CreateParameterProperties.
            parameter.SetParameterProperties(properties);

            return parameter;
        }

        /// <summary>
        /// The range tuple holds (maximum, minimum), which is why every branch assigns Min from
        /// Item2 and Max from Item1. EnumIndex chooses the layout: plain numeric properties for
        /// 254, items reconciled against a definition enumeration for other values, and copied or
        /// generated items for 255.
        /// </summary>
        private static ParameterProperties CreateParameterProperties(LpiDefinitionParameter discoveredParameter,
                                                            (double, double) range, LpiDefinitionBitCount discoveredBitCount, int sizeInBits,
                                                           KeyValuePair<ushort, ILogicalParameter> parameterFromDiskWithId, ParameterType decodedType, LpiDefinitionEnumeration enumerationItems)
        {
            ParameterProperties properties;
            // EnumIndex 254 -> this is a parameter that does not have repository enum items attached to it
            if (discoveredParameter.EnumIndex == 254)
            {
                // The bit counts kept depend on the type: Bool keeps integer bits, FloatingPoint
                // keeps only the total size, the two integer types keep integer and sign bits, and
                // any other type, such as a known parameter's Enumeration type, keeps all three.
                switch (decodedType)
                {
                    case ParameterType.Bool:
                        properties = new ParameterProperties
                        {
                            Min = range.Item2,
                            Max = range.Item1,
                            IntegerBitCount = discoveredBitCount.IntegerBitCount,
                            SizeInBits = sizeInBits
                        };
                        break;
                    case ParameterType.FloatingPoint:
                        properties = new ParameterProperties
                        {
                            Min = range.Item2,
                            Max = range.Item1,
                            SizeInBits = sizeInBits
                        };
                        break;
                    case ParameterType.Integer:
                    case ParameterType.UnsignedInt:
                        properties = new ParameterProperties
                        {
                            Min = range.Item2,
                            Max = range.Item1,
                            IntegerBitCount = discoveredBitCount.IntegerBitCount,
                            SignBitCount = discoveredBitCount.SignBitCount,
                            SizeInBits = sizeInBits
                        };
                        break;
                    default:
                        properties = new ParameterProperties
                        {
                            Min = range.Item2,
                            Max = range.Item1,
                            SignBitCount = discoveredBitCount.SignBitCount,
                            IntegerBitCount = discoveredBitCount.IntegerBitCount,
                            FractionalBitCount = discoveredBitCount.FractionalBitCount,
                            SizeInBits = sizeInBits
                        };
                        break;
                }
            }
            // Any other EnumIndex except 255 -> this is a parameter that does have repository enum items attached to it
            else if (discoveredParameter.EnumIndex != 255)
            {
                // This branch reads enumerationItems.Ids, which CreateParameterData fills only
                // when the parameter is flagged IsEnum.
                properties = new ParameterProperties
                {
                    Min = range.Item2,
                    Max = range.Item1,
                    SizeInBits = sizeInBits,
                    Values = new Dictionary<string, EnumerationItemIdentifiers>()
                };
                if (parameterFromDiskWithId.Value is not null)
                {
                    properties.EnumerationId = parameterFromDiskWithId.Value.Properties.EnumerationId;
                    // Keeps only known items whose Id still appears in the definition's
                    // enumeration, under their known names; known items the definition no longer
                    // lists are dropped.
                    foreach (var value in parameterFromDiskWithId.Value.Properties.GetEnumerationItemIdentifiers())
                    {
                        for (int i = 0; i < enumerationItems.Ids.Length; i++)
                        {
                            if (value.Value.Id == enumerationItems.Ids[i])
                            {
                                properties.Values.Add(value.Key, value.Value);
                                break;
                            }
                        }
                    }
                    if (properties.Values.Count == 0)
                    {
                        Console.WriteLine();
                    }
                    // Adds a placeholder for each definition Id not yet covered, named by its
                    // position: with Ids [5, 9] and only 5 known, Id 9 is added as _EnumItemID_1
                    // with definition index 1.
                    if (properties.Values.Count < enumerationItems.Ids.Length)
                    {
                        for (int i = 0; i < enumerationItems.Ids.Length; i++)
                        {
                            var existingValue = properties.Values.FirstOrDefault(x => x.Value.Id == enumerationItems.Ids[i]);
                            if (existingValue.Value is null)
                            {
                                EnumerationItemIdentifiers id = new EnumerationItemIdentifiers() { EnumerationDefinitionIndex = ((ushort)i), Id = (uint)enumerationItems.Ids[i] };
                                properties.Values.Add(value: id, key: $"_EnumItemID_{i}");
                            }
                        }
                    }
                }
                else
                {
                    // No known parameter: each definition Id becomes a placeholder item named by
                    // its position; a repeated Id is added only once because the check finds the
                    // earlier item.
                    for (int i = 0; i < enumerationItems.Ids.Length; i++)
                    {
                        if (properties.Values.FirstOrDefault(x => x.Value.Id == enumerationItems.Ids[i]).Value is null)
                        {
                            EnumerationItemIdentifiers id = new EnumerationItemIdentifiers() { EnumerationDefinitionIndex = ((ushort)i), Id = (uint)enumerationItems.Ids[i] };
                            properties.Values.Add(value: id, key: $"_EnumItemID_{i}");
                        }
                    }
                }
            }
            // EnumIndex 255 -> this is a parameter that does not have an enumeration definition attached to it
            else
            {

                properties = new ParameterProperties
                {
                    Min = range.Item2,
                    Max = range.Item1,
                    SizeInBits = sizeInBits,
                    Values = new Dictionary<string, EnumerationItemIdentifiers>()
                };
                // Known parameter: its enumeration Id and all of its items are copied unchanged,
                // since there is no definition enumeration to filter them against.
                if (parameterFromDiskWithId.Value is not null)
                {
                    properties.EnumerationId = (ushort)parameterFromDiskWithId.Value.Properties.EnumerationId;
                    foreach (var value in parameterFromDiskWithId.Value.Properties.GetEnumerationItemIdentifiers())
                    {
                        properties.Values.Add(value.Key, value.Value);
                    }
                }
                else
                {
                    properties.EnumerationId = 0;
                    // Generates one placeholder item per integer from 0 up to the computed maximum
                    // inclusive, so a maximum of 3 yields items 0..3. A fractional maximum is
                    // truncated by the loop bound, and a large maximum is capped at the largest
                    // value the ushort EnumerationDefinitionIndex can hold.
                    for (int i = 0; i <= Math.Min(range.Item1, ushort.MaxValue); i++)
                    {
                        // Id and index are both the loop counter, so i = 2 gives _EnumItemID_2
                        // with Id 2.
                        EnumerationItemIdentifiers id = new EnumerationItemIdentifiers() { EnumerationDefinitionIndex = ((ushort)i), Id = (uint)i };
                        properties.Values.Add($"_EnumItemID_{i}", id);
                    }
                }
            }
            return properties;
        }

        /// <summary>
        /// The checks run in a fixed order and the first that holds decides the type, so a known
        /// parameter's stored type overrides every rule below.
        /// </summary>
        private static ParameterType GetDecodedType(LpiDefinitionBitCount bitCount, (double, double) range, int sizeInBits, LpiDefinitionParameter parameter, ILogicalParameter parameterFromDisk)
        {
            if (parameterFromDisk is not null)
            {
                return parameterFromDisk.DecodedType;
            }
            else if (parameter.EnumIndex != 254)
            {
                // Any EnumIndex other than 254, including 255, decodes as an enumeration, and this
                // test runs before the bit-width tests.
                return ParameterType.Enumeration;
            } // no enum items and only one bit: boolean

            else if (bitCount.IntegerBitCount == 1 && sizeInBits == 1)
            {
                // Exactly one integer bit with no sign or fractional bits.
                return ParameterType.Bool;
            } // unsigned int

            else if ((range.Item1 > 29) && (range.Item2 == 0) && (sizeInBits == 32) && (bitCount.FractionalBitCount == 0))
            {
                // Whole unsigned 32-bit values: 0 sign, 32 integer and 0 fractional bits with no
                // range entry give maximum 4294967295 and minimum 0. A maximum of 29 or less, or
                // any negative minimum, falls through to Integer.
                return ParameterType.UnsignedInt;
            } // int
            else
            {
                // Every remaining layout, fractional ones included, becomes Integer; this method
                // yields FloatingPoint only when a known parameter carries it.
                return ParameterType.Integer;
            }
        }

        /// <summary>
        /// Returns (maximum, minimum) in that order, scaled from the stored fixed-point form by the
        /// fractional bit count.
        /// </summary>
        private static (double, double) CalculateRange(LpiDefinitionParameter discoveredParameter, LpiDefinitionBitCount discoveredBitCount, LpiDefinition lpiDef)
        {
            double maximum;
            double minimum;
            // With a range table entry, the stored normalized limits are divided by 2^fractional
            // bits: 4 fractional bits and a normalized maximum of 160 give 10.0.
            if (discoveredParameter.RangeIndex != 255)
            {
                LpiDefinitionRange range = lpiDef.Ranges[discoveredParameter.RangeIndex];

                double maxRange;
                double minRange = range.NormalizedMinimum;
                maxRange = range.NormalizedMaximum;

                double powerOfTwoFractionalBits = Math.Pow(2, discoveredBitCount.FractionalBitCount);
                double invPOTfrac = 1 / powerOfTwoFractionalBits;

                minimum = invPOTfrac * minRange;
                maximum = invPOTfrac * maxRange;
            }
            else
            {
                // Without a range entry the limits follow from the bit layout alone.
                double powerOfTwoFractionalBits = Math.Pow(2, discoveredBitCount.FractionalBitCount);
                double powerOfTwoIntegerBits = Math.Pow(2, discoveredBitCount.IntegerBitCount);

                // Largest fraction plus largest integer part: 3 integer and 2 fractional bits give
                // 0.75 + 7 = 7.75.
                maximum = (1 / (powerOfTwoFractionalBits) * (powerOfTwoFractionalBits - 1)) + (powerOfTwoIntegerBits - 1);
                if (discoveredBitCount.SignBitCount == 0)
                {
                    minimum = 0;
                }
                else
                {
                    // A sign bit extends the minimum to minus 2^integer bits, e.g. -8 for 3
                    // integer bits.
                    minimum = (powerOfTwoIntegerBits) * (-1);
                }
            }

            return (maximum, minimum);
        }

        /// <summary>
        /// OrderBy is a stable sort with the default string comparer, so contexts with equal names
        /// keep their definition order.
        /// </summary>
        private static List<LogicalParameterContext> ReorderDiscoveredContexts(List<LogicalParameterContext> metadataContexts)
        {
            return metadataContexts.OrderBy(x => x.Name).AsList();
        }

        private static List<LogicalParameterGroup> ReorderDiscoveredGroups(List<LogicalParameterGroup> metadataGroups)
        {
            // Same stable name sort for groups; because placeholder names start with an
            // underscore, they are compared as ordinary strings alongside known names.
            return metadataGroups.OrderBy(x => x.Name).AsList();
        }

        private static List<LogicalParameter> ReorderDiscoveredParameters(List<LogicalParameter> metadataParameters)
        {
            // Same stable name sort for parameters, applied after each parameter's Index is
            // already set.
            return metadataParameters.OrderBy(x => x.Name).AsList();
        }
    }
}
