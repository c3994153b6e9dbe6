/*
 * Reads an XML logical parameter interface file, upgrades it if needed, deserializes it and turns
 * it into a LogicalFirmwareMetadata. ToLogicalFirmwareDefinition loads the entity through
 * LoadLpiEntityFromXmlFile. For each context it selects the parameter groups that the context's
 * group sequence names and builds them with CreateParameterGroups, which calls CreateParameters
 * per group, which calls CreateDataType per parameter. The interface version is built last from
 * the device class, family and configuration identifiers. One upgrader Agent is held per instance
 * and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;
using Zenrovio.SWT.Upgrader.Piccolo.LPI;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    public class LogicalFirmwareDefinitionConverter : ILogicalParameterFirmwareMetadataConverter
    {
        private readonly IDirectoryService _directoryService;
        private readonly ISerializer<LogicalParameterInterfaceEntity> _lpiSerializer;
        private readonly Agent _lpiUpgrader = new Agent();

        /// <summary>
        /// Both dependencies are optional: a null serializer falls back to a new XmlSerializer and
        /// a null directory service to DirectoryService.Common.
        /// </summary>
        public LogicalFirmwareDefinitionConverter(IDirectoryService directoryService = null, ISerializer<LogicalParameterInterfaceEntity> serializer = null)
        {
            _lpiSerializer = serializer ?? new XmlSerializer<LogicalParameterInterfaceEntity>();
            _directoryService = directoryService ?? DirectoryService.Common;
        }

        public LogicalFirmwareMetadata ToLogicalFirmwareDefinition(string xmlFilePath)
        {
            var converted = new LogicalFirmwareMetadata()
            {
                MutableContexts = new List<LogicalParameterContext>()
            };

            var lpiEntity = LoadLpiEntityFromXmlFile(xmlFilePath);
            // The chain DeviceClass, LpiFamily, LpiConfiguration is followed without null checks,
            // so the file must contain all three levels.
            var lpiConfiguration = lpiEntity.DeviceClass.LpiFamily.LpiConfiguration;

            foreach (var context in lpiConfiguration.ContextCollection)
            {
                var converterContext = new LogicalParameterContext()
                {
                    Id = (ushort)context.Id,
                    Name = context.Name,
                    Index = (ushort)context.Index,
                    AfsFile = context.AfsFile,
                    IsPersistent = context.Persistent
                };

                // Keeps the groups whose name appears in this context's sequence, using ordinal
                // case-sensitive matching, and in the order of ParameterGroupCollection rather
                // than the sequence order.
                var contextGroupCollection = lpiConfiguration.ParameterGroupCollection
                    .Where(pgc => context.ParameterGroupSequence
                        .Select(reference => reference.ParameterGroupName)
                        .Contains(pgc.Name));

                // Only this context's groups are passed on, so the by-name lookups in
                // CreateParameterGroups and CreateParameters search within this context alone.
                var definedGroupsInContext = CreateParameterGroups(contextGroupCollection.ToList(),
                    context.ParameterGroupSequence,
                    lpiConfiguration.EnumerationDefinitionCollection);

                converterContext.SetContextGroups(definedGroupsInContext);

                converted.MutableContexts.Add(converterContext);
            }

            var deviceClassId = lpiEntity.DeviceClass.Id;
            var familyId = lpiEntity.DeviceClass.LpiFamily.Id;
            var configId = lpiEntity.DeviceClass.LpiFamily.LpiConfiguration.Identifier;

            // Major and Minor come from the configuration element, and the remaining parts from
            // the device class, family and configuration identifiers read above.
            converted.MutableLogicalParameterInterfaceVersion = new LogicalParameterInterfaceVersion(deviceClassId, familyId, lpiConfiguration.Major, lpiConfiguration.Minor, configId);

            return converted;
        }

        /// <summary>
        /// XDocument.Load reads the input stream through, and Save leaves the memory stream at its
        /// end, so each stream is rewound with ResetPosition before deserializing. When the
        /// upgrader reports no change, the original file bytes are deserialized rather than the
        /// re-saved document.
        /// </summary>
        private LogicalParameterInterfaceEntity LoadLpiEntityFromXmlFile(string xmlFilePath)
        {
            // The using declaration keeps the file stream open until the method returns, which the
            // non-upgraded path needs in order to read it a second time.
            using var inputStream = _directoryService.OpenReadFile(xmlFilePath);
            var lpiDocument = System.Xml.Linq.XDocument.Load(inputStream);

            var isUpgraded = false;
            // The upgrader reports through the ref flag whether it changed the document, and that
            // flag chooses which stream gets deserialized.
            lpiDocument = _lpiUpgrader.Upgrade(lpiDocument, ref isUpgraded);
            if (isUpgraded)
            {
                using var upgradedStream = new MemoryStream();
                lpiDocument.Save(upgradedStream);
                return _lpiSerializer.Deserialize(upgradedStream.ResetPosition());
            }

            return _lpiSerializer.Deserialize(inputStream.ResetPosition());
        }

        /// <summary>
        /// Each group is matched to its reference case-insensitively, and Single throws when the
        /// sequence has no entry for the group or has more than one, for example the same name
        /// listed twice or two names differing only in case. Index and Cacheable come from the
        /// context's reference, while Id, Major and Minor come from the group definition.
        /// </summary>
        private static List<LogicalParameterGroup> CreateParameterGroups(IList<FirmwareConfigurationParameterGroupEntity> pgCollection, IReadOnlyCollection<ParameterGroupReferenceSequenceItemEntity> parameterGroupSequence, IList<FirmwareConfigurationEnumerationDefinitionEntity> enumCollection)
        {
            var parameterGroups = new List<LogicalParameterGroup>(pgCollection.Count);
            foreach (var group in pgCollection)
            {
                var reference = parameterGroupSequence.Single(x => x.ParameterGroupName.Equals(group.Name, StringComparison.OrdinalIgnoreCase));

                var definedGroup = new LogicalParameterGroup
                {
                    Name = group.Name,
                    Id = (ushort)group.Id,
                    Index = (ushort)reference.Index,
                    Cacheable = reference.Cacheable,
                    Major = (int)group.Major,
                    Minor = (int)group.Minor
                };

                // The new group is passed into CreateParameters so that each parameter links back
                // to it, and the direction is built from the group's direction string.
                definedGroup.SetGroupParametersAndDirection(CreateParameters(@group.Name, pgCollection, enumCollection, definedGroup),
                    new LogicalParameterGroupDirection(group.Direction));

                parameterGroups.Add(definedGroup);
            }

            return parameterGroups;
        }

        /// <summary>
        /// The group entity is looked up again by name, case-insensitively, and Single throws if
        /// two groups in the collection differ only in case.
        /// </summary>
        private static List<LogicalParameter> CreateParameters(string pgcName, IList<FirmwareConfigurationParameterGroupEntity> parameterCollection, IList<FirmwareConfigurationEnumerationDefinitionEntity> enumCollection, ILogicalParameterGroup group)
        {
            var groupEntity = parameterCollection.Single(pgc => string.Equals(pgc.Name, pgcName, StringComparison.OrdinalIgnoreCase));
            // The projection is lazy, so Count() and the foreach each enumerate it and call
            // CreateDataType again. CreateDataType only builds new objects, so both passes agree.
            var parameters = groupEntity.Parameter.Select(p => (CreateDataType(p.DataType, enumCollection), p));

            var definedParameters = new List<LogicalParameter>(parameters.Count());

            foreach (var param in parameters)
            {
                // Item1.Item2 is the ParameterType and Item1.Item1 the ParameterProperties from
                // CreateDataType. A parameter is read-only when its group's direction is "Output",
                // compared case-insensitively.
                var converterParameter = new LogicalParameter
                {
                    Id = param.p.Id,
                    Name = param.p.Name,
                    Index = param.p.Index,
                    ElementCount = (int)param.p.ElementCount,
                    DecodedType = param.Item1.Item2,
                    IsReadOnly = groupEntity.Direction.Equals("Output", StringComparison.OrdinalIgnoreCase)
                };

                converterParameter.SetParameterProperties(param.Item1.Item1);
                converterParameter.SetParameterGroup(group);

                definedParameters.Add(converterParameter);
            }

            return definedParameters;
        }

        /// <summary>
        /// Chooses the case by the runtime type of dataType.Item. A null Item matches none of the
        /// type patterns and, like any unlisted type, ends in the NotSupportedException.
        /// </summary>
        private static (ParameterProperties, ParameterType) CreateDataType(FirmwareConfigurationParameterGroupParameterDataTypeEntity dataType, IList<FirmwareConfigurationEnumerationDefinitionEntity> enumCollection)
        {
            ParameterProperties properties;
            ParameterType parameterType;

            switch (dataType.Item)
            {
                case FixedPointDataTypeEntity fixedPointDataType:
                    // Max and Min are the normalized values scaled down by 2^FractionalBitCount.
                    // Example: sign 1, integer 7, fractional 8 gives SizeInBits 16, and a
                    // NormalizedMax of 25600 becomes 25600 / 256 = 100.0.
                    properties = new ParameterProperties
                    {
                        SignBitCount = fixedPointDataType.SignBitCount,
                        IntegerBitCount = fixedPointDataType.IntegerBitCount,
                        FractionalBitCount = fixedPointDataType.FractionalBitCount,
                        SizeInBits = fixedPointDataType.SignBitCount + fixedPointDataType.IntegerBitCount + fixedPointDataType.FractionalBitCount,
                        Max = fixedPointDataType.NormalizedMax / Math.Pow(2.0, fixedPointDataType.FractionalBitCount),
                        Min = fixedPointDataType.NormalizedMin / Math.Pow(2.0, fixedPointDataType.FractionalBitCount)
                    };
                    parameterType = ParameterType.FixedPoint;
                    break;
                case IntegerDataTypeEntity intDataType:
                {
                    // Example: SignBitCount 1 with IntegerBitCount 32 sums to 33 and throws, so a
                    // 32-integer-bit type passes only when the sum stays within 32.
                    if (intDataType.IntegerBitCount + intDataType.SignBitCount > 32)
                    {
                        throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Integer data type has {nameof(IntegerDataTypeEntity.IntegerBitCount)}={intDataType.IntegerBitCount} and {nameof(IntegerDataTypeEntity.SignBitCount)}={intDataType.SignBitCount} which exceeds 32 bits."));
                    }

                    // Integers narrower than 32 integer bits are Integer; exactly 32 bits are
                    // UnsignedInt.
                    if (intDataType.IntegerBitCount < 32)
                        parameterType = ParameterType.Integer;
                    else
                        parameterType = ParameterType.UnsignedInt;
                    // Unlike fixed point, the normalized bounds are used as they are, since there
                    // are no fractional bits to scale by.
                    properties = new ParameterProperties
                    {
                        SignBitCount = intDataType.SignBitCount,
                        IntegerBitCount = intDataType.IntegerBitCount,
                        SizeInBits = intDataType.SignBitCount + intDataType.IntegerBitCount,
                        Max = intDataType.NormalizedMax,
                        Min = intDataType.NormalizedMin
                    };
                    break;
                }
                // A boolean is fixed at one bit ranging over 0 to 1.
                case BooleanDataTypeEntity _:
                    properties = new ParameterProperties
                    {
                        Max = 1.0,
                        Min = 0.0,
                        IntegerBitCount = 1,
                        SizeInBits = 1
                    };
                    parameterType = ParameterType.Bool;
                    break;
                // Each UTF8 element is one byte ranging over 0 to 255, with no integer bit count.
                // ByteDataTypeEntity below gets the same properties but ParameterType.Byte.
                case UTF8DataTypeEntity _:
                    properties = new ParameterProperties
                    {
                        Max = 255.0,
                        Min = 0.0,
                        IntegerBitCount = null,
                        SizeInBits = 8
                    };
                    parameterType = ParameterType.Utf8;
                    break;
                case EnumerationDataTypeEntity enumeration:
                {
                    // Looks up the definition by DefinitionName and then the enumeration within it
                    // by EnumerationName, both with case-sensitive ==. Failing at either step
                    // leaves enumEntity null and throws.
                    var enumDefinition = enumCollection.FirstOrDefault(a => a.Name == enumeration.DefinitionName);
                    var enumEntity = enumDefinition?.Enumeration?.FirstOrDefault(a => a.Name == enumeration.EnumerationName);
                    if (enumEntity == null)
                    {
                        throw new InvalidOperationException(FormattableString.Invariant($"Cannot find an {nameof(EnumerationEntity)} in EnumerationDefiniton with the DefinitionName: {enumeration.DefinitionName} and EnumerationName {enumeration.EnumerationName}."));
                    }

                    var values = enumEntity.Item;

                    parameterType = ParameterType.Enumeration;

                    // Pairs each item definition with every enumeration item whose Value equals
                    // the definition's Name, storing the item's Index and the definition's Id
                    // under that Value. Items without a matching definition are left out.
                    // Dictionary.Add throws if the same Value matches twice.
                    var enumItemIdentifiers = new Dictionary<string, EnumerationItemIdentifiers>();
                    for (var definitionItem = 0; definitionItem < enumDefinition.ItemDefinition.Count; definitionItem++)
                    {
                        for (var enumerationItem = 0; enumerationItem < values.Count; enumerationItem++)
                        {
                            if (enumDefinition.ItemDefinition[definitionItem].Name == values[enumerationItem].Value)
                            {
                                enumItemIdentifiers.Add(values[enumerationItem].Value, new EnumerationItemIdentifiers((ushort)values[enumerationItem].Index, (ushort)enumDefinition.ItemDefinition[definitionItem].Id));
                            }
                        }
                    }

                    // The pairs are ordered by EnumerationDefinitionIndex and turned back into a
                    // dictionary by AsDictionary.
                    var sortedValues = enumItemIdentifiers.OrderBy(x => x.Value.EnumerationDefinitionIndex).AsDictionary();

                    // Min and Max take the Index of the first and last items as listed, not the
                    // smallest and largest. For example, items indexed 0, 1 and 2 give Min 0 and
                    // Max 2. First throws if the enumeration has no items.
                    properties = new ParameterProperties
                    {
                        Min = values.First().Index,
                        Max = values.Last().Index,
                        SizeInBits = (int)enumEntity.BitCount,
                        Values = sortedValues,
                        EnumerationId = (int)enumEntity.Id
                    };

                    break;
                }
                case ByteDataTypeEntity _:
                    properties = new ParameterProperties
                    {
                        Max = 255.0,
                        Min = 0.0,
                        IntegerBitCount = null,
                        SizeInBits = 8
                    };
                    parameterType = ParameterType.Byte;
                    break;
                case DateTimeDataTypeEntity _:
                    // 4294967295 is 2^32 - 1, the largest value in the 32 bits given here.
                    properties = new ParameterProperties
                    {
                        Max = 4294967295.0,
                        Min = 0.0,
                        IntegerBitCount = 32,
                        SizeInBits = 32
                    };
                    parameterType = ParameterType.DateTime;
                    break;
                default:
                    throw new NotSupportedException(FormattableString.Invariant($"Could not determine {nameof(FirmwareConfigurationParameterGroupParameterEntity.DataType)}"));
            }

            return (properties, parameterType);
        }
    }
}
