/*
 * Reads the device firmware version and keeps it in the per-connection cache inherited from the
 * base class, so later calls are answered without another device round trip. The whole check, read
 * and store sequence runs under the base class's CacheLock.
 */
using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// Command responsible for retrieving the firmware version
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DevGetFirmwareVersionV1Command instead.")]
	public class ReadDeviceFirmwareVersionCommand : FCP.Programmers.Connection.PerConnectionCache<FirmwareVersion>, IFirmwareVersionCommand, IHasCommandCode, IHasCapabilityBit
	{
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceFirmwareVersionCommandFactory _commandFactory;


		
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

		
#region IFirmwareVersionCommand

		public async Task<FirmwareVersion> GetFirmwareVersionAsync(Boolean forceRead = false)
		{
			// Holding the lock across the device read means two concurrent first calls do not both
			// send the command: the second waits, then finds the cached value.
			using (await CacheLock.LockAsync().ConfigureAwait(false))
			{
				FirmwareVersion aidFirmwareVersion;
				// For calls with false, false, true: the first reads the device because the cache
				// is empty, the second returns the cached value, and the third reads again and
				// overwrites the cache.
				if (!forceRead && TryGetCachedValue(out aidFirmwareVersion))
				{
					return aidFirmwareVersion;
				}

				IPiccoloCommand<FirmwareVersion> command = _commandFactory.CreateCommand();
				
				FirmwareVersion firmwareVersion = await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
				
				CachedAidState = firmwareVersion;
				return CachedAidState;
			}
		}

#endregion
	}
}
