/*
 * Builds a one-byte request on the Programming service and decodes the device's length-prefixed
 * reply into a DeviceExceptionStatus. CreateCommand hands DecodeResponse to the command object as
 * its callback, so decoding runs only when a reply arrives. Subclasses differ only in
 * CapabilityBitIndex, and CommandCode can also be overridden. The decoder consumes exactly the
 * length byte plus its payload, then passes any bytes after that back as remaining.
 */
#nullable enable

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using JetBrains.Annotations;


/// <summary>
/// The <see cref="ReadDeviceExceptionStatusCommandFactoryBase"/> class contains creates command objects
/// that represent the Read Device Exception Status.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV1 instead.")]
public abstract class ReadDeviceExceptionStatusCommandFactoryBase
{
    #region Dependencies

    [NeedsDependency]
    [UsedImplicitly(ImplicitUseKindFlags.Access)]
    protected ICategorizedLogger? _logger;

    #endregion

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public abstract int CapabilityBitIndex { get; }

    /// <summary>
    /// The whole request body is this single byte; nothing else is sent.
    /// </summary>
    public virtual byte CommandCode => 7;

    /// <summary>
    /// Create command to ask the aid to return the device exception status.
    /// </summary>
    /// <returns>The command.</returns>
    public IPiccoloCommand<DeviceExceptionStatus> CreateCommand()
    {
        var formattedCommand = new byte[] { CommandCode };

        _logger.Debug(() => $"Creating get exception status command: {formattedCommand.ToHexString(" ")}.");

        return new ExtendedPacketizationPiccoloCommand<DeviceExceptionStatus>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
    }

    private DeviceExceptionStatus DecodeResponse(
        ArraySegment<byte> responseFromAid,
        out ArraySegment<byte> remainingBytes)
    {
        var asList = (IReadOnlyList<byte>)responseFromAid;

        // The first reply byte counts the payload bytes that follow it, excluding itself.
        var responseLength = asList[0];
        if (responseLength < 1)
        {
            throw new InvalidOperationException(
                $"Aid returned result of incorrect length: {asList.ToHexString(" ")}");
        }

        // Adds one for the length byte itself, so a length of 20 gives 21 bytes, and the following
        // command's data starts at index 21.
        var totalPayloadLength = responseLength + 1;
        if (asList.Count < totalPayloadLength)
        {
            throw new ArgumentOutOfRangeException(
                nameof(responseFromAid),
                $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        remainingBytes = responseFromAid.Skip(totalPayloadLength);

        var exceptionTimestamp = new byte[4];
        var exceptionId = new byte[4];
        var programCounter = new byte[4];
        var registerLink = new byte[4];
        var breadcrumbs = new byte[4];

        var dataOnlyBytes = asList.ToArray(20);

        // After the length byte, five 4-byte fields sit back to back at offsets 1, 5, 9, 13 and
        // 17.
        Array.Copy(dataOnlyBytes, 1, exceptionTimestamp, 0, 4);
        Array.Copy(dataOnlyBytes, 5, exceptionId, 0, 4);
        Array.Copy(dataOnlyBytes, 9, programCounter, 0, 4);
        Array.Copy(dataOnlyBytes, 13, registerLink, 0, 4);
        Array.Copy(dataOnlyBytes, 17, breadcrumbs, 0, 4);

        // Only the timestamp is turned into a number, read big-endian; the other four fields stay
        // raw byte arrays.
        var exception = new DeviceExceptionStatus(
            (int)exceptionTimestamp.ToUIntBigEndian(),
            exceptionId,
            programCounter,
            registerLink,
            breadcrumbs);

        // This is logged at Error level on every successful decode, not only on failure.
        _logger?.Error($"Aid was last rebooted due to an exception: {exception.ToString()}");

        return exception;
    }
}
