/*
 * Builds, sends and parses a sensor-mode start request on service 2, where the caller supplies
 * both the sensor type and the mode. The constructor decides IsSupported once, from the protocol
 * version and the capability set, and CreateCommand refuses to build a command when it is false.
 * StartSensorModeRequestAsync encodes the arguments through ToBytes and passes the packet to the
 * command processor. The reply comes back through ResponseDecoder to DecodeResponseFromAid.
 * FromBytes reverses ToBytes for a request that is already encoded.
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
  internal class InternalRicStartSensorModeRequestV1Command: IInternalRicStartSensorModeRequestV1Command, IIsSupportedCommand
  {
    /// <summary>
    /// Index that must appear in the capabilities set given to the constructor for IsSupported to
    /// be true.
    /// </summary>
    public const int CapabilityBitIndex = 10;
    public static byte ServiceId { get; } = 2;
    public static byte CmdId { get; } = 22;
    public static byte SubcmdId { get; } = 5;

    private readonly bool _isProgrammingLockRequired;
    private readonly IPiccoloCommandProcessor _commandProcessor;
    private readonly ICategorizedLogger _logger;
    private readonly Version _protocolVersion;
    public bool IsSupported { get; }

    public InternalRicStartSensorModeRequestV1Command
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
    /// The method is not async, so when CreateCommand refuses, the exception reaches the caller
    /// directly, before anything is logged or queued.
    /// </summary>
    public Task<byte> StartSensorModeRequestAsync(RicSensorTypes sensorType, RicSensorModes sensorMode)
    {
      var command = CreateCommand(sensorType, sensorMode);
      _logger?.Debug($"Executing RicStartSensorModeRequestV1(sensorType: RicSensorTypes.{sensorType}, sensorMode: RicSensorModes.{sensorMode})");
      return _commandProcessor.ExecuteCommandAsync(command);
    }

    /// <summary>
    /// Instance wrapper that gives the command object a two-argument decoder while still logging
    /// through this instance's logger.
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
        throw new ArgumentOutOfRangeException("responseFromAid", $"The aid returned insufficient data in response to RicStartSensorModeRequestV1");
      }
      if(responseFromAid.Count < 1)
      {
        throw new ArgumentOutOfRangeException("responseFromAid", $"Data contains less than the minimum number of bytes for RicStartSensorModeRequestV1");
      }
      // The first byte of the segment is the request id. A one-byte reply sets remainingBytes to
      // the shared empty array, and a longer reply yields the bytes after that first byte.
      var idx = responseFromAid.Offset;
      var requestId = responseFromAid.Array[idx++];
      logger?.Debug($"Decoded RicStartSensorModeRequestV1Response(requestId: {requestId})");
      remainingBytes = (responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray);
      return requestId;
    }

    /**
     * Create an instance of the <code>{@link RICStartSensorModeRequestV1Command}</code> command
     * using the parameter values supplied.
     */
    public IPiccoloCommand<byte> CreateCommand(RicSensorTypes sensorType, RicSensorModes sensorMode)
    {
      if(!IsSupported)
      {
        throw new PiccoloProtocolCommandException("Command not supported");
      }
      _logger?.Debug($"Creating RicStartSensorModeRequestV1(sensorType: RicSensorTypes.{sensorType}, sensorMode: RicSensorModes.{sensorMode})");
      return new ExtendedPacketizationPiccoloCommand<byte>(
        (PiccoloServiceType)ServiceId,
        ToBytes(sensorType, sensorMode),
        _isProgrammingLockRequired,
        ResponseDecoder
      );
    }

    /// <summary>
    /// Layout is cmdId, subcmdId, payload length, sensor type, sensor mode, one byte each, so any
    /// call gives five bytes. The third byte, 2, counts the bytes after the three-byte header.
    /// </summary>
    public static IReadOnlyList<byte> ToBytes(RicSensorTypes sensorType, RicSensorModes sensorMode)
    {
      var bytes = new List<byte>{ 22, 5 };
      byte cmdRspLns = 2;
      bytes.Add(cmdRspLns);
      bytes.AddRange(((int)sensorType).ToBigEndianBytes(1));
      bytes.AddRange(((int)sensorMode).ToBigEndianBytes(1));
      return bytes;
    }

    /**
     * Unpacks the byte-array for the command into values.
     * @param bytes - byte array to unpack
     * @param remainingBytes - all bytes not unpacked by this method
     * @returns - the command params as values
     */
    public static (byte cmdRspLns, RicSensorTypes sensorType, RicSensorModes sensorMode) FromBytes
    (
      ArraySegment<byte> bytes,
      out ArraySegment<byte> remainingBytes
    )
    {
      // Positions are Offset-based, so they are counted from the segment start. The first two
      // bytes must equal CmdId and SubcmdId, or decoding stops with an exception.
      if(bytes.Array[bytes.Offset] != CmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected cmdId value");
      }
      if(bytes.Array[bytes.Offset + 1] != SubcmdId)
      {
        throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
      }
      byte cmdRspLns = bytes.Array[bytes.Offset + 2];
      // A short buffer is not rejected here. If the type byte or the mode byte is missing, that
      // field falls back to the enum value 0.
      RicSensorTypes sensorType = (RicSensorTypes)(bytes.Count < 4 ? 0 : bytes.Array[bytes.Offset + 3]);
      RicSensorModes sensorMode = (RicSensorModes)(bytes.Count < 5 ? 0 : bytes.Array[bytes.Offset + 4]);

      // The stated length plus the three header bytes marks the end of this command. With the
      // length 2 written by ToBytes, bytes from index 5 onward are returned as remainingBytes;
      // otherwise the empty array is returned.
      remainingBytes = (bytes.Count > cmdRspLns + 3 ? bytes.Skip(cmdRspLns + 3) : PiccoloProtocolExtensions.EmptyByteArray);
      return (cmdRspLns, sensorType, sensorMode);
    }
    
  }
}
