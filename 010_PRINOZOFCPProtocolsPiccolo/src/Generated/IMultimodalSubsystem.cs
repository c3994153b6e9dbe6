/*
 * Groups the multimodal command objects behind one interface, with one read-only property per
 * command version. Several commands come in two versions, namely records available, start and stop
 * records requests, and modality information. Callers pick V1 or V2 explicitly, because nothing
 * here chooses a version for them.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMultimodalSubsystem
    {
        IMmGetNumberOfRecordsAvailableV1Command GetNumberOfRecordsAvailableV1 { get; }
        IMmGetNumberOfRecordsAvailableV2Command GetNumberOfRecordsAvailableV2 { get; }
        IMmStartRecordsRequestV1Command StartRecordsRequestV1 { get; }
        IMmStartRecordsRequestV2Command StartRecordsRequestV2 { get; }
        IMmGetCapabilitiesV1Command GetCapabilitiesV1 { get; }
        IMmGetControlFlagsV1Command GetControlFlagsV1 { get; }
        IMmGetModalityIdentifierCapabilitiesV1Command GetModalityIdentifierCapabilitiesV1 { get; }
        IMmGetModalityInformationV1Command GetModalityInformationV1 { get; }
        IMmGetModalityInformationV2Command GetModalityInformationV2 { get; }
        IMmGetStatusV1Command GetStatusV1 { get; }
        IMmNoOpV1Command NoOpV1 { get; }
        IMmSetControlFlagsV1Command SetControlFlagsV1 { get; }
        IMmStopRecordsRequestV1Command StopRecordsRequestV1 { get; }
        IMmStopRecordsRequestV2Command StopRecordsRequestV2 { get; }
    }
}
