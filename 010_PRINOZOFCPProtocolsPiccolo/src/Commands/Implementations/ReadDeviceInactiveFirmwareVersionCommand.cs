/*
 * Reads the version of the device's inactive firmware, using one command built by the injected
 * factory and executed by the injected processor. Unlike the firmware version read above, nothing
 * is cached here, so every call goes to the device. CommandCode and CapabilityBitIndex come from
 * the factory, which keeps them in step with the command it builds.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// Command responsible for retrieving the inactive firmware version
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetInactiveFirmwareVersionV1 instead.")]
	public class ReadDeviceInactiveFirmwareVersionCommand : IReadDeviceInactiveFirmwareVersionCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceInactiveFirmwareVersionCommandFactory _commandFactory;


		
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

		
#region IReadDeviceInactiveFirmwareVersionCommand

		// Reads the firmware version of the inactive firmware on the device
		public async Task<FirmwareVersion> ReadInactiveFirmwareVersionAsync()
		{
			IPiccoloCommand<FirmwareVersion> command = _commandFactory.CreateCommand();

			// Awaited with ConfigureAwait(false), so processor failures surface through the
			// returned task without resuming on the caller's context.
			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}
		
#endregion
	}
}
