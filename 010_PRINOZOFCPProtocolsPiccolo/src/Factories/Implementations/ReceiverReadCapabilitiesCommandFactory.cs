/*
 * Builds a command that asks the device's Receiver for its capability set. The class supplies only
 * identifiers: command code 1, command type Receiver, capability bit index 1 and capability type
 * Receiver. CreateCommand wraps the sub-command bytes that the DeviceSubCommandFactory base class
 * returns in a Programming-service command whose reply is decoded as a set of ints.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Obsolete: Use recipe PiccoloProtocol.Services.Programming.Device.Receiver.GetCapabilitiesV1 instead.
   /// <para>Gets the capabilities of the Receiver of the device.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Receiver.GetCapabilitiesV1 instead.")]
   public class ReceiverReadCapabilitiesCommandFactory : DeviceSubCommandFactory, IReceiverReadCapabilitiesCommandFactory
   {
      /// <inheritdoc />
      public CapabilityType CapabilityType => CapabilityType.Receiver;

      /// <inheritdoc />
      public override byte CommandCode => 1;

      /// <inheritdoc />
      protected override DeviceCommandType CommandType => DeviceCommandType.Receiver;

      /// <inheritdoc />
      public override int CapabilityBitIndex { get; } = 0x01;

      /// <inheritdoc />
      public IPiccoloCommand<ISet<int>> CreateCommand()
      {
         // The third argument is false here, as in the Receiver no-operation command, while the
         // Receiver control-flags command passes true.
         return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, GetSubCommandBytes(), false);
      }
   }
}
