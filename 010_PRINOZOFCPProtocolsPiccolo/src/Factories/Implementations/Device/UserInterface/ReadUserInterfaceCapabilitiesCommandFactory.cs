using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.UserInterface
{
  /// <summary>
  ///   Creates a command that reads which user interface features are supported.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetCapabilitiesV1 instead.", false)]
  public class ReadUserInterfaceCapabilitiesCommandFactory
    : DeviceSubCommandFactory,
      IReadUserInterfaceCapabilitiesCommandFactory
  {
    #region IReadUserInterfaceCapabilitiesCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<ISet<int>> CreateCommand()
    {
      // The capabilities read carries no arguments beyond the sub-command header.
      IReadOnlyList<byte> commandBytes = GetSubCommandBytes();
      // The reply is decoded as a set of supported feature indices rather than a raw bitmap.
      return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, commandBytes, false);
    }
    #endregion IReadUserInterfaceCapabilitiesCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 0x01;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 1;

    #endregion IReadParameterCommandFactory implementation

    #region ICapabilitiesCommandFactory implementation

    public CapabilityType CapabilityType { get; } = CapabilityType.UserInterface;

    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;

    #endregion ICapabilitiesCommandFactory implementation
  }

  /// <summary>
  ///   Executes a specified user interface feature.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2 instead.", false)]
  public class UserInterfaceExecuteFeatureCommandFactoryV2 :
    DeviceSubCommandFactory,
    IUserInterfaceExecuteFeatureCommandFactoryV2
  {
    #region IUserInterfaceExecuteFeatureCommandFactoryV2 implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<int> CreateCommand(
      int featureId,
      int featureArgument,
      UserInterfaceExecuteFeatureControlFlags controlFlags)
    {
      // Feature ids are sent as two bytes, so values outside 0..65535 are rejected before any cast
      // can truncate them.
      var fid = (ushort) featureId.ThrowIfOutOfBounds(nameof(featureId), ushort.MinValue, ushort.MaxValue);
      // The argument goes out as a single byte, so anything outside 0..255 throws instead of
      // wrapping.
      featureArgument.ThrowIfOutOfBounds(nameof(featureArgument), byte.MinValue, byte.MaxValue);

      // The leading 4 counts the bytes that follow it: flags, feature id high, feature id low and
      // argument.
      var commandBytes = new byte[]
      {
        4,
        (byte) controlFlags,
        fid.HighByte(),
        fid.LowByte(),
        (byte) featureArgument
      };

      return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming,
        GetSubCommandBytes(commandBytes), false,
        DecodeResponse);

      // Reply layout is a status byte followed by one result byte; status 0 means success.
      int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
        var buffer = (IReadOnlyList<byte>) responseFromAid;
        // A reply shorter than two bytes cannot hold both the status and the result, so it throws
        // before any indexing.
        if (buffer.Count < 2)
        {
          throw new ArgumentOutOfRangeException(nameof(responseFromAid),
            $"The aid returned an invalid response to a command: {responseFromAid.ToHexString(" ")}. Expected response length is 2.");
        }

        // The two consumed bytes are split off before the status check, so the remainder is set
        // even on the error path.
        remainingBytes = responseFromAid.Skip(2);
        // A nonzero status byte is reported as the error code and no result is returned.
        if (buffer[0] != 0)
        {
          throw new InvalidOperationException(
            $"Executing the UiExecFeatureV2 command failed. The aid returned error code {buffer[0]}.");
        }

        return buffer[1];
      }
    }

    #endregion IUserInterfaceExecuteFeatureCommandFactoryV2 implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 0x0b;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 12;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Sets the indicator active state, see <see cref="UserInterfaceForceInputControlFlags" />
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ForceInputV1 instead.", false)]
  public class UserInterfaceForceInputCommandFactory : DeviceSubCommandFactory,
    IUserInterfaceForceInputCommandFactory
  {
    #region IUserInterfaceForceInputCommandFactory implementation

    /// <inheritdoc />
    public IPiccoloCommand<INullResponse> CreateCommand(int userInterfaceObjectId, bool forceActive)
    {
      // Length byte: three bytes follow it, the two id bytes and the force flag.
      const byte PARAMETER_CONTROL_FLAG_BYTE = 0x03;

      // Verify the parameters
      var fid = (ushort) userInterfaceObjectId.ThrowIfOutOfBounds(nameof(userInterfaceObjectId), ushort.MinValue,
        ushort.MaxValue);

      // The id goes high byte first; forceActive is sent as 1 and releasing the force as 0.
      var commandBytes = new byte[]
      {
        PARAMETER_CONTROL_FLAG_BYTE,
        fid.HighByte(),
        fid.LowByte(),
        forceActive ? (byte) 1 : (byte) 0
      };

      // Create and return the request
      return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
        GetSubCommandBytes(commandBytes), false);
    }

    #endregion IUserInterfaceForceInputCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 8;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 8;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Creates a command to get the AID's User Interface control flags.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlFlagsV1 instead.", false)]
  public class UserInterfaceGetControlFlagsCommandFactory :
    DeviceSubCommandFactory,
    IUserInterfaceGetControlFlagsCommandFactory
  {
    #region IUserInterfaceGetControlFlagsCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<UserInterfaceGetSetControlFlags> CreateCommand() =>
      new ExtendedPacketizationPiccoloCommand<UserInterfaceGetSetControlFlags>(PiccoloServiceType.Programming,
        GetSubCommandBytes(), true, DecodeResponse);

    private UserInterfaceGetSetControlFlags DecodeResponse(ArraySegment<byte> responseFromAid,
      out ArraySegment<byte> remainingBytes)
    {
      var buffer = (IReadOnlyList<byte>) responseFromAid;
      // The first byte is a length, and it must be at least 2 to cover the 16-bit flags value that
      // follows.
      if (buffer[0] < 2)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid),
          $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
      }

      // The length byte plus every byte the length field covers are consumed, so extra bytes
      // beyond the two flag bytes are skipped.
      remainingBytes = responseFromAid.Skip(buffer[0] + 1);
      // The flags start at offset 1 and are read as a 16-bit value; the true argument selects the
      // byte order GetUInt16 uses.
      return (UserInterfaceGetSetControlFlags) buffer.GetUInt16(1, true);
    }

    #endregion IUserInterfaceGetControlFlagsCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 0x03;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 3;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Creates a command that sends a NO-OP request to the AID
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.NoOpV1 instead.", false)]
  public class UserInterfaceNoOperationCommandFactory : DeviceSubCommandFactory,
    IUserInterfaceNoOperationCommandFactory
  {
    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; }

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; }

    #endregion IReadParameterCommandFactory implementation

    #region IUserInterfaceNoOperationCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<INullResponse> CreateCommand() =>
      new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
        GetSubCommandBytes(), false);

    #endregion IUserInterfaceNoOperationCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Plays the indicator.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV1 instead.", false)]
  public class UserInterfacePlayIndicatorCommandFactory : DeviceSubCommandFactory,
    IUserInterfacePlayIndicatorCommandFactory
  {
    /// <summary>
    /// Three bytes follow the length byte: flags, indicator id high and indicator id low.
    /// </summary>
    private const byte ByteCountAfterCommandCode = 3;

    #region IUserInterfacePlayIndicatorCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<INullResponse> CreateCommand(
      int indicatorId,
      int flags)
    {
      // Flags are sent as one byte, so only 0..255 is allowed.
      flags.ThrowIfOutOfBounds(nameof(flags), byte.MinValue, byte.MaxValue);
      var fid = (ushort) indicatorId.ThrowIfOutOfBounds(nameof(indicatorId), ushort.MinValue, ushort.MaxValue);
      var commandBytes = new[]
      {
        ByteCountAfterCommandCode,
        (byte) flags,
        fid.HighByte(),
        fid.LowByte()
      };

      return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
        GetSubCommandBytes(commandBytes), false);
    }

    #endregion IUserInterfacePlayIndicatorCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 7;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 07;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Plays the indicator.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV2 instead.", false)]
  public class UserInterfacePlayIndicatorCommandFactoryV2 : DeviceSubCommandFactory,
    IUserInterfacePlayIndicatorCommandFactoryV2
  {
    #region IReadParameterCommandFactory implementation

    public override byte CommandCode => 0x0c;
    public override int CapabilityBitIndex => 13;
    protected override DeviceCommandType CommandType => DeviceCommandType.UserInterface;
    #endregion IReadParameterCommandFactory implementation

    #region IUserInterfacePlayIndicatorCommandFactoryV2 implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<int> CreateCommand(
      int indicatorId,
      int flags)
    {
      // Indicator ids must fit in 16 bits because they are sent as two bytes, high first.
      var fid = (ushort) indicatorId.ThrowIfOutOfBounds(nameof(indicatorId), ushort.MinValue, ushort.MaxValue);
      flags.ThrowIfOutOfBounds(nameof(flags), byte.MinValue, byte.MaxValue);

      // Same layout as the V1 indicator command; only the reply differs, adding a status and
      // result byte.
      var commandBytes = new byte[]
      {
        3,
        (byte) flags,
        fid.HighByte(),
        fid.LowByte()
      };

      return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming,
        GetSubCommandBytes(commandBytes), false,
        DecodeResponse);

      int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
        var buffer = (IReadOnlyList<byte>) responseFromAid;
        // Status plus result requires at least two bytes.
        if (buffer.Count < 2)
        {
          throw new ArgumentOutOfRangeException(nameof(responseFromAid),
            $"The aid returned an invalid response to a command: {responseFromAid.ToHexString(" ")}. Expected response length is 2.");
        }

        // The remainder is set before the status check so that both bytes are consumed even on
        // failure.
        remainingBytes = responseFromAid.Skip(2);
        if (buffer[0] != 0)
        {
          throw new InvalidOperationException(
            $"Executing the UiExecIndicatorV2 command failed. The aid returned error code {buffer[0]}.");
        }

        // The second byte is returned as the result only when the status byte was 0.
        return buffer[1];
      }
    }

    #endregion IUserInterfacePlayIndicatorCommandFactoryV2 implementation
  }

  /// <summary>
  ///   Posts an event for the specified Event ID.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.PostEventV1 instead.", false)]
  public class UserInterfacePostEventCommandFactory : DeviceSubCommandFactory,
    IUserInterfacePostEventCommandFactory
  {
    #region IUserInterfacePostEventCommandFactory implementation

    /// <inheritdoc />
    public IPiccoloCommand<INullResponse> CreateCommand(
      int eventId,
      UserInterfacePostEventControlFlags controlFlags)
    {
      const byte ADDITIONAL_FLAG_BYTE = 0x03;

      // Verify the arguments
      var fid = (ushort) eventId.ThrowIfOutOfBounds(nameof(eventId), ushort.MinValue, ushort.MaxValue);

      var commandBytes = new[]
      {
        ADDITIONAL_FLAG_BYTE,
        (byte) controlFlags,
        fid.HighByte(),
        fid.LowByte()
      };

      // Create and return the command
      return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
        GetSubCommandBytes(commandBytes), false);
    }

    #endregion IUserInterfacePostEventCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 5;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 5;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Creates the read User Interface Object Control State Command.
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.", false)]
  public class UserInterfaceReadControlStateCommandFactory :
    DeviceSubCommandFactory,
    IUserInterfaceReadControlStateCommandFactory
  {
    #region IUserInterfaceReadControlStateCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<byte[]> CreateCommand(UserInterfaceControl controlObjectId)
    {
      // The control id is taken straight from the enum as 16 bits, so no range check is needed
      // here.
      var fid = (ushort) controlObjectId;

      // Unlike the other commands, no length byte precedes the id; only the two id bytes are sent.
      byte[] commandBytes =
      {
        fid.HighByte(),
        fid.LowByte()
      };

      // Create and return the command
      return new ExtendedPacketizationPiccoloCommand<byte[]>(PiccoloServiceType.Programming,
        GetSubCommandBytes(commandBytes),
        false, DecodeResponse);
    }

    private byte[] DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      var buffer = (IReadOnlyList<byte>) responseFromAid;
      // The first reply byte counts the value bytes that follow it.
      var numberOfValues = buffer[0];
      // A count of 0 is rejected, so a successful decode always returns at least one value.
      if (numberOfValues < 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid),
          $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
      }

      // The count byte itself is added, so a count of 3 means 4 bytes are consumed.
      var totalResponseBytes = numberOfValues + 1;
      // Fewer bytes than the count promises would leave Take returning a short array, so it throws
      // instead.
      if (buffer.Count < totalResponseBytes)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid),
          $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
      }

      remainingBytes = responseFromAid.Skip(totalResponseBytes);
      return buffer.Skip(1).Take(numberOfValues).ToArray();
    }

    #endregion IUserInterfaceReadControlStateCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 9;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 9;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }

  /// <summary>
  ///   Create a command to read the status of the AID's user interface
  /// </summary>
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetStatusV1 instead.", false)]
  public class UserInterfaceReadStatusCommandFactory : DeviceSubCommandFactory,
    IUserInterfaceReadStatusCommandFactory
  {
    #region IUserInterfaceReadStatusCommandFactory implementation

    /// <summary> See base interface. </summary>
    public IPiccoloCommand<UserInterfaceStatusFlags> CreateCommand() =>
      new ExtendedPacketizationPiccoloCommand<UserInterfaceStatusFlags>(PiccoloServiceType.Programming,
        GetSubCommandBytes(),
        true, DecodeResponse);

    /// <summary>
    /// Decodes the response
    /// </summary>
    /// <param name="responseFromAid">Byte array sent from the aid to the piccolo</param>
    /// <param name="remainingBytes">Receives the bytes in <paramref name="responseFromAid" /> that weren't part of this response</param>
    /// <returns>The decoded <see cref="UserInterfaceStatusFlags" /> of the response.</returns>
    public static UserInterfaceStatusFlags DecodeResponse(
      ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
    {
      var buffer = (IReadOnlyList<byte>) responseFromAid;
      // The first reply byte is a length; only the first byte after it is decoded as the flags.
      var lengthOfResponse = buffer[0];
      if (lengthOfResponse < 1)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid),
          $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
      }

      // Any extra bytes the length covers are consumed but ignored, so a longer future status does
      // not desynchronise the stream.
      var totalResponseBytes = lengthOfResponse + 1;
      if (buffer.Count < totalResponseBytes)
      {
        throw new ArgumentOutOfRangeException(nameof(responseFromAid),
          $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
      }

      remainingBytes = responseFromAid.Skip(totalResponseBytes);
      return (UserInterfaceStatusFlags) buffer[1];
    }

    #endregion IUserInterfaceReadStatusCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public override byte CommandCode { get; } = 2;

    /// <summary> See base interface. </summary>
    public override int CapabilityBitIndex { get; } = 2;

    #endregion IReadParameterCommandFactory implementation

    /// <summary> See base class. </summary>
    protected override DeviceCommandType CommandType { get; } = DeviceCommandType.UserInterface;
  }
}
