namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using JetBrains.Annotations;


/// <summary>
/// The <see cref="ReadDeviceInactiveFirmwareVersionCommandFactory"/> class contains creates command objects
/// that represent the Read Device Inactive Firmware Version command.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetInactiveFirmwareVersionV1 instead.")]
public class ReadDeviceInactiveFirmwareVersionCommandFactory : IReadDeviceInactiveFirmwareVersionCommandFactory
{
    /// <summary>
    /// Gets the command code for the command.
    /// </summary>
    public byte CommandCode => 0x0B;

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public int CapabilityBitIndex => 0x09;

    /// <summary>
    /// Create command to ask the aid to return the inactive firmware version of the peripheral
    /// currently controlled by the AID.
    /// </summary>
    /// <returns>The command.</returns>
    public IPiccoloCommand<FirmwareVersion> CreateCommand()
    {
        var formattedCommand = new byte[1] { CommandCode };

        return new ExtendedPacketizationPiccoloCommand<FirmwareVersion>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
    }

    private FirmwareVersion DecodeResponse(
        ArraySegment<byte> responseFromAid,
        out ArraySegment<byte> remainingBytes)
    {
        // A fixed 6-byte reply with no length prefix, the same layout as the active firmware
        // version reply.
        var asList = (IReadOnlyList<byte>)responseFromAid;

        if (asList.Count < 6)
        {
            throw new ArgumentOutOfRangeException(
                $"The aid returned insufficient data in response to a ReadDeviceInactiveFirmwareVersion command: {responseFromAid.ToHexString(" ")}");
        }

        remainingBytes = responseFromAid.Skip(6);

        // A reply of all zero bytes means there is no inactive firmware, so null is returned
        // instead of a version of 0.0.0.0.0.
        var cumulativeValue = asList.Take(6).Sum(x => Convert.ToInt32(x));

        if (cumulativeValue == 0)
        {
            return null;
        }

        // The build number is big-endian. For example, bytes 0x01 0x02 give 258.
        var build = (asList[4] << 8) | asList[5];

        return new FirmwareVersion(
            asList[0],
            asList[1],
            asList[2],
            asList[3],
            build);
    }
}
