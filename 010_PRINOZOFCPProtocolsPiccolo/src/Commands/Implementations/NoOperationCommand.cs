/*
 * Sends a no-operation command. The injected factory builds it without arguments, the injected
 * command processor executes it, and the awaited call completes when execution does. The command
 * code and capability bit index come from the factory.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.NoOpV1 instead.")]
  public class NoOperationCommand : INoOperationCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly INoOperationCommandFactory _commandFactory;

    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public async Task RunNoOperationCommandAsync()
    {
      var command = _commandFactory.CreateCommand();
      await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
    }
  }
}
