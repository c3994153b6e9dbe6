using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx.Synchronous;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Device.Receiver.NoOpV1 instead.
   /// <para>Sends a no-operation command to the Receiver of the device.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.NoOpV1 instead.")]
   public class ReceiverNoOperationCommandFactory : DeviceSubCommandFactory, IReceiverNoOperationCommandFactory
   {
      /// <inheritdoc />
      public override byte CommandCode { get; }

      /// <inheritdoc />
      protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Receiver;

      /// <inheritdoc />
      public override int CapabilityBitIndex { get; }

      /// <summary>
      /// Creates a command to be executed via <see cref="IPiccoloProtocol.ExecuteCommandAsync{TResponse}(IPiccoloCommand{TResponse}, int, System.Threading.CancellationToken, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommandAsync</see> or <see cref="IPiccoloProtocol.ExecuteCommand{TResponse}(IPiccoloCommand{TResponse}, int, int, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommand</see>.
      /// </summary>
      /// <returns>
      /// An <see cref="IPiccoloCommand{T}"/> which sends a no-operation command to the Receiver of the device.  The
      /// object this command returns is an <see cref="INullResponse" />.
      /// </returns>
      public IPiccoloCommand<INullResponse> CreateCommand()
      {
         // CommandCode and CapabilityBitIndex are never assigned in this class, so both keep the
         // default value of zero. The reply carries no data.
         return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, GetSubCommandBytes(), false);
      }
   }
}
