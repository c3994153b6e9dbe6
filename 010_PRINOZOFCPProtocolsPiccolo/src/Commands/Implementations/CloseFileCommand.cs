/*
 * Closes a file. The injected factory builds a command with no arguments, and the call awaits its
 * execution on the injected command processor. The command code and capability bit index this
 * class reports are those of the factory.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CloseFileV1 instead.")]
  public class CloseFileCommand : ICloseFileCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly ICloseFileCommandFactory _commandFactory;


    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public async Task CloseFileAsync()
    {
      var command = _commandFactory.CreateCommand();
      await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
    }
  }
}
