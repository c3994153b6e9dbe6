/*
 * Builds a device image converter for one firmware configuration version. The services given to
 * the constructor are kept and reused by every call. Each Create call builds new parts for the
 * requested version: a ParameterDefinitionStorage, then a parameter map made from it through the
 * injected map factory. It next builds a custom translator through the translator factory, using
 * discovery contexts that read that same map and storage. Finally it passes these, the shared
 * memory bank properties and the reader delegate to a new DeviceImageConverter. Because the map,
 * translator and converter share one definition storage, they agree on identifiers and encodings.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.Common.Parameters.ParameterMapping
{
    public class DeviceImageConverterFactory : IDeviceImageConverterFactory
    {
        /// <summary>
        /// Every dependency is required and throws on null, except the logger, which defaults to
        /// Logger.Common(), and useCaseName, which is only handed to each
        /// ParameterDefinitionStorage.
        /// </summary>
        public DeviceImageConverterFactory(IParameterNameResolver nameResolver, IComponentContainer componentContainer,
                                           IParameterStateFactory parameterStateFactory, IParameterNameConflictResolver conflictResolver,
                                           ComponentFactory<ParameterMapCreationContext> parameterMapFactory,
                                           IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties, 
                                           ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory,
                                           Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> additionalParameterReader, Logger logger = null,
                                           string useCaseName = "DeviceImageConversion")
        {
            _useCaseName = useCaseName;
            _nameResolver = nameResolver.ThrowIfNull(nameof(nameResolver));
            // The category is bound to this factory, while ParentLogger is what gets passed on to
            // the objects built in Create.
            _categorizedLogger = (logger ?? Logger.Common()).BindCategory(this);
            _conflictResolver = conflictResolver.ThrowIfNull(nameof(conflictResolver));
            _componentContainer = componentContainer.ThrowIfNull(nameof(componentContainer));
            _parameterMapFactory = parameterMapFactory.ThrowIfNull(nameof(parameterMapFactory));
            _memoryBankProperties = memoryBankProperties.ThrowIfNull(nameof(memoryBankProperties));
            _parameterStateFactory = parameterStateFactory.ThrowIfNull(nameof(parameterStateFactory));
            _customTranslatorFactory = customTranslatorFactory.ThrowIfNull(nameof(customTranslatorFactory));
            _additionalParameterReader = additionalParameterReader.ThrowIfNull(nameof(additionalParameterReader));
        }

        public IDeviceImageConverter Create(FirmwareConfigurationVersion configurationVersion)
        {
            // Definitions are loaded per call for the given configuration version, so converters
            // for different versions do not share state.
            var definitions = new ParameterDefinitionStorage(_parameterStateFactory, configurationVersion, _categorizedLogger.ParentLogger, _useCaseName);
            // The context binds its own logger category and defaults nothing here, because a name
            // resolver and conflict resolver are always supplied.
            var context = new ParameterMapCreationContext(definitions, _nameResolver, _categorizedLogger.ParentLogger, _conflictResolver);
            // CreateComponent returns object, and the cast to IParameterMap throws
            // InvalidCastException if the injected factory builds something else.
            var parameterMap = (IParameterMap)_parameterMapFactory.CreateComponent(context);
            // The translator is built after the map because its discovery contexts query that map.
            var customTranslations = CreateCustomTranslations(parameterMap, _componentContainer, definitions, _customTranslatorFactory, configurationVersion);

            return new DeviceImageConverter(parameterMap, customTranslations, definitions, _memoryBankProperties, _additionalParameterReader);
        }

        private static IInstrumentValueTranslator CreateCustomTranslations(IParameterMap parameterMap, IComponentContainer componentContainer,
                                                                           ParameterDefinitionStorage definitions,
                                                                           ComponentFactory<InstrumentValueTranslatorCreationContext> customTranslatorFactory,
                                                                           FirmwareConfigurationVersion configurationVersion)
        {
            // The element count for an identifier is found through the map's pair for that
            // identifier, using its PreferNonVolatile key in the definitions. An unmapped
            // identifier therefore throws ArgumentException from the map indexer. The name list is
            // a delegate, read when the discovery context calls it rather than copied now. The
            // last argument is whether configurationVersion.FirmwarePlatform.IsPiccolo() holds.
            var arrayDiscovery = new DelegateStructureTranslatorDiscoveryContext(identifier => definitions.ElementCountFor(parameterMap[identifier].PreferNonVolatile),
                                                                                 () => parameterMap.AllSimpleParameterNames, configurationVersion.FirmwarePlatform.IsPiccolo());
            // Custom translators are discovered from the component container against the same map
            // and version.
            var customTranslatorDiscovery = new CustomTranslatorDiscoveryContext(componentContainer, parameterMap, configurationVersion);
            var context = new InstrumentValueTranslatorCreationContext(customTranslatorDiscovery, arrayDiscovery);

            // The cast throws InvalidCastException if the factory does not produce an
            // IInstrumentValueTranslator.
            return (IInstrumentValueTranslator)customTranslatorFactory.CreateComponent(context);
        }

        private readonly string _useCaseName;
        private readonly IParameterNameResolver _nameResolver;
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly IComponentContainer _componentContainer;
        private readonly IParameterStateFactory _parameterStateFactory;
        private readonly IParameterNameConflictResolver _conflictResolver;
        private readonly ComponentFactory<ParameterMapCreationContext> _parameterMapFactory;
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;
        private readonly ComponentFactory<InstrumentValueTranslatorCreationContext> _customTranslatorFactory;
        private readonly Func<IEnumerable<ParameterIdentifier>, IDictionary<ParameterIdentifier, object>> _additionalParameterReader;
    }
}
