/*
 * Exposes a stored device backup as a read-only source of target-device parameter values. The
 * backup's keys define which parameters are available, reads return the backup's entries for the
 * requested identifiers, and no default values are offered.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate;
using JetBrains.Annotations;

namespace PRINOZO.Fitting.Services.ProductUpdate.Implementation
{
	public class DeviceBackupParameterValueSource : ITargetDeviceParameterValueSource
	{
		private readonly DigitalInstrumentValues _deviceBackup;

		public DeviceBackupParameterValueSource(DigitalInstrumentValues deviceBackup)
		{
			deviceBackup.ThrowIfNullOrEmpty(nameof(deviceBackup));
			_deviceBackup = deviceBackup;
		}

		#region Implementation of ITargetDeviceParameterValueSource

		public IEnumerable<ParameterIdentifier> AvailableParameters => _deviceBackup.Keys;


		public bool Contains(ParameterIdentifier parameter)
		{
			return _deviceBackup.Contains(parameter);
		}


		public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value)
		{
			value = default(T);
			// Always reports that no default exists, so callers get values only from the backup;
			// value is still set because an out parameter must be assigned.
			return false;
		}


		public Task<DigitalInstrumentValues> ReadValuesAsync(IEnumerable<ParameterIdentifier> parameterIdentifiers,
			bool verify = true, bool preferVolatileWhenAvailable = true)
		{
			// Answers from memory with an already completed task; verify and
			// preferVolatileWhenAvailable are ignored.
			return Task.FromResult(_deviceBackup.Intersect(parameterIdentifiers));
		}

		#endregion
	}
}
