/*
 * Builds a map from parameter identifiers to parameter definitions for one firmware configuration
 * version. Only the supported names that resolve against that firmware's metadata are mapped.
 * GetParameterDefinitionMap wraps the build in a callback: with no use-case name the map is
 * rebuilt on every call, and with one it is cached per use case and configuration version.
 * CreateParameterDefinitions resolves each supported name, and GetAllParametersWithName gathers
 * every memory block that holds that name, together with an optional index. Each match then
 * becomes an identifier and a definition from the factory. Matches without an index get their
 * block name as a prefix whenever there is more than one of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.ParameterProperties;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    ///     Provides a mapping of logical naming for MDA parameters to the defined physical bits that store each value.
    /// </summary>
    public class SpecifiedParameterDefinitionMapProvider : IParameterDefinitionMapProvider
    {
        private readonly IApplicationCache _applicationCache;
        private readonly IMemoryBlockPresetProvider _presetProvider;
        private readonly IFirmwareMetadataProvider _metadataProvider;
        private readonly IParameterDefinitionFactory _definitionFactory;
        private readonly IReadOnlyCollection<string> _supportedParameterNames;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecifiedParameterDefinitionMapProvider"/> class.
        /// </summary>
        /// <param name="metadataProvider">The provider of the firmware metadata.</param>
        /// <param name="supportedParameterNames">The names of the parameters to map.</param>
        /// <param name="definitionFactory">The factory that creates the parameter definitions.</param>
        /// <param name="applicationCacheOverride">The cache in which the maps are kept.</param>
        /// <param name="presetProvider">The provider of memory block presets.</param>
        /// <param name="logger">The logger to use.</param>
        public SpecifiedParameterDefinitionMapProvider(IFirmwareMetadataProvider metadataProvider, IReadOnlyCollection<string> supportedParameterNames, IParameterDefinitionFactory? definitionFactory = null, IApplicationCache? applicationCacheOverride = null, IMemoryBlockPresetProvider? presetProvider = null, Logger? logger = null)
        {
            this._logger = (logger ?? Logger.Common()).BindCategory(this);
            this._presetProvider = presetProvider ?? MemoryBlockPresetProvider.Common;
            this._applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            this._metadataProvider = metadataProvider.ThrowIfNull(nameof(metadataProvider));
            this._definitionFactory = definitionFactory ?? ParameterDefinitionFactory.Common;
            // A null list of names becomes empty, which makes every map empty rather than
            // throwing.
            this._supportedParameterNames = supportedParameterNames ?? Array.Empty<string>();
        }

        /// <inheritdoc/>
        public IDictionary<ParameterIdentifier, ParameterDefinition> GetParameterDefinitionMap(FirmwareConfigurationVersion configurationVersion, string? useCaseName = null)
        {
            // The callback captures configurationVersion, so the firmware metadata is fetched only
            // when a map is actually built.
            Func<IDictionary<ParameterIdentifier, ParameterDefinition>> parameterDefinitionMapCacheCallback
                = () =>
                    CreateParameterDefinitions(
                        this._metadataProvider.GetFirmwareMetadata(configurationVersion, this._logger),
                        this._presetProvider,
                        this._definitionFactory,
                        this._supportedParameterNames,
                        this._logger);

            if (useCaseName is null)
            {
                // Without a use-case name nothing is cached. The metadata is fetched and a new
                // dictionary is built on every call.
                return parameterDefinitionMapCacheCallback();
            }
            else
            {
                // The cache is named by the use case and keyed by the configuration version, so
                // one use case keeps a map per version. The cached dictionary is shared by all
                // callers of that use case and version, so changes to it are seen later.
                return this._applicationCache.GetCache<FirmwareConfigurationVersion, IDictionary<ParameterIdentifier, ParameterDefinition>>(useCaseName, 2)
                    .AddOrGetExisting(configurationVersion, parameterDefinitionMapCacheCallback);
            }
        }

        /// <summary>
        /// This method is static and takes every dependency as an argument, so it reads no instance
        /// state while running inside the cache callback.
        /// </summary>
        private static IDictionary<ParameterIdentifier, ParameterDefinition> CreateParameterDefinitions(FirmwareMetadata metadata, IMemoryBlockPresetProvider presetProvider, IParameterDefinitionFactory definitionFactory, IReadOnlyCollection<string> supportedParameterNames, ICategorizedLogger logger)
        {
            // Generated for each parameter name.
            string parameterIdentifierName;

            // The capacity is only a sizing guess: one supported name can add several entries or
            // none.
            var definitionMap = new Dictionary<ParameterIdentifier, ParameterDefinition>(supportedParameterNames.Count * 2);
            foreach (string supportedParameterName in supportedParameterNames)
            {
                // A name that does not resolve against this metadata is skipped and adds no entry.
                if (NonVolatileParameterPropertyProvider.TryResolveNonVolatileFirmwareParameterName(supportedParameterName, metadata, out parameterIdentifierName))
                {
                    var parametersWithName = GetAllParametersWithName(parameterIdentifierName, metadata, presetProvider);
                    // Only matches without an index can collide on the bare name. For example,
                    // blocks A and B without an index and block C with index 2 give "A:x", "B:x"
                    // and the plain "x" with index 2. If only A lacked an index, A would keep the
                    // plain name.
                    bool doPrefixName = parametersWithName.Count(x => !x.Item4.HasValue) > 1;
                    foreach (var parameterElement in parametersWithName)
                    {
                        string finalName;
                        if (doPrefixName && !parameterElement.Item4.HasValue)
                        {
                            finalName = PrefixParameterNameWithMemoryBlockName(parameterElement.Item2.Name, parameterIdentifierName);
                        }
                        else
                        {
                            finalName = DefaultParameterNameResolver.GetParameterIdentifierName(parameterIdentifierName);
                        }

                        // The optional index from Item4 becomes part of the identifier, which
                        // keeps indexed matches apart even when their names are the same.
                        var id = ParameterIdentifier.Create(finalName, parameterElement.Item4);

                        // Use the definition factory to create this logical parameter from its physical DNA.
                        ParameterDefinition def = definitionFactory.CreateParameterDefinition(parameterElement.Item1, parameterElement.Item2, parameterElement.Item3);

                        // Add throws if an equal identifier is already present, for example when
                        // two supported names resolve to the same firmware name.
                        definitionMap.Add(id, def);
                    }
                }
            }

            return definitionMap;
        }

        /// <summary>
        /// Each tuple holds the bank, the block, the parameter and an optional index, and the list
        /// follows the order of the banks and then the blocks.
        /// </summary>
        private static IReadOnlyCollection<Tuple<MemoryBank, MemoryBlock, FirmwareParameter, int?>> GetAllParametersWithName(string parameterName, FirmwareMetadata metadata, IMemoryBlockPresetProvider presetProvider)
        {
            var parametersWithName = new List<Tuple<MemoryBank, MemoryBlock, FirmwareParameter, int?>>(7); // Arbitrarily-chosen optimum initialization count.
            foreach (var memoryBank in metadata.MemoryBanks)
            {
                foreach (var memoryBlock in memoryBank.MemoryBlocks)
                {
                    // Only the first parameter in each block with exactly this name is taken,
                    // using case-sensitive ordinal comparison.
                    var firmwareParameter = memoryBlock.Parameters.FirstOrDefault(x => x.Name == parameterName);
                    if (firmwareParameter != null)
                    {
                        // A special memory index derived from the parameter name wins over the
                        // block's preset. When both are null, the match has no index.
                        int? presetValue = DefaultParameterNameResolver.CheckSpecialMemoryIndexParameterName(firmwareParameter.Name) ?? presetProvider.GetPresetFromMemoryBlock(memoryBlock.Name);
                        parametersWithName.Add(Tuple.Create(memoryBank, memoryBlock, firmwareParameter, presetValue));
                    }
                }
            }

            return parametersWithName;
        }

        private static string PrefixParameterNameWithMemoryBlockName(string memoryBlockName, string parameterName)
        {
            // For block "B1" the result is "B1:" followed by the resolved identifier name, so
            // names from different blocks stay distinct.
            return FormattableString.Invariant($"{memoryBlockName}:{DefaultParameterNameResolver.GetParameterIdentifierName(parameterName)}");
        }
    }
}
