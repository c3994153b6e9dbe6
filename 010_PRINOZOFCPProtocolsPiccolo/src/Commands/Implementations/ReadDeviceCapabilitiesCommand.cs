using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the "device capabilities" from the device
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetCapabilitiesV1 instead.")]
	public class ReadDeviceCapabilitiesCommand : IReadDeviceCapabilitiesCommand, IHasCommandCode, IHasCapabilityBit
	{
		/// <summary>
		/// Injected by the component framework; no constructor sets it.
		/// </summary>
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceCapabilitiesCommandFactory _commandFactory;

		
#region IHasCommandCode, IHasCapabilityBit

		public Byte CommandCode
		{
			get { return _commandFactory.CommandCode; }
		}


		/// <summary>
		/// Delegates to the factory so the capability bit matches the command the factory builds.
		/// </summary>
		public Int32 CapabilityBitIndex
		{
			get { return _commandFactory.CapabilityBitIndex; }
		}

#endregion // IHasCommandCode

		
		// Reads, from the device, the set of command codes supported by the device
		public async Task<ISet<Int32>> ReadSupportedCommandCodesAsync()
		{
			// No caching here: every call sends a fresh request to the device.
			IPiccoloCommand<ISet<Int32>> command = _commandFactory.CreateCommand();
			
			// The returned set is whatever the processor decodes; this class neither copies nor
			// filters it.
			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}
	}
}
