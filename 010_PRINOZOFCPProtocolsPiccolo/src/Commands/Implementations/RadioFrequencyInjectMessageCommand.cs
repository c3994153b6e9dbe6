/*
 * Injects a message by handing a from-radio flag, a message code and a payload to the injected
 * factory. The resulting command runs on the injected processor, and the factory also supplies the
 * command code and capability bit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.InjectMessageV1 instead.")]
  public class RadioFrequencyInjectMessageCommand : IRadioFrequencyInjectMessageCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly IRadioFrequencyInjectMessageCommandFactory _commandFactory;


    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public Task InjectMessageAsync(bool isFromRadio, int messageCode, IReadOnlyList<byte> messagePayload)
    {
      var command = _commandFactory.CreateCommand(isFromRadio, messageCode, messagePayload);
      // Returned without await, so a factory exception reaches the caller synchronously.
      return _commandProcessor.ExecuteCommandAsync(command);
    }
  }
}
