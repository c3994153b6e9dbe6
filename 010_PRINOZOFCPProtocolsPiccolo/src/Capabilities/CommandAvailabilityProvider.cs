/*
 * Answers which capability codes a device supports for a given capability type by returning the
 * matching set from the capabilities object passed to the constructor.
 * CapabilityConstrainedContainer calls GetSupportedCapabilityCodes and keeps only the commands
 * whose CapabilityBitIndex appears in the returned set. Nothing is computed or cached here, and
 * each call reads the property again.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Capabilities
{
    /// <inheritdoc />
    public class CommandAvailabilityProvider : ICommandAvailabilityProvider
    {
        /// <summary>
        /// Source of every per-type set; the constructor rejects null.
        /// </summary>
        private readonly IPiccoloCommandCapabilities _allCapabilities;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandAvailabilityProvider"/> class.
        /// </summary>
        /// <param name="allCapabilities">All capabilities.</param>
        public CommandAvailabilityProvider(IPiccoloCommandCapabilities allCapabilities)
        {
            _allCapabilities = allCapabilities.ThrowIfNull(nameof(allCapabilities));
        }

        /// <inheritdoc />
        public ISet<int> GetSupportedCapabilityCodes(CapabilityType capabilityType)
        {
            // Each capability type is paired with its property by an explicit case, not by name.
            // For example, ApplicationFileSystem reads AfsCapabilities and DeviceFirmwareUpgrade
            // reads DeviceFirmwareUpdateCapabilities. A new CapabilityType value needs its own
            // case here.
            switch (capabilityType)
            {
                case CapabilityType.Supervisor:
                    return _allCapabilities.SupervisorCapabilities;

                case CapabilityType.RealTime:
                    return _allCapabilities.RealTimeCapabilities;

                case CapabilityType.ApplicationFileSystem:
                    return _allCapabilities.AfsCapabilities;

                case CapabilityType.LogicalParameterInterface:
                    return _allCapabilities.LpiCapabilities;

                case CapabilityType.Device:
                    return _allCapabilities.DeviceCapabilities;

                case CapabilityType.System:
                    return _allCapabilities.SystemCapabilities;

                case CapabilityType.Audio:
                    return _allCapabilities.AudioCapabilities;

                case CapabilityType.RadioFrequency:
                    return _allCapabilities.RfCapabilities;

                case CapabilityType.UserInterface:
                    return _allCapabilities.UserInterfaceCapabilities;

                case CapabilityType.InertialMeasurementUnit:
                    return _allCapabilities.InertialMeasurementUnitCapabilities;

                case CapabilityType.NearFieldMagneticInduction:
                    return _allCapabilities.NfmiCapabilities;

                case CapabilityType.Receiver:
                    return _allCapabilities.ReceiverCapabilities;

                case CapabilityType.Debug:
                    return _allCapabilities.DebugCapabilities;

                case CapabilityType.EmergencyManagement:
                    return _allCapabilities.EmergencyManagementCapabilities;

                case CapabilityType.EventNotificationService:
                    return _allCapabilities.EventNotificationCapabilities;

                case CapabilityType.DeviceFirmwareUpgrade:
                    return _allCapabilities.DeviceFirmwareUpdateCapabilities;

                case CapabilityType.Multimodal:
                    return _allCapabilities.MultimodalCapabilities;

                default:
                    // Reached by any value without a case, including undefined numeric values cast
                    // to the enum. Callers such as GetSupportedComponents get this exception
                    // rather than an empty set.
                    throw new ArgumentOutOfRangeException(nameof(capabilityType), capabilityType, null);
            }
        }
    }
}
