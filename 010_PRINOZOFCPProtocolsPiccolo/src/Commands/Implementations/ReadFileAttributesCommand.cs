/*
 * Reads the attributes of the file currently selected on the device. One command from the injected
 * factory is run on the injected processor, and its DeviceFileAttributes result is returned as-is.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A command that is capable of reading the attributes about the currently selected file
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetFileAttributesV1 instead.")]
	public class ReadFileAttributesCommand : IReadFileAttributesCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadFileAttributesCommandFactory _commandFactory;

		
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

		
		/// <summary>
		/// Passes the processor's task straight through, so a throw from CreateCommand reaches the
		/// caller synchronously rather than through the task.
		/// </summary>
		public Task<DeviceFileAttributes> GetFileAttributesAsync()
		{
			IPiccoloCommand<DeviceFileAttributes> command = _commandFactory.CreateCommand();

			return _commandProcessor.ExecuteCommandAsync(command);
		}
	}
}
