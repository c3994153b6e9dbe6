/*
 * Builds, sends and parses the request that stops on-demand SpO2 measurement on service 2. The
 * constructor decides once, from the protocol version and capability index 7, whether the device
 * supports it, and CreateCommand refuses to build when it does not. ToBytes produces the fixed
 * five-byte payload. CreateCommand wraps that payload with ResponseDecoder in a command object,
 * and StopSpO2SensorOnDemandModeRequestAsync hands that object to the command processor. The
 * static FromBytes and DecodeResponseFromAid work on raw segments and also hand back whatever
 * bytes follow the part they parsed.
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

    internal class RicStopSpO2SensorOnDemandModeRequestV1Command : IRicStopSpO2SensorOnDemandModeRequestV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index looked up in the set passed to the constructor; 7 enables this SpO2
        /// variant.
        /// </summary>
        public const int CapabilityBitIndex = 7;
        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 22;

        /// <summary>
        /// Shares CmdId 22 and SubcmdId 6 with the temperature stop request, so only the SensorType
        /// byte tells the two payloads apart.
        /// </summary>
        public static byte SubcmdId { get; } = 6;

        public static RicSensorTypes SensorType { get; } = RicSensorTypes.SpO2;

        public static RicSensorModes SensorMode { get; } = RicSensorModes.OnDemand;

        /// <summary>
        /// Never assigned, so it keeps the default false, and every command built here carries that
        /// value.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        
        private readonly PRINOZO.Common.Logging.ICategorizedLogger? _logger;
        
        private readonly Version _protocolVersion;

        /// <inheritdoc/>
        public bool IsSupported { get; }

        public RicStopSpO2SensorOnDemandModeRequestV1Command(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, PRINOZO.Common.Logging.ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;

            _logger = logger;

            _protocolVersion = protocolVersion;
            bool isVersionExcluded = _protocolVersion.CompareProtocolVersions(new Version(0, 15, 0, 1)) >= 0;
            // Computed once here; later changes to the capabilities set do not change IsSupported.
            IsSupported = !isVersionExcluded && capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Stopping SpO2 on-demand measurement
        /// </summary>
        public Task<byte> StopSpO2SensorOnDemandModeRequestAsync()
        {
            // CreateCommand runs before any Task exists, so an unsupported command throws directly
            // from this call rather than returning a faulted Task.
            IPiccoloCommand<byte> command = CreateCommand();
            _logger?.Debug("Executing RicStopSpO2SensorOnDemandModeRequestV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc/>
        private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Binds this instance's logger so the command object can decode through a two-argument
            // delegate.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }


        /// <summary>
        /// Decode ResponseFromAid bytes to RicStopSpO2SensorOnDemandModeRequestV1 response(requestId)
        /// </summary>
        /// <inheritdoc/>
        public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, PRINOZO.Common.Logging.ICategorizedLogger? logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), @"The aid returned insufficient data in response to RicStopSpO2SensorOnDemandModeRequestV1");
            }
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), @"Data contains less than the minimum number of bytes for RicStopSpO2SensorOnDemandModeRequestV1");
            }

            var offset = responseFromAid.Offset;

            // start properties decoding

            byte retRequestId;
            // The whole response is one request id byte; for a response of 0x05 0x09 this returns
            // 5 and leaves 0x09 as the remaining bytes.
            retRequestId = responseFromAid.Array[offset + 0];

            // end properties decoding

            logger?.Debug($"Decoded RicStopSpO2SensorOnDemandModeRequestV1Response(requestId: {retRequestId})");

            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return retRequestId;
        }

        /// <summary>
        /// Create a command object for RicStopSpO2SensorOnDemandModeRequestV1()
        /// </summary>
        public IPiccoloCommand<byte> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug("Creating RicStopSpO2SensorOnDemandModeRequestV1()");

            // Create command object

            var command = new ExtendedPacketizationPiccoloCommand<byte>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);

            return command;
        }

        /// <summary>
        /// Convert RicStopSpO2SensorOnDemandModeRequestV1 command parameters to byte collection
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
            // Length counts only the two bytes after it, sensor type and mode, so it is 2 and the
            // payload reads 22, 6, 2, type, mode.
            const byte length = sizeof(byte) + sizeof(byte);
            bytesList.Add(length);
            bytesList.AddRange(((int)SensorType).ToBigEndianBytes(sizeof(byte)));
            bytesList.AddRange(((int)SensorMode).ToBigEndianBytes(sizeof(byte)));

            return bytesList;
        }

        /// <summary>
        /// Convert bytes data to RicStopSpO2SensorOnDemandModeRequestV1 command parameters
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
            // The length byte is used as sent rather than compared with the constant 2 from
            // ToBytes, and it decides how many bytes are skipped below.
            var length = bytes.Array[bytes.Offset + 2];
            if (bytes.Array[bytes.Offset + 3] != (int)RicSensorTypes.SpO2) {
                throw new PiccoloProtocolCommandException($@"Unexpected sensorType value");
            }
            if (bytes.Array[bytes.Offset + 4] != (int)RicSensorModes.OnDemand) {
                throw new PiccoloProtocolCommandException($@"Unexpected sensorMode value");
            }

            // Skips the three header bytes plus length; with length 2 a seven-byte segment leaves
            // its last two bytes, while a segment of five or fewer bytes yields the shared empty
            // array.
            remainingBytes = bytes.Count > (length + 3) ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
#pragma warning restore 1587
