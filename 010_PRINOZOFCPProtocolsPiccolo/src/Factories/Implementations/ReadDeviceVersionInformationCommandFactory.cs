namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using JetBrains.Annotations;


/// <summary>
/// The <see cref="ReadDeviceVersionInformationCommandFactory"/> class contains creates command objects
/// that represent the Read Device Version Information command.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetVersionInfoV1 instead.")]
public class ReadDeviceVersionInformationCommandFactory : IReadDeviceVersionInformationCommandFactory
{
    [NeedsDependency]
    [UsedImplicitly(ImplicitUseKindFlags.Access)]
#pragma warning disable CS0649 // Will be supplied by ComponentFramework
    private readonly ICategorizedLogger _logger;
#pragma warning restore CS0649 // Will be supplied by ComponentFramework

    /// <summary>
    /// Gets the command code for the command.
    /// </summary>
    public byte CommandCode => 4;

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public int CapabilityBitIndex => 4;

    /// <summary>
    /// Create command to ask the aid to return the version information of the peripheral
    /// currently controlled by the AID.
    /// </summary>
    /// <returns>The command.</returns>
    public IPiccoloCommand<VersionInformation> CreateCommand()
    {
        var formattedCommand = new byte[] { CommandCode };

        _logger.Debug(() => $"Creating read device version information command: {formattedCommand.ToHexString(" ")}.");

        return new ExtendedPacketizationPiccoloCommand<VersionInformation>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
    }

    private VersionInformation DecodeResponse(
        ArraySegment<byte> responseFromAid,
        out ArraySegment<byte> remainingBytes)
    {
        var asList = (IReadOnlyList<byte>)responseFromAid;
        // This is read before the count check, so an empty segment fails here rather than at the
        // check below.
        var responseLength = asList[0];

        if (asList.Count < 1)
        {
            throw new InvalidOperationException(
                $"Aid returned result of incorrect length: {asList.ToHexString(" ")}");
        }

        // The length byte counts the bytes after it. The fields below use indices 1 to 4, so a
        // length of at least 4 is needed for them.
        var totalPayloadLength = responseLength + 1;

        if (asList.Count < totalPayloadLength)
        {
            throw new ArgumentOutOfRangeException(
                nameof(responseFromAid),
                $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        remainingBytes = responseFromAid.Skip(totalPayloadLength);

        // The vendor id uses the two bytes after the length. The false flag selects the opposite
        // byte order to the big-endian reads elsewhere in this code.
        var vendorId = asList.GetUInt16(1, false);
        var protocolId = asList[3];

        // Bit 0 and bit 1 of byte 4 are two independent feature flags; the higher bits are
        // ignored.
        var feature1Set = (asList[4] & 0x01) != 0;
        var feature2Set = ((asList[4] >> 1) & 0x01) != 0;

        return new VersionInformation(
            vendorId,
            protocolId,
            feature1Set,
            feature2Set);
    }
}
