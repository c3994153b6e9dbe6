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
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Afs.GetFileAttributesV1 instead.
   /// <para>Reads an attributes of an image file in the device's firmware directory.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetFileAttributesV1 instead.")]
   public class ReadFileAttributesCommandFactory : IReadFileAttributesCommandFactory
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
      /// <returns>An <see cref="IPiccoloCommand{T}"/> that reads the attributes of an image file in the device's firmware directory.  The object this command returns
      /// is a <see cref="DeviceFileAttributes"/>.</returns>
      public IPiccoloCommand<DeviceFileAttributes> CreateCommand()
      {
         // The request is the command code alone; the reply describes a single image file.
         byte[] formattedCommand = new[] { CommandCode };

         _logger.Debug(() => Invariant($"Creating get file attributes command: {formattedCommand.ToHexString(" ")}."));

         return new ExtendedPacketizationPiccoloCommand<DeviceFileAttributes>(
            PiccoloServiceType.Programming,
            formattedCommand,
            true,
            DecodeResponse);
      }

      /// <summary>
      /// Decodes the response bytes that the aid generated to a GetFileAttributes command.
      /// </summary>
      /// <param name="responseFromAid">The entire segment of the message data passed by the ExtendedPacketizationProtocol for this response type.
      /// If AIP was remapped and this is an AIP response - begins at the AIP "payload length" field.
      /// Not otherwise.</param>
      /// <param name="remainingBytes">The bytes that remain in the protocol service message not decoded by this method.</param>
      /// <returns>The attributes of an image file in the device's firmware directory.</returns>
      public static DeviceFileAttributes DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
         var responseAsReadOnlyList = (IReadOnlyList<byte>)responseFromAid;
         // Here the length field is one byte, unlike the two-byte field in the directory reply.
         byte payloadLength = responseAsReadOnlyList[0];
         // Fields are read up to offset 15 of the payload, so a declared length under 16 (0x10) is
         // rejected before any field is read.
         if (payloadLength < 0x10)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
         }

         // The total counts the one-byte length field; a length of 0x21 means 34 bytes belong to
         // this reply.
         int expectedResponseTotalLength = payloadLength + 1;
         if (responseAsReadOnlyList.Count < expectedResponseTotalLength)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
         }

         // The skip uses the declared length, so trailing payload bytes not decoded below are
         // still stepped over here.
         remainingBytes = responseFromAid.Skip(expectedResponseTotalLength);

         var responseAfterLengthField = responseAsReadOnlyList.Skip(count: 1).ToList();
         //Note: The Device Access Protocol (DORMEREX-P-017), Version 16.1, p. 38, stated flash device ID occupied only one byte
         //but it is being set and read as two bytes in PRINOZO.
         int flashDeviceId = (ushort)responseAfterLengthField.GetShort(0, true);
         // Offsets below are counted within the payload, after the length byte.
         var imageType = (FileType)responseAfterLengthField[2];
         // The byte offset and length are 24-bit big-endian values, so each is at most 2^24 - 1
         // and always fits in an int.
         int byteOffset = (int)new[] { responseAfterLengthField[3], responseAfterLengthField[4], responseAfterLengthField[5] }.ToUIntBigEndian();
         int length = (int)new[] { responseAfterLengthField[6], responseAfterLengthField[7], responseAfterLengthField[8] }.ToUIntBigEndian();
         byte checksumAssignment = responseAfterLengthField[9];
         byte checksumType = responseAfterLengthField[10];
         // Byte 11 is skipped, and only major and minor are taken from bytes 12 and 13.
         var imageVersionNumber = new Version(responseAfterLengthField[12], responseAfterLengthField[13]);
         // The checksum is the last field read, at payload offsets 14 and 15.
         int checksum = (ushort)responseAfterLengthField.GetShort(14, true);
         //Note: Don't read the remaining 17 bytes at indices 17 - 33 (of responseAfterLengthField) because they
         //are not consumed by process flow in the caller, so they lead to an association error later when the command
         //is booting a stream device (the next command tries to read them).  Leave unconsumed at this point.

         return new DeviceFileAttributes(
            flashDeviceId,
            imageType,
            byteOffset,
            length,
            checksumAssignment,
            checksumType,
            imageVersionNumber,
            checksum);
      }

      /// <summary>
      /// Gets the command code.
      /// </summary>
      public byte CommandCode { get; } = 0x2C;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = 0x0C;
   }
}
