/*
 * Finds Noahlink Wireless 2 USB devices, describes them as BLE transceivers, and opens connections
 * to them. The constructor points the Nibelung2 library's logging at the wrapped logger factory.
 * GetConnectedTransceiversAsync enumerates devices, reads each device's info and adds one entry
 * per device that answers. CreateAsync passes a chosen entry to the connection type.
 */
using PRINOZO.FCP.Programmers.Connection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nibelung2.CPD;
using Nibelung2.Logging;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    /// <summary>
    /// Creates a <see cref="NoahlinkWireless2ProgrammerConnection"/>.
    /// </summary>
    public class NoahlinkWireless2TransceiverFactory : BleTransceiverFactory
    {
        protected override ProgrammerType ProgrammerType => ProgrammerType.NoahlinkWireless2;

        private readonly MicrosoftLoggerFactory _noahlinkWireless2LoggerFactory = new MicrosoftLoggerFactory(new NoahlinkWireless2LoggerFactory());

        /// <inheritdoc />
        public NoahlinkWireless2TransceiverFactory()
        {
            // Each new factory re-initializes the library-wide log manager with its own logger
            // factory.
            LogManager.Initialize(_noahlinkWireless2LoggerFactory);
        }

        /// <inheritdoc />
        public override async Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(
            CancellationToken cancellationToken = default)
        {
            var transceiverInfoList = new List<BleTransceiverInfo>();

            using (var enumerator = new DeviceEnumerator())
            {// verify usb devices
                try
                {
                    foreach (var device in await enumerator.EnumerateAllDevicesAsync(cancellationToken).ConfigureAwait(false))
                    {
                        // Each device is disposed once its info has been read; the returned entry
                        // keeps only the type name and serial number.
                        using (device)
                        {
                            var deviceInfo = await device.DeviceInfoAsync(cancellationToken).ConfigureAwait(false);
                            // Does the device even exist?
                            if (deviceInfo == null)
                            {
                                // A device whose info read yields null is skipped and gets no
                                // entry.
                                continue;
                            }

                            // Entries are labelled "USB", need no COM port, and stay open while
                            // the host application runs.
                            var transInfo = new BleTransceiverInfo(
                                "USB",
                                deviceInfo.DeviceTypeName,
                                deviceInfo.SerialNumber,
                                BleTransceiverType.NoahlinkWireless2)
                            {
                                UsesComPort = false,
                                LeaveTransceiverOpenWhileHostApplicationIsOpen = true,
                                Valid = true,
                            };

                            transceiverInfoList.Add(transInfo);
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, cancellation included, ends the enumeration but is only
                    // logged. Entries added before the failure are still returned, so callers get
                    // a partial or empty list instead of an exception.
                    BLELogging.LogString("Exception during attempt to identify programmer: " + ex.Message + ". \n" + ex.StackTrace, true);
                }
            }

            return transceiverInfoList.AsReadOnlyCollection();
        }

        public override async Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo info)
        {
            // Log comes from the base factory and is handed to the connection.
            return await NoahlinkWireless2ProgrammerConnection.CreateAsync(info, Log).ConfigureAwait(false);
        }
    }
}
