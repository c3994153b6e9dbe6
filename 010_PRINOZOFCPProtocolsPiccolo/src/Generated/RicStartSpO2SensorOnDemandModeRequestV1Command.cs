/*
 * Builds, sends and parses a request that starts the SpO2 sensor in on-demand mode, taking the
 * number of samples as its only argument. The constructor decides IsSupported from the protocol
 * version and a capability index, and CreateCommand throws when it is false. ToBytes writes the
 * fixed type and mode bytes and the sample count, and FromBytes checks that layout and extracts
 * the count again. Replies from the command processor come through ResponseDecoder into
 * DecodeResponseFromAid, which reads a one-byte request id.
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
  internal class RicStartSpO2SensorOnDemandModeRequestV1Command: IRicStartSpO2SensorOnDemandModeRequestV1Command, IIsSupportedCommand
  {
    /// <summary>
    /// The capabilities set passed to the constructor must contain this index, or the command is
    /// reported as unsupported.
    /// </summary>
    public const int CapabilityBitIndex = 7;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 22;
    public static byte SubcmdId { get; } = 5;
    /// <summary>
    /// Values that FromBytes expects in the type and mode positions, compared after a cast to byte.
    /// </summary>
    public static RicSensorTypes SensorType { get; } = RicSensorTypes.SpO2;
    public static RicSensorModes SensorMode { get; } = RicSensorModes.OnDemand;

    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;
    private readonly Version _protocolVersion;
    public bool IsSupported { get; }

    public RicStartSpO2SensorOnDemandModeRequestV1Command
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
    /// The method is not async, so exceptions from CreateCommand surface directly at the call
    /// rather than inside the returned task, and the Executing message is not logged.
    /// </summary>
    public Task<byte> StartSpO2SensorOnDemandModeRequestAsync(ushort numberOfSamples)
    {
      var command = CreateCommand(numberOfSamples);
      _logger?.Debug($"Executing RicStartSpO2SensorOnDemandModeRequestV1(numberOfSamples: {numberOfSamples})");
      return _commandProcessor.ExecuteCommandAsync(command);
    }

    /// <summary>
    /// Lets the command invoke the static decoder with this instance's logger, through a signature
    /// without a logger parameter.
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
        throw new ArgumentOutOfRangeException("responseFromAid", $"The aid returned insufficient data in response to RicStartSpO2SensorOnDemandModeRequestV1");
      }
      if(responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException("responseFromAid", $"Data contains less than the minimum number of bytes for RicStartSpO2SensorOnDemandModeRequestV1");
      }
      // The request id is the first byte of the segment. Any further bytes go to remainingBytes,
      // and a one-byte reply gives the shared empty array.
      var idx = responseFromAid.Offset;
      var requestId = responseFromAid.Array[idx++];
      logger?.Debug($"Decoded RicStartSpO2SensorOnDemandModeRequestV1Response(requestId: {requestId})");
      remainingBytes = (responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray);
      return requestId;
    }

    /**
     * Create an instance of the <code>{@link RICStartSpO2SensorOnDemandModeRequestV1Command}</code> command
     * using the parameter values supplied.
     */
    public IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples)
    {
      if(!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      // The upper limit is the largest ushort, so the only value this check can refuse is 0.
      numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), (ushort)1, (ushort)65535);
      _logger?.Debug($"Creating RicStartSpO2SensorOnDemandModeRequestV1(numberOfSamples: {numberOfSamples})");
      return new ExtendedPacketizationPiccoloCommand<byte>(
        (PiccoloServiceType)ServiceId,
        ToBytes(numberOfSamples),
        _isProgrammingLockRequired,
        ResponseDecoder
      );
    }

    /// <summary>
    /// Output is seven bytes: 22, 5, length 4, the type and mode bytes, then the count big-endian.
    /// For example, 512 samples ends with 0x02 and 0x00. The length counts the four bytes after the
    /// three-byte header.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(ushort numberOfSamples)
    {
      var bytes = new List<byte>{ 22, 5 };
      byte cmdRspLns = 4;
      bytes.Add(cmdRspLns);
      // The type and mode literals differ from the on-demand heart-rate class only in the type
      // byte. They must match SensorType and SensorMode as bytes for FromBytes to accept the
      // packet.
      bytes.AddRange((1).ToBigEndianBytes(1));
      bytes.AddRange((0).ToBigEndianBytes(1));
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
      // With fewer than seven bytes the count falls back to 0 instead of throwing, a value
      // CreateCommand refuses to encode.
      ushort numberOfSamples = bytes.Count < 7 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(5, true);

      // The end of the command is at index 3 plus the length byte, which is 7 for packets from
      // ToBytes. Bytes past that are returned, and otherwise the empty array is returned.
      remainingBytes = (bytes.Count > cmdRspLns + 3 ? bytes.Skip(cmdRspLns + 3) : PiccoloProtocolExtensions.EmptyByteArray);
      return numberOfSamples;
    }
    
  }
}
