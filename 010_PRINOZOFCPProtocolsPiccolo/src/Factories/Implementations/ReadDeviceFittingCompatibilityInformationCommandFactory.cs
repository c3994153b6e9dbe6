namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using JetBrains.Annotations;


/// <summary>
/// The <see cref="ReadDeviceFittingCompatibilityInformationCommandFactory"/> class contains creates command objects
/// that represent the Read Device Fitting Compatibility Information command.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetFittingCompatibilityV1 instead.")]
public class ReadDeviceFittingCompatibilityInformationCommandFactory : IReadDeviceFittingCompatibilityInformationCommandFactory
{
    [NeedsDependency]
    [UsedImplicitly(ImplicitUseKindFlags.Access)]
#pragma warning disable CS0649
    private readonly ICategorizedLogger _logger;
#pragma warning restore CS0649

    /// <summary>
    /// Gets the command code for the command.
    /// </summary>
    public byte CommandCode => 6;

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public int CapabilityBitIndex => 6;

    /// <summary>
    /// Create command to ask the aid to return the fitting compatibility information of the peripheral
    /// currently controlled by the AID.
    /// </summary>
    /// <returns>The command.</returns>
    public IPiccoloCommand<FirmwareConfigurationVersion> CreateCommand()
    {
        var formattedCommand = new byte[1] { CommandCode };

        _logger.Debug(() => $"Creating read device fitting compatibility information command: {formattedCommand.ToHexString(" ")}.");

        return new ExtendedPacketizationPiccoloCommand<FirmwareConfigurationVersion>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
    }

    /// <summary>
    /// Two layouts are accepted: a bare 5-byte legacy reply, or a length-prefixed reply with five
    /// value bytes at indices 1 to 5.
    /// </summary>
    private FirmwareConfigurationVersion DecodeResponse(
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

        // With the length byte, a frame of length 5 spans 6 bytes.
        var totalPayloadLength = asList.Count == 5 ? 5 : responseLength + 1;

        if (asList.Count < totalPayloadLength)
        {
            throw new ArgumentOutOfRangeException(
                nameof(responseFromAid),
                $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        // For the 5-byte legacy reply, where the first byte is a value and not a length, all five
        // bytes are consumed.
        remainingBytes = responseFromAid.Skip(totalPayloadLength);

        // A reply of exactly 5 bytes is treated as the legacy form, with no length field, and is
        // read from index 0.
        if (asList.Count == 5)
        {
            // This is a legacy response - it's from an SM1 aid that does not have a response length field.
            // We can process what it gave us.
            var c1Value = asList[0];
            var c2Value = asList[1];
            var c3Value = asList[2];
            var c4Value = asList[3];
            var c5Value = asList[4];

            return new FirmwareConfigurationVersion(
                c1Value,
                c2Value,
                c3Value,
                c4Value,
                c5Value);
        }

        // The prefixed form needs at least five value bytes after the length byte.
        if ((asList.Count < 6)
            || responseLength < 5)
        {
            throw new InvalidOperationException(
                $"The aid returned an unexpected length in response to a GetFittingCompatibilityVersion command: {asList.ToHexString(" ")}");
        }

        var fcValue = asList[1];
        var tpValue = asList[2];
        var aptValue = asList[3];
        var pcnValue = asList[4];
        var tunValue = asList[5];

        return new FirmwareConfigurationVersion(
            fcValue,
            tpValue,
            aptValue,
            pcnValue,
            tunValue);
    }
}
