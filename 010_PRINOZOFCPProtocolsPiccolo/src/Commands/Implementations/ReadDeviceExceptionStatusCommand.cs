/*
 * Holds the shared logic for reading the device's latest exception status, plus two thin
 * subclasses that differ only in the interface they expose and the factory they receive. Each
 * subclass constructor supplies the factory, while the processor is left to the NeedsDependency
 * attribute. A read builds one command from the factory and runs it on the processor. CommandCode
 * and CapabilityBitIndex are defined in the base class, but they satisfy the IHasCommandCode and
 * IHasCapabilityBit interfaces that only the subclasses declare.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// A class that can read the a device exception status

	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV1 instead.")]
	public abstract class ReadDeviceExceptionStatusCommandBase
	{
		[NeedsDependency]
		protected IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		protected IReadDeviceExceptionStatusCommandFactory _commandFactory;

		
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


		// Reads the status of, and details about, the most recently occurred exception on the device
		public async Task<DeviceExceptionStatus> ReadDeviceExceptionStatusAsync()
		{
			IPiccoloCommand<DeviceExceptionStatus> command = _commandFactory.CreateCommand();

			return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
		}
	}



	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV1 instead.")]
	public class ReadDeviceExceptionStatusCommandV1 : ReadDeviceExceptionStatusCommandBase, IReadDeviceExceptionStatusCommandV1, IHasCommandCode, IHasCapabilityBit
	{
		/// <summary>
		/// The factory given here determines the command code, capability bit and built command, so
		/// V1 and V2 behave the same except for what their factory produces.
		/// </summary>
		public ReadDeviceExceptionStatusCommandV1(IReadDeviceExceptionStatusCommandFactory commandFactory)
		{
			_commandFactory = commandFactory;
		}
	}


	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetExceptionV2 instead.")]
	public class ReadDeviceExceptionStatusCommandV2 : ReadDeviceExceptionStatusCommandBase, IReadDeviceExceptionStatusCommandV2, IHasCommandCode, IHasCapabilityBit
	{
		public ReadDeviceExceptionStatusCommandV2(IReadDeviceExceptionStatusCommandFactory commandFactory)
		{
			_commandFactory = commandFactory;
		}
	}
}
