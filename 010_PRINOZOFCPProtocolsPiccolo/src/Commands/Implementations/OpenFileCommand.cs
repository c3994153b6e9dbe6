/*
 * Opens a file by id, type and access mode through a command that the factory builds and the
 * injected processor runs.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
  [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.OpenFileV1 instead.")]
  public class OpenFileCommand : IOpenFileCommand, IHasCommandCode, IHasCapabilityBit
  {
    [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
    [NeedsDependency] private readonly IOpenFileCommandFactory _commandFactory;


    public byte CommandCode => _commandFactory.CommandCode;
    public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;


    public Task OpenFileAsync(int fileId, FileType fileType, FileAccessMode accessMode)
    {
      var command = _commandFactory.CreateCommand(fileId, fileType, accessMode);
      // The task is returned without await, so an exception from CreateCommand is thrown to the
      // caller directly rather than carried inside the task.
      return _commandProcessor.ExecuteCommandAsync(command);
    }
  }
}
