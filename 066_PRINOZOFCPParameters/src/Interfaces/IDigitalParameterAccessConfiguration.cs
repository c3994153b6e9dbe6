using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Parameters.Interfaces
{
    /// <summary>
    /// What a digital parameter access was built from, so that another access to the same device
    /// can be built alike.
    /// </summary>
    public interface IDigitalParameterAccessConfiguration
    {
        IProtocol Protocol { get; }

        IFirmwareMetadataProvider FirmwareMetadataProvider { get; }

        IParameterNameResolver ParameterNameResolver { get; }

        IParameterNameConflictResolver ParameterNameConflictResolver { get; }

        ComponentFactory<InstrumentValueTranslatorCreationContext> ValueTranslatorFactory { get; }

        ComponentFactory<ParameterMapCreationContext> ParameterMapFactory { get; }

        IInstrumentValueTranslator CustomTranslations { get; set; }
    }

    public interface IDigitalParameterAccessAndConfiguration : IDigitalParameterAccess
    {
        IDigitalParameterAccessConfiguration Configuration { get; }
    }
}
