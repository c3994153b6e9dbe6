/*
 * Reads the version of the device's active file system. It asks the injected factory for a command
 * and hands that command to the injected processor, returning the Version the processor yields.
 * CommandCode and CapabilityBitIndex are forwarded from the same factory, so they always describe
 * the command it builds.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// handles reading the version of a device's currently active file system

	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetVersionV1 instead.")]
	public class ReadApplicationFileSystemVersionCommand : IReadApplicationFileSystemVersionCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadApplicationFileSystemVersionCommandFactory _commandFactory;

		
#region IHasCommandCode, IHasCapabilityBit

		public Byte CommandCode
		{
			get { return _commandFactory.CommandCode; }
		}


		public Int32 CapabilityBitIndex
		{
			get { return _commandFactory.CapabilityBitIndex; }
		}

#endregion // IHasCommandCode

		
#region IReadApplicationFileSystemVersionCommand

		public async Task<Version> GetFileSystemVersionAsync()
		{
			IPiccoloCommand<Version> command = _commandFactory.CreateCommand();

			// ConfigureAwait(false) keeps the continuation off any captured synchronization
			// context, and exceptions from the processor come back through the awaited task.
			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}

#endregion
	}
}
