using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// Class that can read the supported command codes of the device's file system
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetCapabilitiesV1 instead.")]
	public class ReadFileSystemCapabilitiesCommand : IReadFileSystemCapabilitiesCommand, IHasCommandCode, IHasCapabilityBit
	{
		/// <summary>
		/// Injected by the component framework; no constructor sets it.
		/// </summary>
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadFileSystemCapabilitiesCommandFactory _commandFactory;

		
#region IHasCommandCode, IHasCapabilityBit

		public Byte CommandCode
		{
			get { return _commandFactory.CommandCode; }
		}


		public Int32 CapabilityBitIndex
		{
			// Delegates to the factory so the capability bit matches the command it builds.
			get { return _commandFactory.CapabilityBitIndex; }
		}

#endregion // IHasCommandCode

		
		// Reads, from the device, the set of command codes supported by the device file system
		public async Task<ISet<Int32>> ReadSupportedCommandCodesAsync()
		{
			// This is a separate command from the device capabilities read; the set here covers
			// only file-system command codes.
			IPiccoloCommand<ISet<Int32>> command = _commandFactory.CreateCommand();
			
			// Not cached; every call queries the device.
			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}
	}
}
