/*
 * Builds, sends and parses the request that stops on-demand temperature measurement on service 2,
 * gated by capability index 8 and the protocol version. Support is fixed in the constructor, and
 * CreateCommand throws when it is false. Otherwise CreateCommand pairs the five-byte payload from
 * ToBytes with ResponseDecoder in a command object. StopTemperatureSensorOnDemandModeRequestAsync
 * passes that object to the command processor and returns the decoded request id. The static
 * FromBytes checks the fixed header bytes of a raw payload, and DecodeResponseFromAid reads a raw
 * response; each returns the bytes after the part it consumed.
 */
using PRINOZO.Common.Logging;
#nullable enable
#pragma warning disable 1587
/// <summary>
/// Generated using PRINOZO.Common.ComponentFramework.CodeGen tool
/// Version: 9.2.37-pre-g02ba44778b
/// Changes to this file may cause incorrect behavior and will be lost if the code is regenerated.
/// </summary>
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    internal class RicStopTemperatureSensorOnDemandModeRequestV1Command : IRicStopTemperatureSensorOnDemandModeRequestV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index 8 must be present in the capabilities set for this temperature variant to be
        /// usable.
        /// </summary>
        public const int CapabilityBitIndex = 8;
        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 22;

        public static byte SubcmdId { get; } = 6;

        /// <summary>
        /// This byte is the only field that separates this payload from the SpO2 stop request,
        /// which uses the same command and subcommand ids.
        /// </summary>
        public static RicSensorTypes SensorType { get; } = RicSensorTypes.Temperature;

        public static RicSensorModes SensorMode { get; } = RicSensorModes.OnDemand;

        /// <summary>
        /// Left unassigned, so it stays false and is passed as such to every command created here.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;
        
        private readonly Version _protocolVersion;

        /// <inheritdoc/>
        public bool IsSupported { get; }

        public RicStopTemperatureSensorOnDemandModeRequestV1Command(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;

            _protocolVersion = protocolVersion;
            bool isVersionExcluded = _protocolVersion.CompareProtocolVersions(new Version(0, 15, 0, 1)) >= 0;
            // Both conditions are checked once in the constructor; IsSupported cannot change
            // afterwards.
            IsSupported = !isVersionExcluded && capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Stopping temperature on-demand measurement
        /// </summary>
        public Task<byte> StopTemperatureSensorOnDemandModeRequestAsync()
        {
            // Because this method is not async, the "Command not supported" exception from
            // CreateCommand surfaces synchronously to the caller.
            IPiccoloCommand<byte> command = CreateCommand();
            _logger?.Debug("Executing RicStopTemperatureSensorOnDemandModeRequestV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc/>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Instance wrapper that supplies _logger to the static decoder and matches the
            // delegate shape the command object expects.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }


        /// <summary>
        /// Decode ResponseFromAid bytes to RicStopTemperatureSensorOnDemandModeRequestV1 response(requestId)
        /// </summary>
        /// <inheritdoc/>
        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, PRINOZO.Common.Logging.ICategorizedLogger? logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), @"The aid returned insufficient data in response to RicStopTemperatureSensorOnDemandModeRequestV1");
            }
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), @"Data contains less than the minimum number of bytes for RicStopTemperatureSensorOnDemandModeRequestV1");
            }

            var offset = responseFromAid.Offset;

            // start properties decoding

            byte retRequestId;
            // Only the first byte of the segment is decoded as the request id; any extra bytes are
            // passed on as remainingBytes.
            retRequestId = responseFromAid.Array[offset + 0];

            // end properties decoding

            logger?.Debug($"Decoded RicStopTemperatureSensorOnDemandModeRequestV1Response(requestId: {retRequestId})");

            // For a one-byte response such as 0x03, this returns 3 with the empty array; a
            // three-byte response leaves its last two bytes.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return retRequestId;
        }

        /// <summary>
        /// Create a command object for RicStopTemperatureSensorOnDemandModeRequestV1()
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug("Creating RicStopTemperatureSensorOnDemandModeRequestV1()");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommand<byte>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);

            return command;
        }

        /// <summary>
        /// Convert RicStopTemperatureSensorOnDemandModeRequestV1 command parameters to byte collection
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> bytesList = new List<byte>
            {
                // convert property cmdId to bytes
                CmdId,
                // convert property subcmdId to bytes
                SubcmdId,

            };
            // The length field covers the sensor type and sensor mode bytes that follow, so its
            // value is 2.
            const byte length = sizeof(byte) + sizeof(byte);
            bytesList.Add(length);
            // Enum values are narrowed to a single big-endian byte each, after the three header
            // bytes.
            bytesList.AddRange(((int)SensorType).ToBigEndianBytes(sizeof(byte)));
            bytesList.AddRange(((int)SensorMode).ToBigEndianBytes(sizeof(byte)));

            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to RicStopTemperatureSensorOnDemandModeRequestV1 command parameters
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException($@"Unexpected subcmdId value");
            }
            // Read from the incoming data and later used for skipping, rather than being required
            // to equal 2.
            var length = bytes.Array[bytes.Offset + 2];
            // Rejects payloads that name any sensor type other than temperature, including the
            // SpO2 request with the same header.
            if (bytes.Array[bytes.Offset + 3] != (int)RicSensorTypes.Temperature) {
                throw new PiccoloProtocolCommandException($@"Unexpected sensorType value");
            }
            if (bytes.Array[bytes.Offset + 4] != (int)RicSensorModes.OnDemand) {
                throw new PiccoloProtocolCommandException($@"Unexpected sensorMode value");
            }

            // The consumed size is length plus the three header bytes, so length 2 consumes five
            // bytes; anything beyond that is returned as remainingBytes.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
#pragma warning restore 1587
