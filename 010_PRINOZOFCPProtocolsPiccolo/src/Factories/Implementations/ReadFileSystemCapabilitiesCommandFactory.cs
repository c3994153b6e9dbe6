using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Collections.Generic;
using static System.FormattableString;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
   /// <summary>
   /// Gets the file system capabilities; i.e. the capabilities related to all file management carried out
   /// by the Programming Service.
   /// </summary>
   public class ReadFileSystemCapabilitiesCommandFactory : IReadFileSystemCapabilitiesCommandFactory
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
      /// <returns>An <see cref="IPiccoloCommand{T}"/> that reads the file system capabilities.  The set this command returns is a set of known capabilities in the
      /// File System capability table.</returns>
      public IPiccoloCommand<ISet<int>> CreateCommand()
      {
         // The request is the command code alone; the reply is a capability bitmap.
         byte[] formattedCommand = new[] { CommandCode };

         // The message is built in a lambda so formatting happens only when debug logging is on.
         _logger.Debug(() => Invariant($"Creating get application file system capabilities command: {formattedCommand.ToHexString(" ")}."));

         // The shared decoder turns the reply into a set of capability indices. False means no
         // team id is attached.
         return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming, formattedCommand, false);
      }

      /// <summary>
      /// The command code.
      /// </summary>
      public byte CommandCode { get; } = 0x21;

      /// <inheritdoc />
      public int CapabilityBitIndex { get; } = 0x01;

      /// <inheritdoc />
      public CapabilityType CapabilityType { get; } = CapabilityType.ApplicationFileSystem;
   }
}
