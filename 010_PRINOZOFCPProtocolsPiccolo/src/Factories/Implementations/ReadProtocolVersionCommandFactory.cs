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
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Device.GetProtocolVersionV1 instead.
   /// <para>Reads the version of the FCP Common.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetProtocolVersionV1 instead.")]
   public class ReadProtocolVersionCommandFactory : IReadProtocolVersionCommandFactory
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
      /// <returns>An <see cref="IPiccoloCommand{T}"/> that reads the version of the FCP Common.  The object this command returns is a <see cref="Version"/>.</returns>
      public IPiccoloCommand<Version> CreateCommand()
      {
         // The request is the command code alone; no team id is sent with it.
         byte[] formattedCommand = new[] { CommandCode };

         _logger.Debug(() => Invariant($"Creating read protocol version command: {formattedCommand.ToHexString(" ")}."));

         return new ExtendedPacketizationPiccoloCommand<Version>(
            PiccoloServiceType.Programming,
            formattedCommand,
            false,
            DecodeResponse);
      }

      /// <summary>
      /// Decodes the response bytes that the aid generated to a GetProtocolVersion command.
      /// </summary>
      /// <param name="responseFromAid">The entire segment of the message data passed by the ExtendedPacketizationProtocol for this response type.
      /// If AIP was remapped and this is an AIP response - begins at the AIP "payload length" field.
      /// Not otherwise.</param>
      /// <param name="remainingBytes">The bytes that remain in the protocol service message not decoded by this method.</param>
      /// <returns>A Version object representing the firmware version of FCP Common.</returns>
      private Version DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
         var responseAsReadOnlyList = (IReadOnlyList<byte>)responseFromAid;
         // The same length byte decides which of the two version layouts follows.
         byte payloadLength = responseAsReadOnlyList[0];
         //firmware version can be expressed as major.minor (2 bytes) or major.minor.micro.build (4 bytes)
         if (payloadLength == 2)
         {
            // In this branch the Version is built from bytes 1 and 2, which follow the length
            // byte, and 3 bytes are consumed.
            remainingBytes = responseFromAid.Skip(3);
            //4-byte Version constructor param 0 can't be zero, so construct with just major and minor.
            return new Version(responseAsReadOnlyList[1], responseAsReadOnlyList[2]);
         }

         // Lengths of 0, 1 and 3 are rejected; any length of 4 or more is accepted.
         if (payloadLength < 4)
         {
            throw new InvalidOperationException(
               "The aid returned an unexpected length in response to a GetProtocolVersion command: " + responseAsReadOnlyList.ToHexString(" "));
         }

         // The total counts the length byte; a payload of 4 means 5 bytes belong to this reply.
         int expectedResponseTotalLength = payloadLength + 1;
         if (responseAsReadOnlyList.Count < expectedResponseTotalLength)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned insufficient data in response to a GetFirmwareVersion command: " + responseAsReadOnlyList.ToHexString(" "));
         }

         remainingBytes = responseFromAid.Skip(expectedResponseTotalLength);

         // Payload bytes past the fourth are skipped over but not decoded.
         return new Version(responseAsReadOnlyList[1], responseAsReadOnlyList[2], responseAsReadOnlyList[3], responseAsReadOnlyList[4]);
      }

      /// <summary>
      /// Gets the command code.
      /// </summary>
      public byte CommandCode { get; } = 0x03;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = 0x03;
   }
}
