/*
 * Builds, sends and parses a request that starts the heart-rate sensor in on-demand mode for a
 * caller-chosen number of samples. ToBytes writes fixed type and mode bytes, and FromBytes accepts
 * a packet only if those bytes match SensorType and SensorMode. The constructor settles
 * IsSupported from the protocol version and the capabilities, and CreateCommand checks it before
 * encoding. The processor's reply is handed through ResponseDecoder to DecodeResponseFromAid,
 * which returns a one-byte request id and any bytes after it.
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
  internal class RicStartHeartRateSensorOnDemandModeRequestV1Command: IRicStartHeartRateSensorOnDemandModeRequestV1Command, IIsSupportedCommand
  {
    /// <summary>
    /// Capability index looked up in the constructor's set. The capability check is where this
    /// class differs in behaviour from its siblings, which share service, command and subcommand
    /// ids.
    /// </summary>
    public const int CapabilityBitIndex = 6;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 22;
    public static byte SubcmdId { get; } = 5;
    /// <summary>
    /// Expected values for the type and mode bytes at positions 3 and 4, compared after a cast to
    /// byte in FromBytes.
    /// </summary>
    public static RicSensorTypes SensorType { get; } = RicSensorTypes.HeartRate;
    public static RicSensorModes SensorMode { get; } = RicSensorModes.OnDemand;

    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;
    private readonly Version _protocolVersion;
    public bool IsSupported { get; }

    public RicStartHeartRateSensorOnDemandModeRequestV1Command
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
    /// Building happens before logging and execution, so invalid input or missing support throws to
    /// the caller without anything being queued.
    /// </summary>
    public Task<byte> StartHeartRateSensorOnDemandModeRequestAsync(ushort numberOfSamples)
    {
      var command = CreateCommand(numberOfSamples);
      _logger?.Debug($"Executing RicStartHeartRateSensorOnDemandModeRequestV1(numberOfSamples: {numberOfSamples})");
      return _commandProcessor.ExecuteCommandAsync(command);
    }

    /// <summary>
    /// Passes this instance's logger through to the static decoder, so the command gets a decoder
    /// with the two-argument shape it expects.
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
        throw new ArgumentOutOfRangeException("responseFromAid", $"The aid returned insufficient data in response to RicStartHeartRateSensorOnDemandModeRequestV1");
      }
      if(responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException("responseFromAid", $"Data contains less than the minimum number of bytes for RicStartHeartRateSensorOnDemandModeRequestV1");
      }
      // Only the first byte is decoded as the request id. When the reply has exactly one byte,
      // remainingBytes becomes the shared empty array.
      var idx = responseFromAid.Offset;
      var requestId = responseFromAid.Array[idx++];
      logger?.Debug($"Decoded RicStartHeartRateSensorOnDemandModeRequestV1Response(requestId: {requestId})");
      remainingBytes = (responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray);
      return requestId;
    }

    /**
     * Create an instance of the <code>{@link RICStartHeartRateSensorOnDemandModeRequestV1Command}</code> command
     * using the parameter values supplied.
     */
    public IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples)
    {
      if(!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      // Since 65535 is the ushort maximum, only the lower bound of 1 has any effect, turning away
      // a request for zero samples.
      numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), (ushort)1, (ushort)65535);
      _logger?.Debug($"Creating RicStartHeartRateSensorOnDemandModeRequestV1(numberOfSamples: {numberOfSamples})");
      return new ExtendedPacketizationPiccoloCommand<byte>(
        (PiccoloServiceType)ServiceId,
        ToBytes(numberOfSamples),
        _isProgrammingLockRequired,
        ResponseDecoder
      );
    }

    /// <summary>
    /// Produces seven bytes: cmdId 22, subcmdId 5, length 4, the type and mode bytes, then the
    /// count in two big-endian bytes. For example, 10 samples ends the packet with 0x00 and 0x0A.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(ushort numberOfSamples)
    {
      var bytes = new List<byte>{ 22, 5 };
      byte cmdRspLns = 4;
      bytes.Add(cmdRspLns);
      bytes.AddRange((0).ToBigEndianBytes(1));
      // Both literals must stay equal to SensorType and SensorMode cast to byte, or FromBytes will
      // reject packets built here.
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
      // The count is read only when the buffer holds all seven bytes; otherwise it comes back as 0
      // rather than as an error. The index 5 is taken through the segment's list view, so it is
      // counted from the segment start.
      ushort numberOfSamples = bytes.Count < 7 ? (ushort)0 : ((IReadOnlyList<byte>)bytes).GetUInt16(5, true);

      // The header of three bytes plus the stated length marks the end. With length 4, a
      // seven-byte packet yields the empty array, and a longer one yields the bytes from index 7
      // onward.
      remainingBytes = (bytes.Count > cmdRspLns + 3 ? bytes.Skip(cmdRspLns + 3) : PiccoloProtocolExtensions.EmptyByteArray);
      return numberOfSamples;
    }
    
  }
}
