/*
 * Reads the set of supported command codes. The factory builds the query, the injected processor
 * executes it, and the awaited result is a set of integers. The command code and capability bit
 * index reported here are the factory's.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.RadioFrequency;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetCapabilitiesV1 instead.")]
  public class ReadRadioFrequencyCapabilitiesCommand : IReadRadioFrequencyCapabilitiesCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly IReadRadioFrequencyCapabilitiesCommandFactory _commandFactory;


    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
    {
      var command = _commandFactory.CreateCommand();
      // ConfigureAwait(false) lets the continuation run without returning to the caller's
      // synchronization context.
      return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
    }
  }
}
