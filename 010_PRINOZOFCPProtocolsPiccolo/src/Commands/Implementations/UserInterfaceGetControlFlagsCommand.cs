/*
 * Reads the user interface control flags. A command with no arguments, built by the factory, runs
 * on the injected processor, and its task is returned with the flags value as its result. The
 * command code and capability bit index are passed through from the factory.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlFlagsV1 instead.")]
  public class UserInterfaceGetControlFlagsCommand : IUserInterfaceGetControlFlagsCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly IUserInterfaceGetControlFlagsCommandFactory _commandFactory;


    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public Task<UserInterfaceGetSetControlFlags> GetControlFlagsAsync()
    {
      var command = _commandFactory.CreateCommand();
      // Not awaited here, so any exception from building the command is thrown synchronously.
      return _commandProcessor.ExecuteCommandAsync(command);
    }
  }
}
