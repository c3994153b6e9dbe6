/*
 * Two factories build Piccolo programming-service commands for the device's System command group.
 * One reads the set of supported System capabilities, and the other sends a 16-byte answer to the
 * AID's authentication challenge and decodes whether the AID accepted it. Each overrides the base
 * factory's code, capability bit and command-type members and builds its payload through the
 * inherited GetSubCommandBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
  /// <summary>
  /// Creates a command that reads which system features are supported.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetCapabilitiesV1 instead.", false)]
  public class ReadSystemCapabilitiesCommandFactory : DeviceSubCommandFactory,
    IReadSystemCapabilitiesCommandFactory
  {
    #region IReadSystemCapabilitiesCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<ISet<int>> CreateCommand()
    {
      // No payload is passed, so the sub-command carries only what the base factory adds.
      IReadOnlyList<byte> commandBytes = GetSubCommandBytes();
      return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, commandBytes, false);
    }

    #endregion IReadSystemCapabilitiesCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 0x01;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 1;


    #endregion IReadParameterCommandFactory implementation

    #region ICapabilitiesCommandFactory implementation

    /// <summary>
    /// This value, together with the System command type below, marks the factory as the System
    /// group's capability reader.
    /// </summary>
    public CapabilityType CapabilityType { get; } = CapabilityType.System;

    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

    #endregion ICapabilitiesCommandFactory implementation
  }

  /// <summary>
  ///   Creates a command to send a response to the AID's authentication challenge and see if it accepted it.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.AuthenticateV1 instead.", false)]
  public class SystemAuthenticateCommandFactory : DeviceSubCommandFactory, ISystemAuthenticateCommandFactory
  {
    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 0x1E;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex
      => AddressRange.GetBitCount(3, 6);

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

    #endregion IReadParameterCommandFactory implementation

    #region ISystemAuthenticateCommandFactory implementation

    /// <inheritdoc />
    public IPiccoloCommand<bool> CreateCommand(byte[] responseToAuthenticationChallenge)
    {
      // The AID expects exactly 16 response bytes; this constant is both the required input length
      // and the length prefix sent ahead of them.
      const byte RESPONSE_LENGTH = 16;
      // For example, a 15-byte or 17-byte array is rejected before any command is built. A null
      // array makes the LINQ Count call throw ArgumentNullException instead.
      if (responseToAuthenticationChallenge.Count() != RESPONSE_LENGTH)
      {
        throw new ArgumentOutOfRangeException(nameof(responseToAuthenticationChallenge),
          $"An incorrect amount of data was entered: {responseToAuthenticationChallenge.ToHexString(" ")}");
      }

      // The payload is the length byte followed by the data, so 16 input bytes become a 17-byte
      // payload.
      return new ExtendedPacketizationPiccoloCommand<bool>(PiccoloServiceType.Programming,
        GetSubCommandBytes((IList<byte>) new byte[] {RESPONSE_LENGTH}.Concat(responseToAuthenticationChallenge).ToList()), true,
        DecodeResponse);

      // This local function is handed to the command, so it runs only when the AID's reply is
      // decoded.
      bool DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
        var buffer = (IReadOnlyList<byte>) responseFromAid;
        // An empty reply cannot hold the status byte.
        if (buffer.Count < 1)
        {
          throw new ArgumentOutOfRangeException(nameof(responseFromAid),
            $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        // Exactly one byte belongs to this response; anything after it is left for the caller.
        remainingBytes = responseFromAid.Skip(1);
        byte responseByte = buffer[0];
        // Only 0 and 1 are valid; for example, a reply starting with 0x02 throws instead of being
        // read as a result.
        if (responseByte > 1)
        {
          throw new ArgumentOutOfRangeException(nameof(responseFromAid),
            $"The aid returned invalid data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        // A status of 0 means accepted (true), and 1 means rejected (false).
        return responseByte == 0;
      }
    }

    #endregion ISystemAuthenticateCommandFactory implementation
  }
}
