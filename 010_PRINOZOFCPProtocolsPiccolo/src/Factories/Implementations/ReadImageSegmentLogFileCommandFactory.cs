using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Generic;
using static System.FormattableString;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Afs.ReadImageSegmentLogV1 instead.
   /// <para>Reads an explicit image segment log from the device.  In real world, reads an "image segment log" file named "HIS".</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadImageSegmentLogV1 instead.")]
   public class ReadImageSegmentLogFileCommandFactory : IReadImageSegmentLogFileCommandFactory
   {
      /// <summary>
      /// This is written in decimal (0x32), unlike the hex command codes in the other factories.
      /// </summary>
      private const byte CommandCodeByte = 50;

      //Fixed length command, has no payload: [50], [0x49, 0x53, 0x09, 0x00, 0x00, 0x00, 0x00, 0x00].
      //There appears to be no way to interpret the payload bytes - they are a fixed sequence.
      private static readonly byte[] FixedCommandBytes = new byte[] { CommandCodeByte, 0x49, 0x53, 0x09, 0x00, 0x00, 0x00, 0x00, 0x00 };

      /// <summary>
      /// Only the major part of this version is compared when decoding.
      /// </summary>
      private static readonly Version KnownSupportedVersion = new Version(0x01,0x00);

      /// <summary>
      /// A record must have at least 18 bytes: four 4-byte fields, then the image id at offset 17.
      /// </summary>
      private const int KnownImageSegmentRecordLength = 18;



      /// <summary>
      /// The logger is taken through the constructor here, not through dependency injection as in
      /// the other factories.
      /// </summary>
      private readonly ICategorizedLogger _logger;

      /// <inheritdoc />
      public byte CommandCode => CommandCodeByte;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = AddressRange.GetBitCount(3, 3);

      /// <summary>
      /// Initializes a new instance of the <see cref="ReadImageSegmentLogFileCommandFactory"/> class.
      /// </summary>
      /// <param name="logger">Logger for this command factory.</param>
      public ReadImageSegmentLogFileCommandFactory(ICategorizedLogger logger = null)
      {
         // The fallback logger is bound under a category name that differs from this class's name.
         _logger = logger ?? ((Logger)Logger.Common()).BindCategory("ReadDfuPackageControlParcelsFileCommandFactory");
      }

      /// <summary>
      /// Creates a command to be executed via <see cref="IPiccoloProtocol.ExecuteCommandAsync{TResponse}(IPiccoloCommand{TResponse}, int, System.Threading.CancellationToken, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommandAsync</see> or <see cref="IPiccoloProtocol.ExecuteCommand{TResponse}(IPiccoloCommand{TResponse}, int, int, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommand</see>.
      /// </summary>
      /// <returns>An <see cref="IPiccoloCommand{T}"/> that Reads an image segment log from the device.  In the real world, this reads a file named "HIS".</returns>
      public IPiccoloCommand<IReadOnlyCollection<ImageSegmentLogFileRecord>> CreateCommand()
      {
         // The command bytes are a static array shared by every command this factory creates.
         _logger.Debug(() => Invariant($"Creating AfsReadImageSegmentLog command: {FixedCommandBytes.ToHexString(" ")}."));

         // Named arguments make clear that no programming lock is required for this request.
         return new ExtendedPacketizationPiccoloCommand<IReadOnlyCollection<ImageSegmentLogFileRecord>>(
            PiccoloServiceType.Programming,
            FixedCommandBytes,
            isProgrammingLockRequired: false,
            responseDecodingFunc: DecodeImageSegmentLogFileRecords);
      }

      /// <summary>
      /// Decodes the <see cref="PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand{T}"/>
      /// response that the aid generated for this command.
      /// </summary>
      /// <param name="responseFromAid">The entire segment of the message data passed by the
      /// <see cref="PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand{T}"/> for this response type.
      /// If AIP was remapped and this is an AIP response - begins at the AIP "payload length" field.
      /// Not otherwise.</param>
      /// <param name="remainingBytes">The bytes that remain in the
      /// <see cref="PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand{T}"/> response not decoded by this method.</param>
      /// <returns>The records found in the image segment log file.</returns>
      public IReadOnlyCollection<ImageSegmentLogFileRecord> DecodeImageSegmentLogFileRecords(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
         // Six bytes are the smallest possible reply: the record count, the record length and the
         // file version, with no records.
         if (responseFromAid.Count < 6)
            throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Not enough response payload bytes to form the smallest possible response to command AfsReadImageSegmentLog.");

         // The count and the record length are both unsigned 16-bit fields.
         int numberImageSegmentRecords = responseFromAid.GetUInt16(0, true);
         int imageSegmentRecordLength = responseFromAid.GetUInt16(2, true);

         // The version bytes are read straight from the underlying array, so the segment offset
         // has to be added.
         byte fileVersionMajor = responseFromAid.Array[responseFromAid.Offset + 4];
         byte fileVersionMinor = responseFromAid.Array[responseFromAid.Offset + 5];
         Version fileVersion = new Version(fileVersionMajor, fileVersionMinor);

         //First six bytes are the header; currently numberImageSegmentRecords, imageSegmentRecordLength and version.
         int recordBytes = numberImageSegmentRecords * imageSegmentRecordLength;
         // The count times the record length must fit after the header; 3 records of 18 bytes need
         // 54 bytes beyond the 6 header bytes.
         if (responseFromAid.Count - 6 < recordBytes)
         {
            _logger.Error($"Received insufficient bytes to read {numberImageSegmentRecords} image segment records of size {imageSegmentRecordLength} bytes each. File version: {fileVersion}");
            throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Expected {recordBytes + 6} bytes in response to command AfsReadImageSegmentLog, but only received {responseFromAid.Count} bytes.");
         }

         // Records that are too short are logged, and rejected when any are present. If the records
         // are at least 18 bytes, a newer major version with a different record length only
         // produces a warning.
         if (imageSegmentRecordLength < KnownImageSegmentRecordLength)
         {
            _logger.Error($"Cannot decode image segment records with a length of {imageSegmentRecordLength}, expected records of at least length {KnownImageSegmentRecordLength}.");
            if (numberImageSegmentRecords > 0)
               throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Cannot decode image segment records with a length of {imageSegmentRecordLength}, expected records of at least length {KnownImageSegmentRecordLength}.");
         }
         else if (fileVersion.Major > KnownSupportedVersion.Major && imageSegmentRecordLength != KnownImageSegmentRecordLength)
         {
            _logger.Warn($"The major version of the image segment log file {fileVersion} is greater than the known supported version of PRINOZO {KnownSupportedVersion}, "
                       + $"and the length of the records is {imageSegmentRecordLength} versus the known record size {KnownImageSegmentRecordLength}. "
                       + "There may be additional fields added, or reserved fields defined, that this version of PRINOZO is unaware of.");
         }

         // The remaining bytes are set before the early return so the caller can always move past
         // the whole log.
         remainingBytes = responseFromAid.Skip(recordBytes + 6);

         // A zero count or a zero record length returns an empty collection. This also keeps a
         // zero step out of the loop.
         if (recordBytes == 0)
            return new ImageSegmentLogFileRecord[] { };

         var result = new List<ImageSegmentLogFileRecord>(numberImageSegmentRecords);

         int responseOffset = 6;
         // The loop steps by the reported record length, so longer records from newer versions are
         // skipped past. Only the first 18 bytes of each record are read.
         for (int i = responseOffset; i < responseOffset + recordBytes; i += imageSegmentRecordLength)
         {
            // Fields are unsigned 32-bit values cast to int, so values above int.MaxValue become
            // negative.
            int destination = (int)responseFromAid.GetUInt32(i, true);
            uint checksum = responseFromAid.GetUInt32(i + 4, true);
            int numBytes = (int)responseFromAid.GetUInt32(i + 8, true);
            int sourceWithinImage = (int)responseFromAid.GetUInt32(i + 12, true);
            // Bytes 16 of each record is skipped; the image id is taken from offset 17.
            MemoryTargetIdsV1 imageId = (MemoryTargetIdsV1)responseFromAid.Array[responseFromAid.Offset + i + 17];
            result.Add(
               new ImageSegmentLogFileRecord(
                  destination,
                  checksum,
                  numBytes,
                  sourceWithinImage,
                  imageId));
         }
         return result;
      }
   }
}
