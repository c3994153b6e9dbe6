/*
 * Entry point of the device service. It offers programming-mode helpers, one command object for
 * each device-level query, and nested subsystem objects reached through properties. Programming
 * mode comes in two forms: the Create methods return an IPiccoloCommand, and the Async methods
 * return a Task and accept a cancellation token.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceSubService
    {

        /// <summary>
        /// Only the reinit flag lacks a default, so every caller must choose that behaviour
        /// explicitly. The exit-on-inactivity flag is false unless it is set.
        /// </summary>
        IPiccoloCommand<bool> CreateEnterProgrammingModeCommand( bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout = false );
        IPiccoloCommand<bool> CreateExitProgrammingModeCommand();
        /// <summary>
        /// Takes the same two flags as the create method, plus a cancellation token. The bool
        /// outcome becomes the task result.
        /// </summary>
        Task<bool> EnterProgrammingModeAsync( bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout = false, CancellationToken cancellationToken = default );
        /// <summary>
        /// Returns a plain Task, so the bool that the exit command type carries is not surfaced
        /// through this method.
        /// </summary>
        Task ExitProgrammingModeAsync( CancellationToken cancellationToken = default );


        IDevGetInactiveFirmwareVersionV1Command GetInactiveFirmwareVersionV1 { get; }

        IDevGetFittingCompatibilityV1Command GetFittingCompatibilityV1 { get; }

        IDevForceExceptionV1Command ForceExceptionV1 { get; }

        IDevForceExceptionV1aCommand ForceExceptionV1a { get; }

        IDevGetAccessPointCapabilitiesV1Command GetAccessPointCapabilitiesV1 { get; }

        IDevGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

        IDevGetConnectedDeviceIdCapabilitiesV1Command GetConnectedDeviceIdCapabilitiesV1 { get; }

        IDevGetEnumCapabilitiesV1Command GetEnumCapabilitiesV1 { get; }

        IDevGetExceptionV1Command GetExceptionV1 { get; }

        IDevGetExceptionV2Command GetExceptionV2 { get; }

        IDevGetFirmwareVersionV1Command GetFirmwareVersionV1 { get; }

        IDevGetForceExceptionCapabilitiesV1Command GetForceExceptionCapabilitiesV1 { get; }

        IDevGetProtocolVersionV1Command GetProtocolVersionV1 { get; }

        IDevGetQueryableEnumerationDefinitionsCapabilitiesV1Command GetQueryableEnumerationDefinitionsCapabilitiesV1 { get; }

        IDevGetStatusV1Command GetStatusV1 { get; }

        IDevGetVersionInfoV1Command GetVersionInfoV1 { get; }

        IDevNoOpV1Command NoOpV1 { get; }

        /// <summary>
        /// V1 and V1a request variants are separate command objects from the Enter and Exit helpers
        /// above.
        /// </summary>
        IDevRequestProgrammingModeV1Command RequestProgrammingModeV1 { get; }

        IDevRequestProgrammingModeV1aCommand RequestProgrammingModeV1a { get; }

        /// <summary>
        /// Subsystem properties from here on each expose their own interface of commands for one
        /// area, such as DeviceFirmwareUpdate and EmergencyManagement.
        /// </summary>
        IAudioSubsystem Audio { get; }

        IDebugSubsystem Debug { get; }

        IDeviceFirmwareUpdateSubsystem DeviceFirmwareUpdate { get; }

        IEmergencyManagementSubsystem EmergencyManagement { get; }

        IEventNotificationSubsystem EventNotification { get; }

        IInertialMeasurementUnitSubsystem InertialMeasurementUnit { get; }

        IIsochronousStreamingSubsystem IsochronousStreaming { get; }

        IMultimodalSubsystem Multimodal { get; }

        INfmiSubsystem Nfmi { get; }

        IRfSubsystem RF { get; }

        IReceiverSubsystem Receiver { get; }

        ISmartRemindersSubsystem SmartReminders { get; }

        ISystemSubsystem System { get; }

        IUserInterfaceSubsystem UserInterface { get; }
    }
}
