/*
 * Gathers the twelve debug commands behind one read-only object, one getter per command interface.
 * All of them are V1 interfaces, covering QSpy filtering and capability queries, control flags,
 * status, no-op, and enum, group and parameter info lookups.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugSubsystem
    {
        IDebugFilterQSpyObjectV1Command FilterQSpyObjectV1 { get; }
        IDebugFilterQSpyRecordV1Command FilterQSpyRecordV1 { get; }
        IDebugGetCapabilitiesV1Command GetCapabilitiesV1 { get; }
        IDebugGetControlFlagsV1Command GetControlFlagsV1 { get; }
        IDebugGetEnumInfoV1Command GetEnumInfoV1 { get; }
        IDebugGetGroupInfoV1Command GetGroupInfoV1 { get; }
        IDebugGetParameterInfoV1Command GetParameterInfoV1 { get; }
        IDebugGetQSpyObjectIdCapabilitiesV1Command GetQSpyObjectIdCapabilitiesV1 { get; }
        IDebugGetQSpyRecordIdCapabilitiesV1Command GetQSpyRecordIdCapabilitiesV1 { get; }
        IDebugGetStatusV1Command GetStatusV1 { get; }
        IDebugNoOpV1Command NoOpV1 { get; }
        IDebugSetControlFlagsV1Command SetControlFlagsV1 { get; }
    }
}
