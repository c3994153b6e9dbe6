using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the enumeration capabilities of the device - ie does the device support this value, this enum, etc
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetEnumCapabilitiesV1 instead.")]
	public class ReadDeviceEnumCapabilitiesCommand : IReadDeviceEnumCapabilitiesCommand, IHasCommandCode, IHasCapabilityBit
	{
		/// <summary>
		/// Injected by the component framework; no constructor sets it.
		/// </summary>
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceEnumCapabilitiesCommandFactory _commandFactory;

		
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


		// Reads the "enumeration capabilities" flagged for the specified enumeration
		public async Task<ISet<Int32>> ReadDeviceEnumCapabilitiesAsync(DeviceQueryableEnumerationDefinitionId enumerationDefinitionId)
		{
			// The enumeration id is passed to the factory, which puts it into the request, so each
			// id needs its own round trip.
			IPiccoloCommand<ISet<Int32>> command = _commandFactory.CreateCommand(enumerationDefinitionId);
			
			// Not cached, so repeated calls for the same id each query the device again.
			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}
	}
}
