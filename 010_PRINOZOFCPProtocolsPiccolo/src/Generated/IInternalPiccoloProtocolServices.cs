/*
 * Links the internal services: the root exposes DfuScript and Programming, and Programming in turn
 * exposes the Afs, Device and Lpi sub-services.
 */
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalPiccoloProtocolServices
    {
        IInternalDfuScriptService DfuScript { get; }
        IInternalProgrammingService Programming { get; }
    }

    internal interface IInternalProgrammingService
    {
        IInternalAfsSubService Afs { get; }
        IInternalDeviceSubService Device { get; }
        IInternalLpiSubService Lpi { get; }
    }
}
