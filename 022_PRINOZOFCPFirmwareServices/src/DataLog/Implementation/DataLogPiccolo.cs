/*
 * Drives a Piccolo device's data log. Clearing sends the protocol's ResetDataLogV1 reset and then
 * stores the current UTC time in a cleared-time parameter. Enabling and disabling write the System
 * DataLogEnable flag. Each parameter change goes through WriteValues and then CommitWritesAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.FirmwareServices.DataLog.Implementation
{
	/// <summary>
	/// This feature will attempt to read the data log from Piccolo
	/// </summary>
	public class DataLogPiccolo : IDataLog
	{
		private readonly IPiccoloProtocol _protocol;
		/// <summary>
		/// The constructor does not set this field. ClearAsync, EnableAsync and DisableAsync all
		/// dereference it with !, so it must be supplied before any of them is called.
		/// </summary>
		[NeedsDependency]
		private readonly IDigitalParameterAccess? _digitalParameterAccess;

		/// <summary>
		/// This group-qualified identifier is shared by EnableAsync and DisableAsync, which write
		/// true or false to it.
		/// </summary>
		private readonly ParameterIdentifier _parameterIdentifier =
			new ParameterIdentifier("System", "DataLogEnable");

		public DataLogPiccolo(IPiccoloProtocol protocol)
		{
			_protocol = protocol;
		}

		public async Task ClearAsync()
		{
			// Clear the log
			await _protocol.Services.Programming.Device.System.ResetDataLogV1.ResetDataLogAsync().ConfigureAwait(false);

			// Reset the cleared log parameter
			DigitalInstrumentValues nonDefaultParameters = new DigitalInstrumentValues(
				new Dictionary<ParameterIdentifier, object?>
				{
					[TeldeLia.Parameters.ManufacturerDataArea.Mda.DataLogClearedTime] = new DateTimeOffset(DateTime.UtcNow)
				});

			// The timestamp is written only after the reset task completes, so a failing reset
			// throws before any cleared time is recorded.
			_digitalParameterAccess!.WriteValues(nonDefaultParameters, MirroredParameterOption.Recommended);
			await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
		}

		public async Task EnableAsync()
		{
			DigitalInstrumentValues nonDefaultParameters = new DigitalInstrumentValues(
				new Dictionary<ParameterIdentifier, object?>
				{
					[_parameterIdentifier] = true
				});

			_digitalParameterAccess!.WriteValues(nonDefaultParameters, MirroredParameterOption.Recommended);
			await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
		}

		public async Task DisableAsync()
		{
			DigitalInstrumentValues nonDefaultParameters = new DigitalInstrumentValues(
				new Dictionary<ParameterIdentifier, object?>
				{
					[_parameterIdentifier] = false
				});

			_digitalParameterAccess!.WriteValues(nonDefaultParameters, MirroredParameterOption.Recommended);
			await _digitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
		}
	}
}
