using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.FormattableString;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Afs.GetDirectoryV1 instead.
   /// <para>Reads the directory of a device's file system.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetDirectoryV1 instead.")]
   public class ReadDirectoryCommandFactory : IReadDirectoryCommandFactory
   {
      /// <summary>
      /// Gets or sets the logger.
      /// </summary>
      [NeedsDependency]
      private readonly ICategorizedLogger _logger = null;

      /// <summary>
      /// Creates a command to be executed via <see cref="IPiccoloProtocol.ExecuteCommandAsync{TResponse}(IPiccoloCommand{TResponse}, int, System.Threading.CancellationToken, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommandAsync</see> or <see cref="IPiccoloProtocol.ExecuteCommand{TResponse}(IPiccoloCommand{TResponse}, int, int, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommand</see>.
      /// </summary>
      /// <returns>
      /// An <see cref="IPiccoloCommand{T}"/> that retrieves the directory of the device's FileSystem.  The object this
      /// command returns is a <see cref="Dictionary{T, U}"/> of the file map index to a list of <see cref="FileType"/>
      /// for all active files with that map index.
      /// Note that although there should be only one file in the Active state in a given map index, it is possible (and
      /// often the default condition) that more than one file be in the Active state with the same file map index; therefore
      /// a List rather than a single value needed as the dictionary value.  For example, at CRA time a new file will be
      /// Active, but the old file is also Active (even though it will be deleted before the device resets).
      /// </returns>
      public IPiccoloCommand<Dictionary<int, List<FileType>>> CreateCommand()
      {
         // The request is the command code alone; the device's whole directory is returned, so no
         // arguments are needed.
         byte[] formattedCommand = new[] { CommandCode };

         // The message is built in a lambda so the hex string is only formatted when debug logging
         // is enabled.
         _logger.Debug(() => Invariant($"Creating get directory command: {formattedCommand.ToHexString(" ")}."));

         // The true flag is passed for this command, whereas the version and capability reads pass
         // false.
         return new ExtendedPacketizationPiccoloCommand<Dictionary<int, List<FileType>>>(
            PiccoloServiceType.Programming,
            formattedCommand,
            true,
            DecodeResponse);
      }

      /// <summary>
      /// Decodes the response bytes that the aid generated to a GetDirectory command.
      /// </summary>
      /// <param name="responseFromAid">The entire segment of the message data passed by the ExtendedPacketizationProtocol for this response type.
      /// If AIP was remapped and this is an AIP response - begins at the AIP "payload length" field.
      /// Not otherwise.</param>
      /// <param name="remainingBytes">The bytes that remain in the protocol service message not decoded by this method.</param>
      /// <returns>A dictionary of images for the device.</returns>
      private Dictionary<int, List<FileType>> DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
         var responseAsReadOnlyList = (IReadOnlyList<byte>)responseFromAid;
         // The first two bytes are the payload length, read big-endian.
         short payloadLength = responseAsReadOnlyList.GetShort(0, true);
         // A payload must hold at least the two-byte file count, so anything shorter cannot be a
         // directory reply.
         if (payloadLength < 2)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
         }

         // The total counts the two-byte length field itself; a payload length of 8 means 10 bytes
         // belong to this reply.
         int expectedResponseTotalLength = payloadLength + 2;
         if (responseAsReadOnlyList.Count < expectedResponseTotalLength)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
         }

         // Bytes after this reply are handed back so the caller can decode whatever follows in the
         // same service message.
         remainingBytes = responseFromAid.Skip(expectedResponseTotalLength);

         // Entries begin at offset 4, after the two length bytes and the two file count bytes.
         List<byte> responseAfterTeamId = responseAsReadOnlyList.Skip(count: 4).ToList();
         //Note: The Device Access Protocol (DORMEREX-P-017), Version 16.1, p. 37, stated flash device ID occupied only one byte
         //but it is being set and read as two bytes in PRINOZO.
         int fileCount = responseAsReadOnlyList.GetShort(2, true);
         // Each entry is three bytes: a two-byte map index and a one-byte file type. Seven
         // trailing bytes give two whole entries and a leftover byte.
         int entryCount = responseAfterTeamId.Count / 3;
         // Fewer whole entries than the declared count means the reply was cut short, so the
         // decode fails rather than reading past the data.
         if (entryCount < fileCount)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned insufficient data for all files. Expected number of files: " + fileCount + ", actual: " + entryCount);
         }

         // Only the first fileCount entries are read; any extra whole entries after them are
         // ignored.
         var directory = new Dictionary<int, List<FileType>>(fileCount);

         //  The directory consists of each file's map index, followed
         //  by a byte describing whether the file is Active or Obsolete.
         //  Repeat for all files.
         for (int index = 0; index < fileCount * 3; index += 3)
         {
            //Note: The calling code demands int data types.
            int mapIndex = (ushort)responseAfterTeamId.GetShort(index, true);

            // The third byte of each entry is cast straight to FileType, so values outside the
            // enum pass through unchecked.
            var fileType = (FileType)responseAfterTeamId[index + 2];

            // Several files can be Active under one map index, so duplicate indices are collected
            // into a list instead of overwriting.
            if (directory.ContainsKey(mapIndex))
            {
               directory[mapIndex].Add(fileType);
            }
            else
            {
               var files = new List<FileType> { fileType };
               directory.Add(mapIndex, files);
            }
         }

         // With a file count of zero the loop never runs and an empty dictionary is returned.
         return directory;
      }

      /// <summary>
      /// Gets the command code.
      /// </summary>
      public byte CommandCode { get; } = 0x29;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = 0x09;
   }
}
