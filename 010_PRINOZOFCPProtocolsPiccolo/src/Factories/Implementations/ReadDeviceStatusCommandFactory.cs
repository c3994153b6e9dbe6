namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using JetBrains.Annotations;


/// <summary>
/// The <see cref="ReadDeviceStatusCommandFactory"/> class contains creates command objects
/// that represent the Read Device Status.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetStatusV1 instead.")]
public class ReadDeviceStatusCommandFactory : IReadDeviceStatusCommandFactory, ICanDecodeResponse<DeviceStatus>
{
    /// <summary>
    /// Filled in by the component framework; it is not set by any constructor.
    /// </summary>
    [NeedsDependency]
    [UsedImplicitly(ImplicitUseKindFlags.Access)]
#pragma warning disable CS0649 // Will be supplied by ComponentFramework
    private readonly ICategorizedLogger _logger;
#pragma warning restore CS0649 // Will be supplied by ComponentFramework

    /// <summary>
    /// Gets the command code for the command.
    /// </summary>
    public byte CommandCode => 2;

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public int CapabilityBitIndex => 2;

    /// <summary>
    /// Create command to ask the aid to return the status of the peripheral
    /// currently controlled by the AID.
    /// </summary>
    /// <returns>The command.</returns>
    public IPiccoloCommand<DeviceStatus> CreateCommand()
    {
        var formattedCommand = new byte[] { CommandCode };

        _logger.Debug(() => $"Creating get device status command: {formattedCommand.ToHexString(" ")}.");

        return new ExtendedPacketizationPiccoloCommand<DeviceStatus>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
    }

    /// <summary>
    /// Decodes the response (not including architecture header).
    /// </summary>
    /// <param name="responseFromAid">The response from AID (not including architecture header).</param>
    /// <param name="remainingBytes">The remaining bytes.</param>
    /// <returns>
    /// The device status.
    /// </returns>
    public DeviceStatus DecodeResponse(
        ArraySegment<byte> responseFromAid,
        out ArraySegment<byte> remainingBytes)
    {
        // The first byte is a length that counts the bytes after it. The fields below read indices
        // 1 to 4, so the frame needs a length of at least 4 for them.
        var asList = (IReadOnlyList<byte>)responseFromAid;

        var responseLength = asList[0];
        // A zero length is rejected even when more bytes follow.
        if (responseLength < 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(responseFromAid),
                $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        var totalPayloadLength = responseLength + 1;

        if (asList.Count < totalPayloadLength)
        {
            throw new ArgumentOutOfRangeException(
                nameof(responseFromAid),
                $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        // Only the declared frame is used; any trailing bytes are returned for the next decoder.
        remainingBytes = responseFromAid.Skip(totalPayloadLength);

        // Only the low six bits are kept, so undefined upper bits never reach the flags enum.
        var flags = (DeviceStatusFlags)(asList[1] & 0x3F);
        var initializationComplete = flags.HasFlag(DeviceStatusFlags.InitializationComplete);
        var programmingMode = flags.HasFlag(DeviceStatusFlags.ProgrammingMode);
        var eepromWriteError = flags.HasFlag(DeviceStatusFlags.NonVolatileMemoryWriteError);
        var exceptionOccurred = flags.HasFlag(DeviceStatusFlags.Exception);
        var forceReInit = flags.HasFlag(DeviceStatusFlags.ForceReinit);
        var forceExitProgrammingMode = flags.HasFlag(DeviceStatusFlags.ForceExitProgrammingMode);
        // The three bytes after the flags are cast straight to ConnectionId without any range
        // check.
        var messageAckStatus = (ConnectionId)asList[2];
        var messageCancelAckStatus = (ConnectionId)asList[3];
        var messageExceptionAckStatus = (ConnectionId)asList[4];

        var deviceStatus = new DeviceStatus(
            initializationComplete,
            programmingMode,
            eepromWriteError,
            exceptionOccurred,
            forceReInit,
            forceExitProgrammingMode,
            messageAckStatus,
            messageCancelAckStatus,
            messageExceptionAckStatus);

        return deviceStatus;
    }
}
