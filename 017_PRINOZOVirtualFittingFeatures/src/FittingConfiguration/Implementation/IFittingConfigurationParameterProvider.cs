/*
 * Supplies the parameter identifiers behind the fitting configuration feature. They cover demo
 * unit, Scif, BLE feature enables, standby, test modes, reset, receiver change, formula conflict,
 * streaming-memory target match, read permission, best-fit changes and fitting progress. Lock
 * code, fitting time and the acoustic options prompt are plain values instead, and firmware update
 * status is a read-only bool.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation
{
	public interface IFittingConfigurationParameterProvider
	{
		ParameterIdentifier IsDemoUnitParameter { get; }

		ParameterIdentifier IsScifAllowedParameter { get; }

		ParameterIdentifier IsScifEnabledParameter { get; }

		ParameterIdentifier BleFeatureLea2EnableParameter { get; }

		ParameterIdentifier BleFeatureAshaEnableParameter { get; }

		ParameterIdentifier BleFeatureMfiEnableParameter { get; }

		ParameterIdentifier BleFeatureProgrammingOnlyEnableParameter { get; }

		ParameterIdentifier StandbyModeEnableParameter { get; }

		ParameterIdentifier BleFeatureMicEnableParameter { get; }

		ParameterIdentifier InUserTestModeParameter { get; }

		ParameterIdentifier IsAidInTestModeParameter { get; }

		/// <summary>
		/// Unlike its neighbours, this name lacks the Parameter suffix, but it still returns an
		/// identifier.
		/// </summary>
		ParameterIdentifier IsResetToFactorySettingsInProgress { get; }

		int HearingAidLockCode { get; set; }

		DateTimeOffset FittingTime { get; set; }

		ParameterIdentifier ReceiverChangeInProgressParameter { get; }

		bool IsFirmwareUpdateInProgress { get; }

		bool AcousticOptionsPromptOccurred { get; set; }

		ParameterIdentifier CheckForFittingFormulaConflict { get; }

		ParameterIdentifier TargetMatchAppliedToStreamingMemoryParameter { get; }

		ParameterIdentifier AllowedToBeReadByAnyZenrovioInspireParameter { get; }

		ParameterIdentifier IsChangedByBestFitProParameter { get; }

		ParameterIdentifier FittingProgressParameter { get; }
	}
}
