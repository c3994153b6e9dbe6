/*
 * Bluetooth device connection variant that addresses the Piccolo access point through the version
 * 4 characteristic UUID and skips scatternet configuration. Before the base initiation commands,
 * for a Piccolo protocol where the command is supported, it checks whether the device reports LEA
 * low bandwidth mode. If so, it reinitializes the device and aborts with
 * AidNotReadyToBeFitException. Otherwise it resets the supervisor services and continues with the
 * base commands.
 */
using System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Communications.Exceptions;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.Connection
{
    public class ProFitZenvaTecDeviceConnection : ProFitBluetoothConnection
    {
        protected override Uuid PiccoloAccessPointGattCharacteristic => ZenrovioBleUuids.PiccoloAccessPoint4CharacteristicUuid;

        public ProFitZenvaTecDeviceConnection(IBleProgrammerConnection bleProgrammerConnection, IBleDeviceConnection bleDeviceConnection, bool reinitializeDeviceOnWirelessDisconnectionTimeout = true, bool exitProgrammingModeOnWirelessInactivityTimeout = false,IFirmwareProtocolFactory firmwareProtocolFactoryOverride = null, IGattCharacteristicFactory gattCharacteristicFactoryOverride = null)
            : base(bleProgrammerConnection, bleDeviceConnection, reinitializeDeviceOnWirelessDisconnectionTimeout,
                exitProgrammingModeOnWirelessInactivityTimeout, firmwareProtocolFactoryOverride, gattCharacteristicFactoryOverride, false)
        {
        }

        protected override Task ConfigureScatternetAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// For a protocol that is not Piccolo, neither the check nor the reset runs, and control
        /// goes straight to the base commands.
        /// </summary>
        protected override async Task ExecuteInitiationCommandsAsync(bool getExceptionsFromAid)
        {
            if (Protocol is IPiccoloProtocol piccoloProtocol)
            { 
                var getUiStreamingControlStateCommand = piccoloProtocol.Services.Programming.Device.UserInterface.GetStreamingControlStateV1a;
                if (getUiStreamingControlStateCommand.IsSupported)
                {
                    var streamingState = await getUiStreamingControlStateCommand.GetStreamingControlStateAsync().ConfigureAwait(false);
                    if (streamingState.LeaLowBandwidthMode)
                    {
                        // in nonvolatile/RAM reset the device to exit LEA Low Bandwidth mode, this supersedes any other initialization procedure
                        await piccoloProtocol.Services.Programming.Device.System.ReinitV1.ReinitAsync(ReinitTargetMemoriesV1.RestoreDefaultNVMAndRAM).ConfigureAwait(false);

                        // The throw follows a completed reinit, so the caller sees a failed
                        // initiation after the device has already had its defaults restored, and
                        // the base initiation commands are never run.
                        throw new AidNotReadyToBeFitException("The aid cannot be programmed because it is in LeaLowBandwidthMode.");
                    }
                }

                // Runs for every Piccolo protocol that gets past the streaming check, including
                // when the streaming command is unsupported.
                await piccoloProtocol.Services.Supervisor.ResetServicesV1.ResetServicesAsync().ConfigureAwait(false);
            }

            await base.ExecuteInitiationCommandsAsync(getExceptionsFromAid).ConfigureAwait(false);
        }
    }
}
