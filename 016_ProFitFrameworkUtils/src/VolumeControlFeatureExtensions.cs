using System;
using System.Globalization;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFitStringEnums;

namespace ProFit.Framework.Utils
{
    /// <summary>
    /// Extensions to allow retrieval of locale <see cref="string"/> values for <see cref="IVolumeControlFeature"/> objects.
    /// </summary>
    public static class VolumeControlFeatureExtensions
	{
		/// <summary>
		/// A <see cref="string"/> representing the range of supported volume values (taking into account advanced settings, etc.).
		/// </summary>
		/// <param name="volumeControlFeature">The <see cref="IVolumeControlFeature"/> estimate the range for.</param>
		/// <param name="rangeFormat">A <see cref="ProFitStringKeys"/> value containing the ranged format; should have two format placeholders ({0} and {1}) for minimum and maximum.</param>
		/// <param name="reserveGainPositionOverride">A potential temporary override for the "reserve gain position." Defaults to using the currently set position.</param>
		/// <param name="attenuationLimitPositionOverride">A potential temporary override for the "attenuation limit position." Defaults to using the currently set position.</param>
		/// <param name="normalized">True if English text should be returned, false for the current locale.</param>
		/// <returns></returns>
		public static string GetVolumeControlRangeString(
			this IVolumeControlFeature volumeControlFeature,
			ProFitStringKeys rangeFormat,
			int? reserveGainPositionOverride = default,
			int? attenuationLimitPositionOverride = default,
            bool normalized = false)
		{
			// Get a string-representation of the maximum; won't change.
			var currentCulture = CultureInfo.CurrentCulture;

			// The same unit format serves both ends, so minimum and maximum share localisation
			// mode.
			var volumeDBString = normalized
                ? UITranslator.GetNormalizedString(ProFitStringKeys.AdvancedSetting_LimitMaximumVolumeUnits)
                : UITranslator.GetString(ProFitStringKeys.AdvancedSetting_LimitMaximumVolumeUnits);
			// Overrides take precedence over the feature's current positions.
			var maximumString = String.Format(currentCulture, volumeDBString, reserveGainPositionOverride ?? volumeControlFeature.ReserveGain.Position);

			// A fixed range spans exactly 20 below the reserve gain; e.g. position 10 gives a
			// range of -10 to 10.
			var minimumString = volumeControlFeature.HasFixedVolumeControlRange
				? String.Format(currentCulture, volumeDBString, (reserveGainPositionOverride ?? volumeControlFeature.ReserveGain.Position) - 20)
				: String.Format(currentCulture, volumeDBString, attenuationLimitPositionOverride ?? volumeControlFeature.AttenuationLimit.Position);

			return normalized
                ? UITranslator.GetNormalizedFormattedString(rangeFormat, minimumString, maximumString)
                : UITranslator.GetFormattedString(rangeFormat, minimumString, maximumString);
		}
	}
}
