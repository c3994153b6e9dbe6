/*
 * Reads the device's file system directory as a map from Int32 keys to lists of FileType. The
 * injected factory builds one command and the injected processor runs it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the directory
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetDirectoryV1 instead.")]
	public class ReadDirectoryCommand : IReadDirectoryCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDirectoryCommandFactory _commandFactory;

		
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
		/// The processor's task is returned without await, so an exception from CreateCommand is
		/// thrown synchronously instead of appearing as a faulted task.
		/// </summary>
		public Task<Dictionary<Int32, List<FileType>>> ReadDirectoryAsync()
		{
			IPiccoloCommand<Dictionary<Int32, List<FileType>>> command = _commandFactory.CreateCommand();
			
			return _commandProcessor.ExecuteCommandAsync(command);
		}
	}
}
