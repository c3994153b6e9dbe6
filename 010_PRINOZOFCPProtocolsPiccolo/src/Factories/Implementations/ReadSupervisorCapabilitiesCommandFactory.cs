using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using static System.FormattableString;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Obsolete: Use recipe PiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.
   /// <para>Gets the capabilities of the Supervisor.</para>
   /// </summary>
   [Obsolete("Use myPiccoloProtocol.Services.Supervisor.GetCapabilitiesV1 instead.")]
   public class ReadSupervisorCapabilitiesCommandFactory : IReadSupervisorCapabilitiesCommandFactory
   {
      /// <summary>
      /// Gets or sets the logger.
      /// </summary>
      [NeedsDependency]
      private readonly ICategorizedLogger _logger = null;

      /// <summary>
      /// Gets the type of <see cref="CapabilityType" /> this command returns the capabilities for.
      /// </summary>
      public CapabilityType CapabilityType { get; }

      /// <summary>
      /// Creates a command to be executed via <see cref="IPiccoloProtocol.ExecuteCommandAsync{TResponse}(IPiccoloCommand{TResponse}, int, System.Threading.CancellationToken, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommandAsync</see> or <see cref="IPiccoloProtocol.ExecuteCommand{TResponse}(IPiccoloCommand{TResponse}, int, int, TimeSpan?, TimeSpan?)">
      /// IPiccoloProtocol.ExecuteCommand</see>.
      /// </summary>
      /// <returns>An <see cref="IPiccoloCommand{T}"/> that reads the Supervisor capabilities.  The set this command returns is a set of known capabilities in the
      /// Supervisor capability table.</returns>
      public IPiccoloCommand<ISet<int>> CreateCommand()
      {
         // The request is the command code alone, sent to the Supervisor service rather than
         // Programming.
         byte[] formattedCommand = new[] { CommandCode };

         _logger.Debug(() => Invariant($"Creating get supervisor capabilities command: {formattedCommand.ToHexString(" ")}."));

         // The reply is decoded by the shared set-of-ints decoder, with no team id attached.
         return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Supervisor, formattedCommand, false);
      }

      /// <summary>
      /// The command code.
      /// </summary>
      public byte CommandCode { get; } = 0x01;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = 0x01;
   }
}
