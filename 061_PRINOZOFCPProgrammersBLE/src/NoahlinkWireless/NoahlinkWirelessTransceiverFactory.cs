/*
 * Lists the Noahlink Wireless USB devices attached to the host as BleTransceiverInfo entries, and
 * opens a programmer connection for a chosen entry. Enumeration runs on a thread-pool task. Each
 * accepted device is opened briefly as a CPDevice to read its type name and serial number, then
 * disposed. CreateAsync hands the info and the factory's Log to
 * NoahlinkWirelessProgrammerConnection.CreateAsync.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
    using PRINOZO.FCP.Programmers.Connection;

    using Nibelung.CPD;

    /// <summary>Noahlink Wireless implementation of <see cref="BleTransceiverFactory"/>.</summary>
    public class NoahlinkWirelessTransceiverFactory : BleTransceiverFactory
    {
        #region Protected Properties

        /// <inheritdoc />
        protected override ProgrammerType ProgrammerType => ProgrammerType.NoahlinkWireless;

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(
            CancellationToken cancellationToken = default) =>
            Task.Run(
                () =>
                    {
                        // The cancellation token given to Task.Run only stops the task from
                        // starting; the enumeration itself never checks it.
                        var transceiverInfos = new List<BleTransceiverInfo>();

                        // Enumerate the connected Nibelung USB devices
                        using (var enumerator = new DeviceEnumerator())
                        {
                            try
                            {
                                var enumeratedDevices = enumerator.EnumerateDevices();

                                // A device passes when its firmware version is not greater than
                                // 3.0. It also passes when DeviceInfo or its version is null,
                                // because a lifted comparison with null is false. For example, 3.0
                                // passes, while 3.0.1 or 3.1 does not.
                                foreach (var device in enumeratedDevices)
                                {
                                    // Only firmware versions up to 3.0 of the Noahlink Wireless
                                    // are accepted.
                                    if (!(device.DeviceInfo?.FirmwareVersionNumber >
                                          new Version(3, 0)))
                                    {
                                        // The CPDevice is disposed as soon as its info is copied,
                                        // so the device is not held open by this scan.
                                        using (var cpDevice = new CPDevice(device))
                                        {
                                            // Every entry uses "USB" as its first argument and is
                                            // marked valid, not using a COM port, and to be left
                                            // open while the host application runs.
                                            var transceiverInfo = new BleTransceiverInfo(
                                                "USB",
                                                cpDevice.DeviceInfo.DeviceTypeName,
                                                cpDevice.DeviceInfo.SerialNumber,
                                                BleTransceiverType.NoahLinkWireless)
                                            {
                                                UsesComPort = false,
                                                LeaveTransceiverOpenWhileHostApplicationIsOpen = true,
                                                Valid = true
                                            };

                                            transceiverInfos.Add(transceiverInfo);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // The try wraps the whole loop, so one failing device ends the
                                // scan. Entries added before the failure are still returned, and
                                // the error is only logged.
                                BLELogging.LogString(
                                    "NoahlinkWirelessTransceiverFactory - Exception during attempt to identify programmer: " + e.Message + ". \n" + e.StackTrace,
                                    true);
                            }
                        }

                        // An empty collection is returned, never an exception, when nothing is
                        // found or enumeration fails.
                        return transceiverInfos.AsReadOnlyCollection();
                    },
                cancellationToken);

        /// <inheritdoc />
        public override async Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo info) =>
            await NoahlinkWirelessProgrammerConnection.CreateAsync(info, Log).ConfigureAwait(false);

        #endregion
    }
}
