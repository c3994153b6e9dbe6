/*
 * An internal grouping of the two firmware-update commands, request and write parcel.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalDeviceFirmwareUpdateSubsystem
    {
        IInternalDfuRequestV1Command InternalRequestV1 { get; }
        
        IInternalDfuWriteParcelV1Command InternalWriteParcelV1 { get; }
    }
}
