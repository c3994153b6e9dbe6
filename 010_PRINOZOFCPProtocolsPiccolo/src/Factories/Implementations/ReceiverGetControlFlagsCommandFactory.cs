using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx.Synchronous;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Device.Receiver.GetControlFlagsV1a instead.
   /// <para>Gets the control flags on the Receiver of the device.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetControlFlagsV1a instead.")]
   public class ReceiverGetControlFlagsCommandFactory : DeviceSubCommandFactory, IReceiverGetControlFlagsCommandFactory
   {
      /// <summary>
      /// Gets the Command Code.
      /// </summary>
      public override byte CommandCode => 3;

      /// <inheritdoc />
      protected override DeviceCommandType CommandType => DeviceCommandType.Receiver;

      /// <inheritdoc />
      public override int CapabilityBitIndex { get; } = 3;

      /// <summary>
      /// Creates a command to be executed via <see cref="IPiccoloProtocol.ExecuteCommandAsync{TResponse}(IPiccoloCommand{TResponse}, int, System.Threading.CancellationToken, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommandAsync</see> or <see cref="IPiccoloProtocol.ExecuteCommand{TResponse}(IPiccoloCommand{TResponse}, int, int, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommand</see>.
      /// </summary>
      /// <returns>
      /// An <see cref="IPiccoloCommand{T}"/> which gets the control flags on the Receiver of the device.  The object this command returns
      /// is a <see cref="ReceiverControlFlags" />.
      /// </returns>
      public IPiccoloCommand<ReceiverControlFlags> CreateCommand()
      {
         // The sub-command bytes come from the base class, built from CommandType and CommandCode.
         return new ExtendedPacketizationPiccoloCommand<ReceiverControlFlags>(
            PiccoloServiceType.Programming,
            GetSubCommandBytes(),
            true,
            DecodeResponse);
      }

      /// <summary>
      /// Decodes the aid response bytes from a GetReceiverControlFlagsCommand, exclusive of any four-byte message framing.
      /// </summary>
      /// <param name="responseFromAid">The entire segment of the message data passed by the ExtendedPacketizationProtocol for this response type.
      /// If AIP was remapped and this is an AIP response - begins at the AIP "payload length" field.
      /// Not otherwise.</param>
      /// <param name="remainingBytes">The bytes that remain in the protocol service message not decoded by this method.</param>
      /// <returns>The control flags.</returns>
      private ReceiverControlFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
      {
         var responseAsReadOnlyList = (IReadOnlyList<byte>)responseFromAid;
         // The first byte is a one-byte payload length.
         byte payloadLength = responseAsReadOnlyList[0];
         // A zero length is rejected, but a length of 1 still passes even though two flag bytes
         // are read below.
         if (payloadLength < 0x01)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
         }

         // The total counts the length byte; a length of 2 means 3 bytes belong to this reply.
         int expectedResponseTotalLength = payloadLength + 1;
         if (responseAsReadOnlyList.Count < expectedResponseTotalLength)
         {
            throw new ArgumentOutOfRangeException(
               paramName: nameof(responseFromAid),
               message: "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
         }

         remainingBytes = responseFromAid.Skip(expectedResponseTotalLength);

         // The flags are a 16-bit value at offsets 1 and 2, cast directly to the enum.
         return (ReceiverControlFlags)responseAsReadOnlyList.GetUInt16(1, true);
      }
   }
}
