/*
 * Builds, sends and parses a request to stop a sensor mode, where the sensor type and the mode are
 * both supplied by the caller. The constructor decides once whether the command may be used.
 * StopSensorModeRequestAsync calls CreateCommand, which rejects unsupported use, encodes the
 * payload with ToBytes and wraps it with ResponseDecoder in an ExtendedPacketizationPiccoloCommand
 * for the command processor. The reply is reduced to a single request id byte. FromBytes reverses
 * ToBytes, and it can be called on its own, as can DecodeResponseFromAid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    ///     Internal command to request to stop sensor mode
    /// </summary>
    internal class InternalRicStopSensorModeRequestV1Command
        : IInternalRicStopSensorModeRequestV1Command,
            IIsSupportedCommand
    {
        /// <summary>
        ///     Bit index when the commands is supported in the capabilities field.
        /// </summary>
        public const int CapabilityBitIndex = 10;

        /// <summary>
        ///     Service id for the command.
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        ///     Command id for the command.
        /// </summary>
        public static byte CmdId { get; } = 22;

        /// <summary>
        ///     Sub-command id for the command.
        /// </summary>
        public static byte SubcmdId { get; } = 6;

        private readonly bool _isProgrammingLockRequired;

        /// <summary>
        /// Runs the command objects that CreateCommand builds.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// May be null; every log call goes through the null-conditional operator, so logging is
        /// then skipped.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        private readonly Version _protocolVersion;


        /// <summary>
        ///     Shows whether the command is supported by the remote.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        ///     Creates an instance of the command.
        /// </summary>
        public InternalRicStopSensorModeRequestV1Command(
            Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            _protocolVersion = protocolVersion;

            var useOnlyNewVersions = _protocolVersion.CompareProtocolVersions(new Version(0, 15, 0, 1)) >= 0;
            IsSupported = !useOnlyNewVersions && capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        ///     Command to request to stop sensor mode
        /// </summary>
        /// <returns>Service Id from the AID, indicating where the response from the AID will be cached</returns>
        /// <exception cref="PiccoloProtocolException">On error.</exception>
        public Task<byte> StopSensorModeRequestAsync(RicSensorTypes sensorType, RicSensorModes sensorMode)
        {
            // This method is not async, so an exception from CreateCommand reaches the caller
            // directly rather than through the returned Task, and nothing is logged or sent.
            var command = CreateCommand(sensorType, sensorMode);
            _logger?.Debug($"Executing RicStopSensorModeRequestV1(sensorType: RicSensorTypes.{sensorType}, sensorMode: RicSensorModes.{sensorMode})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Adapts the static decoder to the delegate the command object expects, supplying this
        /// instance's logger.
        /// </summary>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        ///     Decodes the ResponseFromAid field of the command
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the decoding couldn't succeed due to bad data.</exception>
        public static byte DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            // A reply must hold at least the one request id byte; an empty segment is rejected.
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data in response to RicStopSensorModeRequestV1");
            }

            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"Data contains less than the minimum number of bytes for RicStopSensorModeRequestV1");
            }

            // Indexes the underlying array, so every position is shifted by the segment's Offset.
            var rawBytes = responseFromAid.Array;
            var offset = responseFromAid.Offset;

            var requestId = rawBytes[offset + 0];
            logger?.Debug($"Decoded RicStopSensorModeRequestV1Response(requestId: {requestId})");
            // Bytes after the first are handed back; a reply of [7, 3, 3] returns 7 and leaves [3,
            // 3], while [7] leaves the shared empty array.
            remainingBytes = responseFromAid.Count > 1
                ? responseFromAid.Skip(1)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return requestId;
        }

        /// <summary>
        ///     Creates a command object which can be executed by a PiccoloCommandProcessor.
        ///     This command is used to request to stop a sensor mode.  This command should
        ///     only be called if the remote has been commanded to enter a continuous or
        ///     on-demand mode.
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand(RicSensorTypes sensorType, RicSensorModes sensorMode)
        {
            // The check runs before any encoding, so no bytes are built for a remote that does not
            // support the command.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating RicStopSensorModeRequestV1(sensorType: RicSensorTypes.{sensorType}, sensorMode: RicSensorModes.{sensorMode})");
            return new ExtendedPacketizationPiccoloCommand<byte>(
                (PiccoloServiceType)ServiceId,
                ToBytes(sensorType, sensorMode),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary>
        ///     Encodes the parameters of the command to bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(RicSensorTypes sensorType, RicSensorModes sensorMode)
        {
            // The layout is command id, sub-command id, parameter length, then the parameters, so
            // every type and mode gives five bytes: [22, 6, 2, type, mode].
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId,
            };
            // Counts only the two one-byte parameters, not the three header bytes.
            var parameterLength = 2;

            bytes.Add((byte)parameterLength);
            // Each enum value is written as a single byte.
            bytes.AddRange(((int)sensorType).ToBigEndianBytes(1));
            bytes.AddRange(((int)sensorMode).ToBigEndianBytes(1));

            return bytes;
        }

        /// <summary>
        ///     Decodes the parameters of the command.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">
        ///     If any of the parameters is outside the valid range
        /// </exception>
        public static (byte parameterLength, RicSensorTypes sensorType, RicSensorModes sensorMode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var rawBytes = bytes.Array;
            var offset = bytes.Offset;

            // Both header bytes must match this command's ids, or PiccoloProtocolCommandException
            // is thrown.
            if (rawBytes[offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (rawBytes[offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var parameterLength = rawBytes[offset + 2];
            // A parameter past the end of the segment reads as 0 instead of throwing; the
            // four-byte input [22, 6, 2, 1] yields type 1 and mode 0.
            var sensorType = (RicSensorTypes)(bytes.Count >= 4 ? rawBytes[offset + 3] : 0);
            var sensorMode = (RicSensorModes)(bytes.Count >= 5 ? rawBytes[offset + 4] : 0);

            // The command ends after the three header bytes plus the declared length; with length
            // 2, a seven-byte input leaves its last two bytes, and a five-byte input leaves the
            // empty array.
            remainingBytes = bytes.Count > parameterLength + 3
                ? bytes.Skip(parameterLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return (parameterLength, sensorType, sensorMode);
        }
    }
}
