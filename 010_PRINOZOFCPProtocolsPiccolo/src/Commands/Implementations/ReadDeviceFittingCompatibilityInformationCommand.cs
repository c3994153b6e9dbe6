using System;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
	// Command responsible for reading the fitting compatibility information
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetFittingCompatibilityV1 instead.")]
	public class ReadDeviceFittingCompatibilityInformationCommand : 
		FCP.Programmers.Connection.PerConnectionCache<FirmwareConfigurationVersion>, 
		IReadDeviceFittingCompatibilityInformationCommand, IHasCommandCode, IHasCapabilityBit, IFirmwareConfigurationCommand
	{
		/// <summary>
		/// Injected by the component framework; no constructor sets it.
		/// </summary>
		[NeedsDependency]
		private readonly IPiccoloCommandProcessor _commandProcessor;

		[NeedsDependency]
		private readonly IReadDeviceFittingCompatibilityInformationCommandFactory _commandFactory;


		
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

		
		// Reads information about the device fitting(s) and their compatibilities with the firmware fitting(s) on the device,
		// which are important for the creation of Activation(s) and the selection of Firmware Parameter Block(s).
		// If forceRead is set to true, it will bypass the cache and retrieve the data directly from the device
		public async Task<FirmwareConfigurationVersion> GetDeviceFittingCompatibilityInformationAsync(Boolean forceRead = false)
		{
			// Holding the lock for the whole read stops two callers from reading in parallel; the
			// second one gets the value the first one cached.
			using (await CacheLock.LockAsync().ConfigureAwait(false))
			{
				FirmwareConfigurationVersion cachedFirmwareConfigurationVersion;
				// On a cache hit the device is not contacted at all, even if it has been
				// reprogrammed since, unless forceRead is passed.
				if (!forceRead && TryGetCachedValue(out cachedFirmwareConfigurationVersion))
				{
					return cachedFirmwareConfigurationVersion;
				}

				IPiccoloCommand<FirmwareConfigurationVersion> command = _commandFactory.CreateCommand();

				FirmwareConfigurationVersion fittingCompatibilityInformation = await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);

				// Updated only after the read succeeds, so a failed forced read keeps the previous
				// cached value.
				CachedAidState = fittingCompatibilityInformation;
				return CachedAidState;
			}
		}

		public FirmwareConfigurationVersion GetFirmwareConfigurationVersion(Boolean forceRead = false)
		{
			// Blocks the calling thread until the read finishes; calling it from a thread the
			// read's continuation needs can deadlock.
			return GetDeviceFittingCompatibilityInformationAsync(forceRead).AwaitSynchronously();
		}

		public Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(Boolean forceRead = false)
		{
			// Same as the method above, but returns the task without blocking; it uses the same
			// cache and the same lock.
			return GetDeviceFittingCompatibilityInformationAsync(forceRead);
		}
	}
}
