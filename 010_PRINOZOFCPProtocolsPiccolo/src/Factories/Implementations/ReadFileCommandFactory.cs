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
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Afs.ReadFileV1 instead.
   /// <para>Reads a section of an image file in the device file system.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.ReadFileV1 instead.")]
   public class ReadFileCommandFactory : IReadFileCommandFactory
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
      /// <param name="byteOffset">The byte offset relative to beginning of the image file to start reading.</param>
      /// <param name="length">The number of bytes to read. Min 1, Max 2^24.</param>
      /// <returns>An <see cref="IPiccoloCommand{T}"/> that Reads a section of an image file in the device file system.  The section may be as small as one
      /// byte, or as large as fits in program memory (actual result will depend on hardware and system config). The object this command returns
      /// is a byte[] of length that was passed into this command.</returns>
      /// <exception cref="ArgumentOutOfRangeException"><paramref name="length"/> exceeds the allowable range.</exception>
      public IPiccoloCommand<byte[]> CreateCommand(int byteOffset, int length)
      {
         // Both values go on the wire as 3 bytes, so the offset must lie within 0 to 2^24 - 1.
         IntExtensions.ThrowIfOutOfBounds(byteOffset, nameof(byteOffset), 0, (int)MathExtensions.RaiseTwoToPower(3 * 8) - 1);
         // A length of 2^24 is accepted here even though it needs 25 bits; its 24-bit encoding
         // depends on To24BitBigEndianInt.
         IntExtensions.ThrowIfOutOfBounds(length, nameof(length), 1, (int)MathExtensions.RaiseTwoToPower(3 * 8));

         // The capacity of 6 is the command code plus two 3-byte fields.
         var formattedCommand = new List<byte>(6);
         formattedCommand.Add(CommandCode);
         // The length is written before the offset; reversing the order would make the device read
         // the wrong section.
         formattedCommand.AddRange(length.To24BitBigEndianInt());
         formattedCommand.AddRange(byteOffset.To24BitBigEndianInt());

         _logger.Debug(() => Invariant($"Creating read file command: {formattedCommand.ToHexString(" ")}."));

         // The decoder is built per command because it must know how many bytes were requested.
         return new ExtendedPacketizationPiccoloCommand<byte[]>(
            PiccoloServiceType.Programming,
            formattedCommand,
            true,
            CreateResponseDecoder(length));
      }

      /// <summary>
      /// Creates a response decoder for this command.  The response carries the requested number of bytes of the file.
      /// </summary>
      /// <param name="responseLength">The number of bytes expected in the response.</param>
      /// <returns>A decoder that reads the requested bytes from the response.</returns>
      private static ExtendedPacketizationPiccoloCommand<byte[]>.ResponseDecoder CreateResponseDecoder(int responseLength)
      {
         // The local function captures only the int length, so the returned delegate keeps no
         // large objects alive.
         return DecodeResponse;

         //Note: Response decoder must not close over anything overlarge in memory.  Nor anything containing a fair chunk of memory, as this factory may live forever.
         byte[] DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
         {
            var responseAsIRL = (IReadOnlyList<byte>)responseFromAid;
            //Bounds should match aid's bounds; aid already checks this, but better to assert here and throw immediately than leak some garbage elsewhere.
            if (responseAsIRL.Count < responseLength)
               throw new InvalidOperationException("Aid returned result of incorrect length: " + responseAsIRL.ToHexString(" "));
            // Exactly responseLength bytes are taken; anything after them is passed on to be
            // decoded as the next reply.
            remainingBytes = responseFromAid.Skip(responseLength);
            // The bytes are copied out so the result does not share the protocol's receive buffer.
            byte[] result = new byte[responseLength];
            for (int i = 0; i < responseLength; i++)
               result[i] = responseAsIRL[i];
            return result;
         }

      }

      /// <summary>
      /// Gets the command code.
      /// </summary>
      public byte CommandCode { get; } = 0x2E;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = 0x0E;
   }
}
