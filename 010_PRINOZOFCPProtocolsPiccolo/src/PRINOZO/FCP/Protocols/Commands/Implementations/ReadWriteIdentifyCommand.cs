/*
 * Reads the application id over a send/receive connection inside a session reservation for the
 * device. Sending and receiving are retried through the retry service. Both entry points go
 * through the same CachedCommand instance built around ReadApplicationIdAsync.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using static System.FormattableString;

namespace PRINOZO.FCP.Protocols.Commands.Implementations {

    public class ReadWriteIdentifyCommand : IIdentifyCommand {
        private const int MaxConnectionAttempts = 40;
        public static readonly byte IdentifyCommandCode = 0x05;

        private readonly CachedCommand<Task<int>> _cachedCommand;

        [NeedsDependency]
        private readonly IDeviceSendReceiveConnection _connection;
        private readonly IRetryService _retry;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The retry service and logger fall back to shared defaults when null is passed.
        /// </summary>
        public ReadWriteIdentifyCommand(IDeviceSendReceiveConnection connection, IRetryService retry = null, ICategorizedLogger logger = null) {
            _connection = connection;
            _retry = retry ?? RetryService.Common;
            _logger = logger ?? Logger.Common().BindCategory();
            _cachedCommand = new CachedCommand<Task<int>>(ReadApplicationIdAsync);
        }
        
        public int IdentifyApplicationId() {
            return _cachedCommand.Command().AwaitSynchronously();
        }

        public Task<int> IdentifyApplicationIdAsync() {
            return _cachedCommand.Command();
        }

        private async Task<int> ReadApplicationIdAsync() {
            var applicationId = 0;
            // The connection must also implement IPhysicalDeviceConnection, since its programmer
            // serial number and device address are read on the next line.
            var device = _connection as IPhysicalDeviceConnection;
            // Disposing the reservation ends it only after the whole retry loop finishes, so every
            // attempt runs inside one reservation.
            using (Protocols.Piccolo.PiccoloPacketTransport.ReservePiccoloSessionForDevice(device.ProgrammerId.SerialNumber, device.DeviceAddress, _logger)) {
                // This allows up to 40 attempts, with 0.5 seconds passed as the retry service's
                // interval. Both completion paths return true.
                await _retry.AttemptAsync(
                    async (attempts, elapsed) => {
                        _logger.Debug(Invariant($"{nameof(ReadWriteIdentifyCommand)}.{nameof(ReadApplicationIdAsync)} - Sending identify command (attempt #{attempts}, elapsed: {elapsed})"));
                        await _connection.SendAsync(new[] { IdentifyCommandCode }).ConfigureAwait(false);

                        var reply = await _connection.ReceiveAsync(2).ConfigureAwait(false);
                        // A nonzero first byte is the id. Otherwise the second byte is scaled by
                        // 256, so 0x00, 0x02 gives 512.
                        applicationId = reply[0];
                        if (applicationId == 0)
                            applicationId = reply[1] * 256;

                        if (applicationId != 0) {
                            _logger.Debug(Invariant($"{nameof(ReadWriteIdentifyCommand)}.{nameof(ReadApplicationIdAsync)} - Returning application id = {applicationId}"));
                            return true;
                        }

                        // Original APP is deprecated.  All new commands will have the secondary APP associated with new Moby firmware.
                        reply = await _connection.ReceiveAsync(2).ConfigureAwait(false);
                        applicationId = reply[0] * 10000;
                        if (applicationId == 0)
                            applicationId = reply[1] * 16777216;

                        _logger.Debug(Invariant($"{nameof(ReadWriteIdentifyCommand)}.{nameof(ReadApplicationIdAsync)} - Returning application id = {applicationId}."));
                        return true;
                    }, MaxConnectionAttempts, null, TimeSpan.FromSeconds(0.5)).ConfigureAwait(false);
                // The lambda writes into applicationId, so this is the value from the last
                // completed attempt.
                return applicationId;
            }
        }
    }
}
