/*
 * Reads the version numbers of the Manufacturer Data Area (MDA) identities from device memory.
 * Both public methods go through ReadVersions. For each requested identity, it finds that
 * identity's named block in the firmware metadata, reads the block's bytes with the injected
 * reader delegate, and decodes bit-indexed fields into one DigitalInstrumentValues collection. Two
 * correction steps then adjust the merged values, and GetVersionForIdentity builds a Version from
 * each identity's release and development fields. The field layouts and the major/minor name pairs
 * sit in static maps that are built on first use and shared by every instance.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

/// <summary>Statically valued memory-based MDA version provider.</summary>
public class MemoryMdaVersionProvider : ICompatibleMdaVersionProvider
{
    /// <summary>
    /// Block names are matched exactly against the memory block names in the firmware metadata.
    /// Fitting and Audiology read from two different user areas; Engineering reads from its own
    /// block.
    /// </summary>
    private const string FittingIdentityMdaBlock = "EEPROM_MDA_UserArea_B";
    private const string AudiologyIdentityMdaBlock = "EEPROM_MDA_UserArea_A";
    private const string EngineeringIdentityMdaBlock = "EEPROM_EngineeringIdentity";

    private readonly IFirmwareMetadataProvider _metadataProvider;
    /// <summary>
    /// Called with the bank identifier, the block offset and the byte count computed in
    /// ReadVersions. The returned bytes are decoded from position 0, so every field offset in the
    /// maps is relative to the block start.
    /// </summary>
    private readonly Func<MemoryIdentifier, int, int, byte[]> _memoryDataReader;

    /// <summary>
    /// Static and filled on first use, so all instances share these layouts. Each entry pairs a
    /// metadata block name with the bit-indexed fields decoded from that block.
    /// </summary>
    private static IDictionary<MdaIdentity, (string blockAssociation, IDictionary<string, ParameterDefinition<uint>> definitions)>? _mdaDefinitionMap;

    /// <summary>
    /// Names, for each identity, the decoded fields used as the major and minor parts of its
    /// Version.
    /// </summary>
    private static IDictionary<MdaIdentity, (ParameterIdentifier majorVersionParameter, ParameterIdentifier minorVersionParameter)>? _identityParameterMap;

    public MemoryMdaVersionProvider(IFirmwareMetadataProvider metadataProvider, Func<MemoryIdentifier, int, int, byte[]> memoryDataReader)
    {
        _metadataProvider = metadataProvider.ThrowIfNull(nameof(metadataProvider));
        _memoryDataReader = memoryDataReader.ThrowIfNull(nameof(memoryDataReader));
    }

    /// <inheritdoc />
    public IDictionary<MdaIdentity, Version> GetLatestSupportedVersions(FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger)
    {
        // Every identity is read into one collection before any Version is built, and each lookup
        // below then takes its pair from that collection.
        var instrumentValues = ReadVersions(logger, MdaIdentity.All, configurationVersion);

        return MdaIdentity.All.ToDictionary(id => id, id => GetVersionForIdentity(id, instrumentValues));
    }

    /// <inheritdoc />
    public Version GetLatestSupportedVersion(MdaIdentity identity, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger)
    {
        // Only this identity's block is read. The correction steps check for their keys first, so
        // a step is skipped when its identity was not read.
        var instrumentValues = ReadVersions(logger, new[] { identity }, configurationVersion);

        return GetVersionForIdentity(identity, instrumentValues);
    }

    private DigitalInstrumentValues ReadVersions(ICategorizedLogger logger, IReadOnlyList<MdaIdentity> identities, FirmwareConfigurationVersion configurationVersion)
    {
        var versionParameterValues = new DigitalInstrumentValues(20);

        // Metadata is fetched once per call and reused for every identity's block lookup.
        var metadata = _metadataProvider.GetFirmwareMetadata(configurationVersion, logger);

        foreach (MdaIdentity identity in identities)
        {
            (string blockAssociation, var definitions) = MdaDefinitionMap[identity];

            var mdaProperties = ReadVersions(blockAssociation, metadata, logger, definitions);

            // The three layouts use distinct field names, so merging them adds no duplicate keys.
            versionParameterValues.AddRange(mdaProperties);
        }

        // The corrections run on the merged values after all reads. The engineering step needs the
        // current and old fields that were decoded from the same bytes.
        CorrectEngineeringMdaVersions(versionParameterValues);

        CorrectFittingMdaDevelopmentVersion(versionParameterValues);

        return versionParameterValues;
    }

    /// <summary>
    /// Takes the first block named blockAssociation across all banks, together with its bank's name
    /// and word size and the block's offset. First throws if no bank has such a block. The read
    /// length is then sized to reach the end of the furthest field.
    /// </summary>
    private DigitalInstrumentValues ReadVersions(string blockAssociation, FirmwareMetadata metadata, ICategorizedLogger logger, IDictionary<string, ParameterDefinition<uint>> definitions)
    {
        (string bankName, byte wordSize, int blockOffset) = metadata.MemoryBanks.SelectMany(bank => bank.MemoryBlocks, (bank, block) => new { bank, block })
                                                                    .Where(b => b.block.Name == blockAssociation)
                                                                    .Select(b => (b.bank.Name, b.bank.WordSize, (int)b.block.Offset))
                                                                    .First();

        var memoryIdentifier = MemoryIdentifier.ByName(bankName);

        // End of the furthest field. For Fitting, both fields start at byte 0, so this is 0 plus
        // the larger field's byte size.
        int maximumByteAddress = definitions.Values.Max(def => def.ByteOffset + def.ByteSize);

        if (wordSize != 1)
        {
            // Rounds the length up to the bank's word size. For example, an end of 7 with a word
            // size of 4 gives 7 + 4 - 3 = 8.
            maximumByteAddress += wordSize - maximumByteAddress % wordSize;
        }

        return ReadVersionInstrumentValues(logger, definitions, memoryIdentifier, (bankName, wordSize, blockOffset), maximumByteAddress);
    }

    /// <summary>
    /// Reads the block's bytes once, then decodes each definition from that one buffer at its own
    /// offset.
    /// </summary>
    private DigitalInstrumentValues ReadVersionInstrumentValues(ICategorizedLogger logger,
                                                                IDictionary<string, ParameterDefinition<uint>> definitions,
                                                                MemoryIdentifier memoryIdentifier,
                                                                (string bankName, byte wordSize, int blockOffset) blockProperties,
                                                                int maxByteAddress)
    {
        var instrumentValues = new DigitalInstrumentValues(20);

        // The read starts at the block offset and covers maxByteAddress bytes, so the buffer holds
        // the block from its first byte.
        var buffer = new ArrayBackedRandomAccessBuffer(_memoryDataReader(memoryIdentifier, blockProperties.blockOffset, maxByteAddress), 0);

        foreach (var definition in definitions)
        {
            // An out-of-range encoded value is reported through the callback to the logger, and
            // decoding goes on. The decoded uint is stored as an int under the definition's name.
            instrumentValues.Add(definition.Key,
                                 (int)definition.Value.DecodeValue(buffer, (_, _, val, minValue, maxValue) => logger.Error(FormattableString.Invariant($"The encoded value '{val}' of the parameter '{definition.Key}' is out of range. MinValue: {minValue}, MaxValue: {maxValue}."))));
        }

        return instrumentValues;
    }

    /// <summary>
    /// The release field becomes the major part and the development field the minor part, so
    /// release 2 with development 5 gives 2.5. Both fields must be present in instrumentValues.
    /// </summary>
    private static Version GetVersionForIdentity(MdaIdentity identity, DigitalInstrumentValues instrumentValues)
    {
        (ParameterIdentifier majorVersionParameter, ParameterIdentifier minorVersionParameter) = IdentityParameterMap[identity];

        return new Version((int)instrumentValues[majorVersionParameter], (int)instrumentValues[minorVersionParameter]);
    }

    /// <summary>
    /// When the current engineering release field decodes below 0x10, both release and development
    /// are replaced by the old fields decoded from the same bytes 4 and 3. For example, a release
    /// of 0x0C is replaced, while 0x10 or more is kept. The old keys belong to the same layout, so
    /// they are present whenever the release key is.
    /// </summary>
    private static void CorrectEngineeringMdaVersions(DigitalInstrumentValues versionParameterValues)
    {
        if (versionParameterValues.ContainsKey("EngineeringIdentityMDAReleaseVersion") && (int)versionParameterValues["EngineeringIdentityMDAReleaseVersion"] < 0x10)
        {
            versionParameterValues["EngineeringIdentityMDAReleaseVersion"] = versionParameterValues["MDA_EngineeringIdentityOldReleaseVersion"];
            versionParameterValues["EngineeringIdentityMDADevelopmentVersion"] = versionParameterValues["MDA_EngineeringIdentityOldDevelopmentVersion"];
        }
    }

    /// <summary>
    /// A Fitting development value of 3 with release 1 is set to 1, so the Fitting Version becomes
    /// 1.1 instead of 1.3. Other combinations stay as read. The release key is read without a
    /// check, which holds because both Fitting fields are read together.
    /// </summary>
    private static void CorrectFittingMdaDevelopmentVersion(DigitalInstrumentValues versionParameterValues)
    {
        if (versionParameterValues.ContainsKey("FittingMDADevelopmentVersion") && (int)versionParameterValues["FittingMDADevelopmentVersion"] == 3 && (int)versionParameterValues["FittingMDAReleaseVersion"] == 1)
        {
            versionParameterValues["FittingMDADevelopmentVersion"] = 1;
        }
    }

    /// <summary>
    /// Built once on first access and then reused. The current and old Engineering release fields
    /// share byte 4 and the development fields share byte 3; they differ only in the remaining
    /// constructor arguments, which gives the correction step two decodings of the same bytes. The
    /// Fitting and Audiology pairs each share byte 0.
    /// </summary>
    private static IDictionary<MdaIdentity, (string blockAssociation, IDictionary<string, ParameterDefinition<uint>> definitions)> MdaDefinitionMap
    {
        get
        {
            _mdaDefinitionMap ??= new Dictionary<MdaIdentity, (string blockAssociation, IDictionary<string, ParameterDefinition<uint>> definitions)>
            {
                [MdaIdentity.Engineering] = (EngineeringIdentityMdaBlock,
                                             new Dictionary<string, ParameterDefinition<uint>>(5)
                                             {
                                                 ["MDA_EngineeringIdentityIsManufacturable"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 7, 7, 1, true),
                                                 ["EngineeringIdentityMDAReleaseVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 4, 7, 8, true),
                                                 ["MDA_EngineeringIdentityOldReleaseVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 4, 7, 6, true),
                                                 ["EngineeringIdentityMDADevelopmentVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 3, 7, 8, true),
                                                 ["MDA_EngineeringIdentityOldDevelopmentVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 3, 7, 6, true),
                                             }),

                [MdaIdentity.Fitting] = (FittingIdentityMdaBlock,
                                         new Dictionary<string, ParameterDefinition<uint>>
                                         {
                                             ["FittingMDAReleaseVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 0, 7, 6, true),
                                             ["FittingMDADevelopmentVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 0, 1, 6, true)
                                         }),

                [MdaIdentity.Audiology] = (AudiologyIdentityMdaBlock,
                                           new Dictionary<string, ParameterDefinition<uint>>
                                           {
                                               ["AudiologyIdentityMDAReleaseVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 0, 7, 6, true),
                                               ["AudiologyIdentityMDADevelopmentVersion"] = new UnsignedIntegerBitIndexedDefinition(byteOffset: 0, 1, 6, true)
                                           })
            };

            return _mdaDefinitionMap;
        }
    }

    /// <summary>
    /// Built once on first access. The names here must match keys in MdaDefinitionMap, and every
    /// identity in MdaIdentity.All needs an entry, or GetLatestSupportedVersions fails at the
    /// lookup.
    /// </summary>
    private static IDictionary<MdaIdentity, (ParameterIdentifier majorVersionParameter, ParameterIdentifier minorVersionParameter)> IdentityParameterMap
    {
        get
        {
            _identityParameterMap ??= new Dictionary<MdaIdentity, (ParameterIdentifier majorVersionParameter, ParameterIdentifier minorVersionParameter)>
            {
                [MdaIdentity.Fitting] = ("FittingMDAReleaseVersion", "FittingMDADevelopmentVersion"),
                [MdaIdentity.Audiology] = ("AudiologyIdentityMDAReleaseVersion", "AudiologyIdentityMDADevelopmentVersion"),
                [MdaIdentity.Engineering] = ("EngineeringIdentityMDAReleaseVersion", "EngineeringIdentityMDADevelopmentVersion")
            };

            return _identityParameterMap;
        }
    }
}
