namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using JetBrains.Annotations;


/// <summary>
/// The <see cref="ReadDeviceFirmwareVersionCommandFactory"/> class contains creates command objects
/// that represent the Read Device Firmware Version command.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DevGetFirmwareVersionV1Command instead.")]
public class ReadDeviceFirmwareVersionCommandFactory : IReadDeviceFirmwareVersionCommandFactory
{
    [NeedsDependency]
    [UsedImplicitly(ImplicitUseKindFlags.Access)]
#pragma warning disable CS0649 // Will be supplied by ComponentFramework
    private readonly ICategorizedLogger _logger;
#pragma warning restore CS0649 // Will be supplied by ComponentFramework

    /// <summary>
    /// Gets the command code for the command.
    /// </summary>
    public byte CommandCode => 5;

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public int CapabilityBitIndex => 5;

    /// <summary>
    /// Create command to ask the aid to return the firmware version of the peripheral
    /// currently controlled by the AID.
    /// </summary>
    /// <returns>The command.</returns>
    public IPiccoloCommand<FirmwareVersion> CreateCommand()
    {
        // The request is the single command-code byte with no parameters.
        var formattedCommand = new byte[1] { CommandCode };

        _logger.Debug(() => $"Creating read device firmware version information command: {formattedCommand.ToHexString(" ")}.");

        return new ExtendedPacketizationPiccoloCommand<FirmwareVersion>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
    }

    /// <summary>
    /// This reply has no length prefix; it is a fixed 6 bytes, with four single-byte version parts
    /// followed by a 16-bit build number.
    /// </summary>
    private FirmwareVersion DecodeResponse(
        ArraySegment<byte> responseFromAid,
        out ArraySegment<byte> remainingBytes)
    {
        var asList = (IReadOnlyList<byte>)responseFromAid;

        // Fewer than 6 bytes cannot hold the 4 parts plus the 2-byte build, so the reply is
        // rejected before anything is indexed.
        if (asList.Count < 6)
        {
            throw new InvalidOperationException(
                $"The aid returned insufficient data in response to a GetFirmwareVersion command: {responseFromAid.ToHexString(" ")}");
        }

        var fvObj = new FirmwareVersion(
            asList[0],
            asList[1],
            asList[2],
            asList[3],
            asList.GetUInt16(4, true));

        // Exactly 6 bytes are used, and anything after them is handed back as the remainder.
        remainingBytes = responseFromAid.Skip(6);

        return fvObj;
    }
}
