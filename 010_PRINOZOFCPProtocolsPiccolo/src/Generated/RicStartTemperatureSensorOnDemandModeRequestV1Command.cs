/*
 * Builds, sends and parses the request that starts the temperature sensor in on-demand mode for a
 * chosen number of samples. Sensor type and mode are fixed, so callers pass only the sample count.
 * StartTemperatureSensorOnDemandModeRequestAsync goes through CreateCommand, which checks support
 * and the sample range, encodes seven bytes with ToBytes and pairs them with ResponseDecoder for
 * the command processor. The reply yields one request id byte. FromBytes reverses ToBytes and
 * enforces the fixed sensor bytes.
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
    /// Exposes only the sample count, because the implementation fixes sensor type and mode.
    /// </summary>
    public interface IRicStartTemperatureSensorOnDemandModeRequestV1Command
    {
        /// <summary>
        ///     Command to enable the temperature sensor of the remote in on-demand mode
        /// </summary>
        /// <returns>Service Id from the AID, indicating where the response from the AID will be cached</returns>
        /// <exception cref="PiccoloProtocolException">On error.</exception>
        Task<byte> StartTemperatureSensorOnDemandModeRequestAsync(ushort numberOfSamples);
    }


    /// <summary>
    ///     Internal command to enable the temperature sensor of the remote in on-demand mode
    /// </summary>
    internal class RicStartTemperatureSensorOnDemandModeRequestV1Command
        : IRicStartTemperatureSensorOnDemandModeRequestV1Command,
            IIsSupportedCommand
    {
        /// <summary>
        ///     Bit index when the commands is supported in the capabilities field.
        /// </summary>
        public const int CapabilityBitIndex = 8;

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
        public static byte SubcmdId { get; } = 5;

        /// <summary>
        ///     Fixed value for the command
        /// </summary>
        public static RicSensorTypes SensorType { get; } = RicSensorTypes.Temperature;

        /// <summary>
        ///     Fixed value for the command
        /// </summary>
        public static RicSensorModes SensorMode { get; } = RicSensorModes.OnDemand;

        private readonly bool _isProgrammingLockRequired;

        /// <summary>
        /// Runs the command objects that CreateCommand builds.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// May be null; all logging goes through the null-conditional operator.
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
        public RicStartTemperatureSensorOnDemandModeRequestV1Command(
            Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            _protocolVersion = protocolVersion;

            var useOnlyNewVersions = _protocolVersion.CompareProtocolVersions(new Version(0, 15, 0, 1)) >= 0;
            // Decided once: it needs an older protocol version and capability bit 8, so version
            // 0.14 with {8} gives true and with {5} gives false.
            IsSupported = !useOnlyNewVersions && capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        ///     Command to enable the temperature sensor of the remote in on-demand mode
        /// </summary>
        /// <returns>Service Id from the AID, indicating where the response from the AID will be cached</returns>
        /// <exception cref="PiccoloProtocolException">On error.</exception>
        public Task<byte> StartTemperatureSensorOnDemandModeRequestAsync(ushort numberOfSamples)
        {
            // The support and range checks in CreateCommand throw directly from this non-async
            // method, before anything is logged or sent.
            var command = CreateCommand(numberOfSamples);
            _logger?.Debug($"Executing RicStartTemperatureSensorOnDemandModeRequestV1(numberOfSamples: {numberOfSamples})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Adapts the static decoder to the delegate the command object expects, passing this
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
            // An empty reply has no request id byte and is rejected.
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data in response to RicStartTemperatureSensorOnDemandModeRequestV1");
            }

            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"Data contains less than the minimum number of bytes for RicStartTemperatureSensorOnDemandModeRequestV1");
            }

            // Positions are taken in the underlying array, offset by the segment start.
            var rawBytes = responseFromAid.Array;
            var offset = responseFromAid.Offset;

            var requestId = rawBytes[offset + 0];
            logger?.Debug($"Decoded RicStartTemperatureSensorOnDemandModeRequestV1Response(requestId: {requestId})");
            // For a reply of [4, 8], this returns 4 and leaves [8]; a one-byte reply leaves the
            // shared empty array.
            remainingBytes = responseFromAid.Count > 1
                ? responseFromAid.Skip(1)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return requestId;
        }

        /// <summary>
        ///     Creates a command object which can be executed by a PiccoloCommandProcessor.
        ///     This command enables the temperature sensor of the remote in on-demand mode.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">
        ///     If numberOfSamples is not in valid range: Min: 1, Max: 65535, Stride: 1
        /// </exception>
        public IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples)
        {
            // The check runs before validation and encoding, so an unsupported remote never gets a
            // payload built.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // For a ushort, the range 1 to 65535 excludes only 0, so asking for zero samples is
            // rejected here.
            numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), (ushort)1, (ushort)65535);

            _logger?.Debug($"Creating RicStartTemperatureSensorOnDemandModeRequestV1(numberOfSamples: {numberOfSamples})");
            return new ExtendedPacketizationPiccoloCommand<byte>(
                (PiccoloServiceType)ServiceId,
                ToBytes(numberOfSamples),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary>
        ///     Encodes the parameters of the command to bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort numberOfSamples)
        {
            // Every sample count gives seven bytes: command id 22, sub-command id 5, length 4, the
            // type and mode bytes, then two sample-count bytes.
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId,
            };
            // Covers the one-byte type, the one-byte mode and the two-byte sample count, but not
            // the three header bytes.
            var parameterLength = 4;

            bytes.Add((byte)parameterLength);
            // The literal bytes 2 and 0 are written, not the SensorType and SensorMode properties,
            // and FromBytes demands exactly these bytes, so any change must be made in both
            // places.
            bytes.AddRange(((int)2).ToBigEndianBytes(1));
            bytes.AddRange(((int)0).ToBigEndianBytes(1));
            // Every ushort fits in the two bytes, so no value is truncated.
            bytes.AddRange(numberOfSamples.ToBigEndianBytes(2));

            return bytes;
        }

        /// <summary>
        ///     Decodes the parameters of the command.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">
        ///     If any of the parameters is outside the valid range
        /// </exception>
        public static ushort FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var rawBytes = bytes.Array;
            var offset = bytes.Offset;

            if (rawBytes[offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (rawBytes[offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Read before the fixed-byte checks, and used afterwards to find where the command
            // ends.
            var parameterLength = rawBytes[offset + 2];
            // Input whose type or mode byte differs from the encoded literals is rejected with
            // PiccoloProtocolCommandException.
            if (rawBytes[offset + 3] != (byte)2)
            {
                throw new PiccoloProtocolCommandException("Unexpected sensorType value");
            }

            if (rawBytes[offset + 4] != (byte)0)
            {
                throw new PiccoloProtocolCommandException("Unexpected sensorMode value");
            }

            // A segment shorter than seven bytes yields 0 instead of throwing, a value
            // CreateCommand never encodes because of its range check.
            var numberOfSamples = bytes.Count < 7
                ? (ushort)0
                : bytes.GetUInt16(5, true);
            // Three header bytes plus length 4 end the command at seven bytes; an eight-byte input
            // leaves one remaining byte.
            remainingBytes = bytes.Count > parameterLength + 3
                ? bytes.Skip(parameterLength + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return numberOfSamples;
        }
    }
}
