/*
 * Writes user interface control flags. The factory turns the flags and the setCommandFlagsToOne
 * choice into a command, which the injected processor runs and whose task is returned without
 * await. The command code and capability bit index are the factory's.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.SetControlFlagsV1a instead.")]
  public class UserInterfaceSetControlFlagsCommand : IUserInterfaceSetControlFlagsCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly IUserInterfaceSetControlFlagsCommandFactory _commandFactory;


    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public Task SetControlFlagsAsync(bool setCommandFlagsToOne, UserInterfaceGetSetControlFlags controlFlags)
    {
      // Any exception from CreateCommand is thrown synchronously, because the method is not async.
      var command = _commandFactory.CreateCommand(setCommandFlagsToOne, controlFlags);
      return _commandProcessor.ExecuteCommandAsync(command);
    }
  }
}
