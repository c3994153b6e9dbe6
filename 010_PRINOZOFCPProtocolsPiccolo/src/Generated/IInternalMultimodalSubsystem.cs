/*
 * Groups the four record commands, V1 and V2 of both the record-count request and the
 * start-records request, as read-only properties of one internal interface.
 */
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalMultimodalSubsystem
    {
        IInternalMmGetNumberOfRecordsAvailableV1Command InternalGetNumberOfRecordsAvailableV1 { get; }
        IInternalMmGetNumberOfRecordsAvailableV2Command InternalGetNumberOfRecordsAvailableV2 { get; }
        IInternalMmStartRecordsRequestV1Command InternalStartRecordsRequestV1 { get; }
        IInternalMmStartRecordsRequestV2Command InternalStartRecordsRequestV2 { get; }
    }
}
