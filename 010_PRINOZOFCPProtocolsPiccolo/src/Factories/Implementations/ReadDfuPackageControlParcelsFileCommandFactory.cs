namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


/// <summary>
/// The <see cref="ReadDfuPackageControlParcelsFileCommandFactory"/> class contains creates command objects
/// that represent the Read DFU Package Control Parcels File command.
/// </summary>
[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadDfuPackageV1 instead.")]
public class ReadDfuPackageControlParcelsFileCommandFactory : IReadDfuPackageControlParcelsFileCommandFactory
{
    #region Fields

    private const byte CommandCodeByte = 0x27;
    /// <summary>
    /// This is the largest value that fits in 3 bytes (2^24 - 1), matching the 3-byte length field
    /// in both the request and the reply.
    /// </summary>
    private const int MaximumControlParcelRecordsLength = 16777215;
    private const int ControlParcelRecordByteLengthInFile = 18;

    private readonly ICategorizedLogger _logger;
    private readonly int _controlParcelFileRecordLength;
    /// <summary>
    /// This is the template request. Its last three bytes hold the read length, and all zeros there
    /// is the default sent by the parameterless overload.
    /// </summary>
    private static readonly byte[] FixedCommandBytes = { 0x27, 0x45, 0x45, 0x0D, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    #endregion

    /// <summary>
    /// Gets the command code for the command.
    /// </summary>
    public byte CommandCode => CommandCodeByte;

    /// <summary>
    /// Gets a value indicating which 'capability bit' for the AID needs to be one in order for an
    /// AID to support use this command.
    /// </summary>
    public int CapabilityBitIndex { get; } = AddressRange.GetBitCount(0x3, 0x4);

    /// <summary>
    /// Initializes a new instance of the <see cref="ReadDfuPackageControlParcelsFileCommandFactory"/> class.
    /// </summary>
    /// <param name="logger">The <see cref="ICategorizedLogger"/> to use. If <c>null</c>, a new logger will be created automatically.</param>
    /// <param name="controlParcelFileRecordLength">A non-default length of each individual control parcel record in the file, defaults to 18 if not set.</param>
    public ReadDfuPackageControlParcelsFileCommandFactory(
        ICategorizedLogger? logger = null,
        int? controlParcelFileRecordLength = ControlParcelRecordByteLengthInFile)
    {
        _logger = logger ?? ((Logger)Logger.Common()).BindCategory(nameof(ReadDfuPackageControlParcelsFileCommandFactory));
        // A null value falls back to 18. The range check allows 0, and a value of 0 would make the
        // division in CreateCommand(int) throw.
        _controlParcelFileRecordLength = controlParcelFileRecordLength.HasValue
            ? controlParcelFileRecordLength.Value.ThrowIfOutOfBounds(nameof(controlParcelFileRecordLength), 0, MaximumControlParcelRecordsLength)
            : ControlParcelRecordByteLengthInFile;
    }

    /// <summary>
    /// Create command to ask the aid to return the AFS Read DFU Package (Control Parcels File) command.
    /// </summary>
    /// <returns>
    /// The command.
    /// </returns>
    public IPiccoloCommand<byte[]> CreateCommand()
    {
        _logger.Debug(() => $"Creating AfsReadDfuPackage command: {FixedCommandBytes.ToHexString(" ")}.");

        return new ExtendedPacketizationPiccoloCommand<byte[]>(
            PiccoloServiceType.Aft,
            FixedCommandBytes,
            false,
            DecodeResponseOfRawFileBytes);
    }

    /// <summary>
    /// Create command to ask the aid to return the AFS Read DFU Package (Control Parcels File) command with the specified number of control parcels to read.
    /// </summary>
    /// <param name="numberOfControlParcelsToRead">The number of control parcels which should be read from the file. The command will then
    /// read <c>numberOfControlParcelsToRead * __controlParcelFileRecordLength__</c> bytes.
    /// </param>
    /// <returns>
    /// The command.
    /// </returns>
    public IPiccoloCommand<byte[]> CreateCommand(int numberOfControlParcelsToRead)
    {
        // The upper bound keeps count * record length within the 3-byte maximum. For example, with
        // 18-byte records the limit is 932067 parcels.
        numberOfControlParcelsToRead.ThrowIfOutOfBounds(nameof(numberOfControlParcelsToRead), 0, MaximumControlParcelRecordsLength / _controlParcelFileRecordLength);

        // The shared static template is only cloned when bytes are changed, so it is never
        // modified.
        var commandBytes = FixedCommandBytes;
        var totalLengthToRead = _controlParcelFileRecordLength * numberOfControlParcelsToRead;

        if (totalLengthToRead > 0)
        {
            /*
             * Encode length of data to read as a 3-byte integer into bytes 8, 9, and 10 of the command.
             */
            var lengthAsBytes = totalLengthToRead.ToBigEndianBytes(4);
            commandBytes = FixedCommandBytes.QuickClone();
            Array.Copy(lengthAsBytes, 1, commandBytes, commandBytes.Length - 3, 3);
        }
        else
        {
            _logger.Warn("The command AfsReadDfuPackage has been instructed to read zero bytes of the DFU package file.");
        }

        _logger.Debug(() => $"Creating AfsReadDfuPackage command: {commandBytes.ToHexString(" ")}.");
        return new ExtendedPacketizationPiccoloCommand<byte[]>(
            PiccoloServiceType.Aft,
            commandBytes,
            false,
            DecodeResponseOfRawFileBytes);
    }

    /// <summary>
    /// The reply is a 3-byte big-endian length followed by that many raw file bytes, with no
    /// checking of their content.
    /// </summary>
    private static byte[] DecodeResponseOfRawFileBytes(
        ArraySegment<byte> responseFromAid,
        out ArraySegment<byte> remainingBytes)
    {
        /* 3.3 / 3.4: Conditional info bytes in RETURN_RESULT_DATA, containing: Byte 0-2: Length of the None-ACSII Package Parcels File */

        if (responseFromAid.Count < 3)
        {
            throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Not enough response payload bytes to determine a response length.");
        }

        // This reads from the underlying array at the segment offset, so it does not matter where
        // the segment sits within the buffer.
        var responseLength = ConvertBytesToInt(responseFromAid.Array, responseFromAid.Offset, 3, true);
        // The length is compared with the bytes left after the 3-byte header, so a short reply
        // throws instead of copying past the data.
        if (responseLength > responseFromAid.Count - 3)
        {
            throw new ArgumentOutOfRangeException(
                nameof(responseFromAid),
                $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
        }

        var result = new byte[responseLength];

        Array.Copy(responseFromAid.Array, responseFromAid.Offset + 3, result, 0, responseLength);
        // The remainder starts after the header and the payload.
        remainingBytes = responseFromAid.Skip(responseLength + 3);
        return result;
    }

    /// <summary>
    /// This packs `length` bytes into an int. Lengths over 4 would shift bits out, and a length of
    /// 4 with a high top byte gives a negative value.
    /// </summary>
    private static int ConvertBytesToInt(
        IReadOnlyList<byte> array,
        int byteIndex,
        int length,
        bool isBigEndian)
    {
        int value = 0;
        int stopIndex = byteIndex + length;

        if (isBigEndian)
        {
            for (int index = byteIndex; index < stopIndex; ++index)
            {
                // In big-endian order the first byte is most significant. For example, 01 02 03
                // gives 0x010203, which is 66051.
                value |= array[index] << (((stopIndex - index) - 1) * 8);
            }
        }
        else
        {
            int shift = length - 1;
            for (int index = stopIndex - 1; index >= byteIndex; --index)
            {
                value |= array[index] << (shift * 8);
                --shift;
            }
        }

        return value;
    }
}
