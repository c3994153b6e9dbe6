using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the device status
	// Reads basic information about the e.g. various important electronic pins, etc
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetStatusV1 instead.")]
	public class ReadDeviceStatusCommand : IReadDeviceStatusCommand, IHasCommandCode, IHasCapabilityBit, ICanDecodeResponse<DeviceStatus>
	{
		/// <summary>
		/// Injected by the component framework; no constructor sets it.
		/// </summary>
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceStatusCommandFactory _commandFactory;

		
#region IHasCommandCode, IHasCapabilityBit

		public Byte CommandCode
		{
			get { return _commandFactory.CommandCode; }
		}


		public Int32 CapabilityBitIndex
		{
			get { return _commandFactory.CapabilityBitIndex; }
		}

		public DeviceStatus DecodeResponse(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes)
		{
			// Decoding goes to the factory, so a response decoded here is parsed exactly as a
			// response to a command this class sent.
			return _commandFactory.DecodeResponse(responseFromAid, out remainingBytes);
		}

#endregion // IHasCommandCode


		// Reads basic information about the e.g. various important electronic pins, etc
		public Task<DeviceStatus> ReadDeviceStatusAsync()
		{
			// Status can change at any time, so it is never cached.
			IPiccoloCommand<DeviceStatus> command = _commandFactory.CreateCommand();

			// The processor's task is returned directly without awaiting, so any fault is seen
			// only when the caller awaits it.
			return _commandProcessor.ExecuteCommandAsync(command);
		}
	}
}
