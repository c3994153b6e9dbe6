/*
 * Builds, sends and parses a request that starts the heart-rate sensor in continuous mode, with
 * the caller choosing only the number of samples. ToBytes fixes the sensor type and mode bytes
 * itself, and FromBytes checks them against the SensorType and SensorMode properties. The
 * constructor computes IsSupported once, and it gates CreateCommand, which both the async start
 * method and direct callers go through. Replies from the command processor reach
 * DecodeResponseFromAid through ResponseDecoder, which extracts a one-byte request id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

#pragma warning disable 1998
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
  internal class RicStartHeartRateSensorContinuousModeRequestV1Command: IRicStartHeartRateSensorContinuousModeRequestV1Command, IIsSupportedCommand
  {
    /// <summary>
    /// Capability index that must be present in the constructor's set. It differs for each command
    /// class, even though the service, command and subcommand ids are shared.
    /// </summary>
    public const int CapabilityBitIndex = 5;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 22;
    public static byte SubcmdId { get; } = 5;
    /// <summary>
    /// Expected sensor type and mode for this class. FromBytes compares the encoded bytes with
    /// these values cast to byte.
    /// </summary>
    public static RicSensorTypes SensorType { get; } = RicSensorTypes.HeartRate;
    public static RicSensorModes SensorMode { get; } = RicSensorModes.Continuous;

    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;
    private readonly Version _protocolVersion;
    public bool IsSupported { get; }

    public RicStartHeartRateSensorContinuousModeRequestV1Command
    (
      Version protocolVersion,
      IPiccoloCommandProcessor commandProcessor,
      ISet<int> capabilities,
      ICategorizedLogger logger
    )
    {
      _commandProcessor = commandProcessor;
      _logger = logger;
      _protocolVersion = protocolVersion;

      var v0150 = new Version(0, 15, 0, 1);
      var isV0150 = _protocolVersion.CompareProtocolVersions(v0150) >= 0;
      IsSupported = !isV0150 && capabilities.Contains(CapabilityBitIndex);
    }

    /// <summary>
    /// CreateCommand runs first, so an unsupported command or a rejected sample count throws
    /// synchronously, before the Executing message is logged.
    /// </summary>
    public Task<byte> StartHeartRateSensorContinuousModeRequestAsync(ushort numberOfSamples)
    {
      var command = CreateCommand(numberOfSamples);
      _logger?.Debug($"Executing RicStartHeartRateSensorContinuousModeRequestV1(numberOfSamples: {numberOfSamples})");
      return _commandProcessor.ExecuteCommandAsync(command);
    }

    /// <summary>
    /// Binds this instance's logger so the command can call the static decoder with a two-argument
    /// signature.
    /// </summary>
    private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
    }

    /**
     * Decodes the specific aid command response.
     * This is only intended for usage by the programmer.
     * @param responseFromAid - the response from the AID
     * @param remainingBytes - any bytes that may follow the command
     * @returns - the decoded base response
     */
    public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
    {
      if(responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException("responseFromAid", $"The aid returned insufficient data in response to RicStartHeartRateSensorContinuousModeRequestV1");
      }
      if(responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException("responseFromAid", $"Data contains less than the minimum number of bytes for RicStartHeartRateSensorContinuousModeRequestV1");
      }
      // The request id is the first byte. A one-byte reply leaves remainingBytes as the shared
      // empty array.
      var idx = responseFromAid.Offset;
      var requestId = responseFromAid.Array[idx++];
      logger?.Debug($"Decoded RicStartHeartRateSensorContinuousModeRequestV1Response(requestId: {requestId})");
      remainingBytes = (responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray);
      return requestId;
    }

    /**
     * Create an instance of the <code>{@link RICStartHeartRateSensorContinuousModeRequestV1Command}</code> command
     * using the parameter values supplied.
     */
    public IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples)
    {
      if(!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      // The upper bound equals the largest ushort value, so in practice only the lower bound of 1
      // can reject a request, which means a request for zero samples.
      numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), (ushort)1, (ushort)65535);
      _logger?.Debug($"Creating RicStartHeartRateSensorContinuousModeRequestV1(numberOfSamples: {numberOfSamples})");
      return new ExtendedPacketizationPiccoloCommand<byte>(
        (PiccoloServiceType)ServiceId,
        ToBytes(numberOfSamples),
        _isProgrammingLockRequired,
        ResponseDecoder
      );
    }

    /// <summary>
    /// Layout is cmdId 22, subcmdId 5, length 4, sensor type, sensor mode, then the sample count as
    /// two big-endian bytes. For example, 300 samples gives seven bytes ending in 0x01 and 0x2C.
    /// The length 4 counts the bytes after the three-byte header.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(ushort numberOfSamples)
    {
      var bytes = new List<byte>{ 22, 5 };
      byte cmdRspLns = 4;
      bytes.Add(cmdRspLns);
      // Type and mode are written as literals here rather than read from the SensorType and
      // SensorMode properties. A change on one side must be matched on the other, or FromBytes
      // will reject the packet.
      bytes.AddRange((0).ToBigEndianBytes(1));
      bytes.AddRange((1).ToBigEndianBytes(1));
      bytes.AddRange(numberOfSamples.ToBigEndianBytes(2));
      return bytes;
    }

    /**
     * Unpacks the byte-array for the command into values.
     * @param bytes - byte array to unpack
     * @param remainingBytes - all bytes not unpacked by this method
     * @returns - the command params as values
     */
    public static ushort FromBytes
    (
      ArraySegment<byte> bytes,
      out ArraySegment<byte> remainingBytes
    )
    {
      if(bytes.Array[bytes.Offset] != CmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      }
      if(bytes.Array[bytes.Offset + 1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      }
      byte cmdRspLns = bytes.Array[bytes.Offset + 2];
      if(bytes.Array[bytes.Offset + 3] != (byte)SensorType)
      {
        throw new PiccoloProtocolCommandException("Unexpected sensorType value");
      }
      if(bytes.Array[bytes.Offset + 4] != (byte)SensorMode)
      {
        throw new PiccoloProtocolCommandException("Unexpected sensorMode value");
      }
      // The count at index 5 is read only when all seven bytes are present. A shorter buffer that
      // passed the earlier checks yields 0, a value CreateCommand refuses to encode.
      ushort numberOfSamples = bytes.Count < 7 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(5, true);

      // The length 4 plus the three header bytes puts the end at index 7. A seven-byte packet
      // gives the empty array, and a longer one gives the bytes from index 7 onward.
      remainingBytes = (bytes.Count > cmdRspLns + 3 ? bytes.Skip(cmdRspLns + 3) : PiccoloProtocolExtensions.EmptyByteArray);
      return numberOfSamples;
    }
    
  }
}
