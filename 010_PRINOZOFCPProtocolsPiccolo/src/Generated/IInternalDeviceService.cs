/*
 * The internal root that groups the internal audio, firmware-update, multimodal, receiver and
 * system subsystems.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal interface IInternalDeviceService
    {
        IInternalAudioSubsystem Audio { get; }

        IInternalDeviceFirmwareUpdateSubsystem DeviceFirmwareUpdate { get; }

        IInternalMultimodalSubsystem Multimodal { get; }

        IInternalReceiverSubsystem Receiver { get; }

        IInternalSystemSubsystem System { get; }
    }
}
