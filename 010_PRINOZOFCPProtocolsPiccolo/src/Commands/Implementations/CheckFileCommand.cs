/*
 * Reads a checksum for a byte range of a file. The injected factory builds the command from the
 * offset and length, and the injected command processor executes it to produce the ushort result.
 * The command code and capability bit index are read straight from the factory.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CheckFileV1 instead.")]
  public class CheckFileCommand : ICheckFileCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly ICheckFileCommandFactory _commandFactory;

    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public async Task<ushort> ReadChecksumAsync(int byteOffset, int length)
    {
      var command = _commandFactory.CreateCommand(byteOffset, length);
      return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
    }
  }
}
