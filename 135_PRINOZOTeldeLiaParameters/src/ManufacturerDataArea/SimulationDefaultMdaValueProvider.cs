/*
 * Supplies default MDA parameter values for simulation. For each requested identity, it asks the
 * version provider for the latest supported version, then takes that version's defaults from an
 * application cache. On a miss, it builds the defaults from the MDA memory block's bit-indexed
 * parameters. Each parameter key is resolved to a simple name and paired with its converted
 * Defaults entry or entries. The per-identity results are merged into one collection.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;

using System;
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

/// <summary>Statically valued simulation default value provider.</summary>
public class SimulationDefaultMdaValueProvider : ICompatibleDefaultMdaValueProvider
{
    private readonly IMdaBlockProvider _blockProvider;
    private readonly IApplicationCache _applicationCache;
    private readonly IParameterNameResolver _nameResolver;
    private readonly ICompatibleMdaVersionProvider _versionProvider;

    public SimulationDefaultMdaValueProvider(ICompatibleMdaVersionProvider versionProvider, IMdaBlockProvider blockProvider, IParameterNameResolver nameResolver, IApplicationCache? applicationCacheOverride = null)
    {
        _nameResolver = nameResolver.ThrowIfNull(nameof(nameResolver));
        _blockProvider = blockProvider.ThrowIfNull(nameof(blockProvider));
        // Without an override the shared ApplicationCache.Common is used, so defaults created by
        // one instance are reused by other instances.
        _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
        _versionProvider = versionProvider.ThrowIfNull(nameof(versionProvider));
    }

    /// <inheritdoc />
    public DigitalInstrumentValues GetDefaultValuesForIdentity(MdaIdentity identity, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger)
    {
        return GetDefaultValuesForIdentities(new[] { identity }, configurationVersion, logger);
    }

    /// <inheritdoc />
    public DigitalInstrumentValues GetDefaultValuesForIdentities(IEnumerable<MdaIdentity> identities, FirmwareConfigurationVersion configurationVersion, ICategorizedLogger logger)
    {
        // The values of every requested identity are merged into this one collection.
        var result = new DigitalInstrumentValues();

        foreach (var identity in identities)
        {
            // The version selects both the cache entry and the block layout that the defaults come
            // from.
            var version = _versionProvider.GetLatestSupportedVersion(identity, configurationVersion, logger);

            var values = GetOrCreateDefaultValuesForIdentity(identity, version, logger, _blockProvider, _nameResolver, _applicationCache);
            result.AddRange(values);
        }

        return result;
    }

    private static DigitalInstrumentValues GetOrCreateDefaultValuesForIdentity(MdaIdentity identity, Version version, ICategorizedLogger logger, IMdaBlockProvider blockProvider, IParameterNameResolver nameResolver, IApplicationCache applicationCache)
    {
        // Each identity gets its own cache, named from the class and the identity; entries inside
        // it are keyed by Version.
        var cacheKey = FormattableString.Invariant($"{nameof(SimulationDefaultMdaValueProvider)}-{identity}");

        // The factory builds values only when no entry exists for this version, and it logs
        // through the logger of that call. Clone is called on the cached object before it is
        // returned.
        return applicationCache.GetCache<Version, DigitalInstrumentValues>(cacheKey, 5)
                               .AddOrGetExisting(version, () => CreateDefaultValuesForIdentity(identity, version, logger, blockProvider, nameResolver))
                               .Clone();
    }

    private static DigitalInstrumentValues CreateDefaultValuesForIdentity(MdaIdentity identity, Version version, ICategorizedLogger logger, IMdaBlockProvider blockProvider, IParameterNameResolver nameResolver)
    {
        var result = new DigitalInstrumentValues();
        // The layout for this identity and version; its bit-indexed parameters and their Defaults
        // supply every value.
        var block = blockProvider.GetMdaMemoryBlock(identity, version, logger);

        foreach (BitIndexedParameter bitIndexedParameter in block.BitIndexedParameters)
        {
            // The position counts every key, resolved or not, so PerMemory parameters stay aligned
            // with their Defaults entries.
            int index = 0;
            var defaultValues = bitIndexedParameter.Defaults;

            foreach (var parameterKey in bitIndexedParameter.GetParameterKeys(string.Empty, block.Name))
            {
                // A null result means the key has no simple name; the key is then skipped with a
                // warning.
                var simpleName = nameResolver.SimpleParameterNameAndMemoryIndexForKey(parameterKey);

                if (simpleName == null)
                {
                    index++;
                    logger.Warn(FormattableString.Invariant($"The {identity} MDA parameter '{block.Name}:{bitIndexedParameter.Name}' could not be resolved."));
                    continue;
                }

                object parameterValue;

                if (bitIndexedParameter.CollectionType == BitIndexedCollectionType.PerMemory)
                {
                    // PerMemory parameters take one default per generated key, so Defaults needs
                    // at least as many entries as keys.
                    parameterValue = bitIndexedParameter.ParameterType.ConvertParameterValueToType(defaultValues[index]);
                }
                else if (bitIndexedParameter.CollectionType == BitIndexedCollectionType.Array)
                {
                    // Array parameters convert the whole Defaults collection for their one key.
                    parameterValue = bitIndexedParameter.ParameterType.ConvertParameterValueToType(defaultValues);
                }
                else
                {
                    // Any other collection type throws and ends building this identity's values.
                    throw new System.ArgumentOutOfRangeException(bitIndexedParameter.Name, FormattableString.Invariant($"Unknown bit-indexed parameter collection type: {bitIndexedParameter.CollectionType}."));
                }

                // Stored under the resolved simple name; index then moves on to the next key.
                result.Add(simpleName.Value, parameterValue);
                index++;
            }
        }

        return result;
    }
}
