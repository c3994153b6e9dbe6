/*
 * Gathers fitting-wide configuration. Fitting formula and side are adjustments, with a per-preset
 * formula lookup. It also covers wireless identities, Scif settings, BLE blocking, device
 * identity, test and lock settings, fitting time and progress, and status flags for reset,
 * firmware update and receiver change.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	/// <summary>
	/// Definition of the parameters used in the Fitting Configuration feature.
	/// </summary>
	public interface IFittingConfigurationFeature : IFeature
	{
		IAdjustment<FittingFormulaName> FittingFormula { get;}

		/// <summary>
		/// Looks up the formula by preset index, separately from the FittingFormula adjustment.
		/// </summary>
		FittingFormulaName GetFittingFormulaForPreset(int presetIndex);

		IAdjustment<HearingAidSide> Side { get; }

		IWirelessConfiguration WirelessConfiguration { get; }

		/// <summary>
		/// Nullable, so a caller can store null as well as true and false; IsScifAllowed and
		/// FirstTargetMatchAppliedToMemorySix work the same way.
		/// </summary>
		bool? IsDemoUnit { get; set; }

		Implementation.Enums.ScifCompatibility ScifCompatibility { get; }

		bool? IsScifAllowed { get; set; }

		IAdjustment<bool> IsScifEnabled { get; }

		IAdjustment<bool> IsPatientBleBlocked { get; }

		string SerialNumber { get; set; }

		bool InUserTestMode { get; set; }

		bool IsAidInTestMode { get; set; }

		int HearingAidLockCode { get; set; }

		System.DateTimeOffset FittingTime { get; set; }

		/// <summary>
		/// Read-only here, as is IsFirmwareUpdateInProgress; callers can observe these states but
		/// not set them.
		/// </summary>
		bool IsResetToFactorySettingsInProgress { get; }

		bool IsFirmwareUpdateInProgress { get; }

		bool IsChangedByBestFitPro { get; set; }

		bool ReceiverChangeInProgress { get; set; }

		bool AcousticOptionsPromptOccurred { get; set; }

		bool CheckForFittingFormulaConflict { get; set; }

		bool? FirstTargetMatchAppliedToMemorySix { get; set; }

		bool AllowedToBeReadByAnyZenrovioInspire { get; set; }

		string UniqueDeviceId { get; }

		FittingProgress FittingProgress { get; set;  }
	}
}
