/*
 * An internal grouping of two log commands: clear the fault log and read a log.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalAfsSubService
    {
        IInternalAfsClearBleFaultLogV1Command InternalClearBleFaultLogV1 { get; }

        IInternalAfsReadLogV1Command InternalReadLogV1 { get; }
    }
}
