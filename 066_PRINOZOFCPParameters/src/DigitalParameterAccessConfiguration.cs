/*
 * Bundles the services needed to set up digital parameter access: the protocol, firmware metadata
 * provider, name resolver, name conflict resolver, and the component factories for value
 * translators and parameter maps. The constructor fixes all of these once, and only
 * CustomTranslations can be changed afterwards.
 */
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.BufferManagement;

namespace PRINOZO.FCP.Parameters
{
    public class DigitalParameterAccessConfiguration : IDigitalParameterAccessConfiguration
    {
        public DigitalParameterAccessConfiguration(
            IProtocol protocol,
            IFirmwareMetadataProvider firmwareMetadataProvider,
            IParameterNameResolver parameterNameResolver,
            ComponentFactory<InstrumentValueTranslatorCreationContext> valueTranslatorFactory,
            ComponentFactory<ParameterMapCreationContext> parameterMapFactory,
            IParameterNameConflictResolver parameterNameConflictResolver)
        {
            // Every dependency is checked with ThrowIfNull except the name conflict resolver,
            // which is stored as given and may be null, so code reading
            // ParameterNameConflictResolver has to allow for that.
            Protocol = protocol.ThrowIfNull(nameof(protocol));
            ParameterNameConflictResolver = parameterNameConflictResolver;
            ParameterMapFactory = parameterMapFactory.ThrowIfNull(nameof(parameterMapFactory));
            ParameterNameResolver = parameterNameResolver.ThrowIfNull(nameof(parameterNameResolver));
            ValueTranslatorFactory = valueTranslatorFactory.ThrowIfNull(nameof(valueTranslatorFactory));
            FirmwareMetadataProvider = firmwareMetadataProvider.ThrowIfNull(nameof(firmwareMetadataProvider));
        }

        public IFirmwareMetadataProvider FirmwareMetadataProvider { get; }
        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public IInstrumentValueTranslator CustomTranslations { get; set; }
        public IProtocol Protocol { get; }
        public IParameterNameResolver ParameterNameResolver { get; }
        /// <summary>
        /// DigitalParameterAccessFactory.Create passes this to
        /// DigitalParameterAccess.CreateCustomTranslations.
        /// </summary>
        public ComponentFactory<InstrumentValueTranslatorCreationContext> ValueTranslatorFactory { get; }
        public IParameterNameConflictResolver ParameterNameConflictResolver { get; }
        public ComponentFactory<ParameterMapCreationContext> ParameterMapFactory { get; }
    }
}
