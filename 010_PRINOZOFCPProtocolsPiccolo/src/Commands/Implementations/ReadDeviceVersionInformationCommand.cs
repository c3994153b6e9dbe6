/*
 * Reads the device's version information in one exchange: the injected factory builds the command,
 * and the injected processor executes it and yields a VersionInformation. The result is not
 * cached, so every call reaches the device. Command code and capability bit are read from the
 * factory rather than stored here.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the "device version information"
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetVersionInfoV1 instead.")]
	public class ReadDeviceVersionInformationCommand : IReadDeviceVersionInformationCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceVersionInformationCommandFactory _commandFactory;

		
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

		
#region IReadDeviceVersionInformationCommand

		public async Task<VersionInformation> GetDeviceVersionAsync()
		{
			IPiccoloCommand<VersionInformation> command = _commandFactory.CreateCommand();
			
			// ConfigureAwait(false) avoids resuming on a captured synchronization context.
			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}

#endregion
	}
}
