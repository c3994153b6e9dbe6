using System.Collections.Generic;
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	/// <summary>
	/// Helper to compute recommendations for earmold vent, matrix gain, and larger style.
	/// </summary>
	public static class AcousticsRecommendationHelper
	{
		#region Static Members

		/// <summary>
		/// Matrix gain steps returned by the default gain rules, from the lowest to the highest.
		/// </summary>
		private const int GainLMinus = 35;
		private const int GainL = 40;
		private const int GainM = 50;
		private const int GainP = 60;
		private const int GainUP = 70;

		/// <summary>
		/// Computes a default manufacturing vent option in (TypeCodeExtended).
		/// </summary>
		/// <param name="airConductionThresholds">An <see cref="AudiogramSpectrum"/> that holds the
		/// targeted real-ear audiometric data of the virtual patient.</param>
		/// <returns>The manufacturing vent option specified as a TypeCodeExtended.</returns>
		public static string GetDefaultManufacturingVentOption(AudiogramSpectrum airConductionThresholds)
		{
			// The spectrum is completed first, because the indexer lookups below need 500, 1000,
			// 2000 and 4000 Hz.
			var completeAudiogram = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(
				airConductionThresholds);
			// Low-frequency average is the mean of 500 and 1000 Hz. The high-frequency average
			// weights 2000 Hz three times as much as 4000 Hz, for example 60 and 80 dB give 45 +
			// 20 = 65 dB.
			var averageLowFrequencyAudiogram = (completeAudiogram[500].Value + completeAudiogram[1000].Value) / 2;
			var averageHighFrequencyAudiogram = (completeAudiogram[2000].Value * 0.75) + (completeAudiogram[4000].Value * 0.25);

			string vent;
			// A higher low-frequency loss generally leads to a smaller vent (1V or HV), and within
			// each low-frequency band a higher high-frequency loss does the same. The limits
			// differ between bands, so keep strict and inclusive comparisons exactly as written.
			if (averageLowFrequencyAudiogram < 30)
			{
				if (averageHighFrequencyAudiogram < 60)
				{
					vent = "XBAV";
				}
				else if (averageHighFrequencyAudiogram <= 75)
				{
					vent = "BAV";
				}
				else if (averageHighFrequencyAudiogram <= 80)
				{
					vent = "3V";
				}
				else if (averageHighFrequencyAudiogram < 90)
				{
					vent = "2V";
				}
				else if (averageHighFrequencyAudiogram >= 90)
				{
					vent = "1V";
				}
				else
				{
					// The final else branches are reached only when an average is NaN, because
					// every real value matches one of the comparisons.
					throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
						$"Error calculating HFA from audiogram thresholds: {airConductionThresholds}");
				}
			}
			else if (averageLowFrequencyAudiogram >= 30)
			{
				if (averageLowFrequencyAudiogram <= 35)
				{
					if (averageHighFrequencyAudiogram <= 70)
					{
						vent = "BAV";
					}
					else if (averageHighFrequencyAudiogram <= 75)
					{
						vent = "3V";
					}
					else if (averageHighFrequencyAudiogram < 90)
					{
						vent = "2V";
					}
					else if (averageHighFrequencyAudiogram >= 90)
					{
						vent = "1V";
					}
					else
					{
						throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
							$"Error calculating HFA from audiogram thresholds: {airConductionThresholds}");
					}
				}
				else if (averageLowFrequencyAudiogram <= 40)
				{
					if (averageHighFrequencyAudiogram < 60)
					{
						vent = "BAV";
					}
					else if (averageHighFrequencyAudiogram <= 75)
					{
						vent = "3V";
					}
					else if (averageHighFrequencyAudiogram < 90)
					{
						vent = "2V";
					}
					else if (averageHighFrequencyAudiogram >= 90)
					{
						vent = "1V";
					}
					else
					{
						throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
							$"Error calculating HFA from audiogram thresholds: {airConductionThresholds}");
					}
				}	

				else if (averageLowFrequencyAudiogram <= 45)
				{
					if (averageHighFrequencyAudiogram <= 85)
					{
						vent = "2V";
					}
					else if (averageHighFrequencyAudiogram > 85)
					{
						vent = "1V";
					}
					else
					{
						throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
							$"Error calculating HFA from audiogram thresholds: {airConductionThresholds}");
					}
				}
				else if (averageLowFrequencyAudiogram <= 55)
				{
					if (averageHighFrequencyAudiogram < 60)
					{
						vent = "2V";
					}
					else if (averageHighFrequencyAudiogram >= 60)
					{
						vent = "1V";
					}
					else
					{
						throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
							$"Error calculating HFA from audiogram thresholds: {airConductionThresholds}");
					}
				}
				else if (averageLowFrequencyAudiogram <= 75)
				{
					if (averageHighFrequencyAudiogram < 90)
					{
						vent = "1V";
					}
					else if (averageHighFrequencyAudiogram >= 90)
					{
						vent = "HV";
					}
					else
					{
						throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
							$"Error calculating HFA from audiogram thresholds: {airConductionThresholds}");
					}
				}
				else
				{
					// A low-frequency average above 75 dB always gives HV, whatever the
					// high-frequency loss.
					vent = "HV";
				}
			}
			else
			{
				throw new System.ArgumentOutOfRangeException(nameof(airConductionThresholds),
					$"Error calculating LFA from audiogram thresholds: {airConductionThresholds}");
			}

			return vent;
		}

		/// <summary>
		/// Helper to convert a string to a <see cref="ModelingVent"/>.
		/// </summary>
		/// <param name="ventOptionCode">The manufacturing vent option code to be converted.</param>
		/// <returns>The equivalent <see cref="ModelingVent"/> or Unknown if the manufacturing code is not known.</returns>
		public static ModelingVent ConvertManufacturingVentOptionToModelingVent(string ventOptionCode)
		{
			// Each code belongs to exactly one group, so the first match found is the only match;
			// unlisted codes and null give Unknown.
			Dictionary<ModelingVent, string[]> vents = new Dictionary<ModelingVent, string[]>
			{
				{ModelingVent.Occluded, new[] { "HV", "NV" } },
				{ModelingVent.Small, new[] { "MV", "1V", "0V", "1C" } },
				{ModelingVent.Medium, new[] { "3V", "2V", "VV", "DV", "BA", "2C", "3C" } },
				{
					ModelingVent.Large, new[]
					{
						"4V", "IA", "IB", "IC", "ID", "IO", "IT", "I2", "FF", "IE", "IV",
						"ST", "GV", "GV2", "XBAV", "BAV", "SBAV"
					}
				}
			};
			foreach (var vent in vents)
			{
				if (vent.Value.Contains(ventOptionCode))
				{
					return vent.Key;
				}
			}

			return ModelingVent.Unknown;
		}

		/// <summary>
		/// Computes a default matrix gain to be used when none has yet been determined by the user.
		/// </summary>
		/// <param name="airConductionThresholds">An <see cref="AudiogramSpectrum"/> that holds the
		/// targeted real-ear audiometric data of the virtual patient.</param>
		/// <param name="style">The manufacturing style of the device.</param>
		/// <param name="ricReceiverType">For new RIC products, which type of receiver cable is being used (Custom or Stock)?
		/// Other styles are not expected to provide this information.</param>
		/// <returns>The integer Matrix gain value for this.</returns>
		public static int GetDefaultMatrixGain(
			AudiogramSpectrum airConductionThresholds,
			Style style,
			RicReceiverType ricReceiverType = null)
		{
			// Custom products are checked first, before RIC. Any other style throws, so callers
			// must pass either a custom or a RIC style.
			if (style.ToProductType() == ProductType.Custom)
			{
				return GetDefaultMatrixGainForCustomStyle(airConductionThresholds, style);
			}

			if (style.ToShellCode() == ShellCode.Ric)
			{
				if (ricReceiverType == null || ricReceiverType == RicReceiverType.Unknown)
				{
					throw new System.ArgumentException("RIC receiver type is required for RIC matrix gain selection.",
						nameof(ricReceiverType));
				}

				if (ricReceiverType.IsCustomEarmold())
				{
					return GetDefaultMatrixGainForRicCustomCased(airConductionThresholds);
				}

				if (ricReceiverType.IsStockEarmold())
				{
					return GetDefaultMatrixGainForRicStockCable(airConductionThresholds);
				}

				throw new System.NotSupportedException($"Unsupported RIC receiver type '{ricReceiverType}'.");
			}

			throw new System.NotSupportedException($"Default matrix gain is not implemented for style '{style}'.");
		}

		/// <summary>
		/// Computes whether a larger product style is recommended to accommodate the audiometric configuration.
		/// </summary>
		/// <param name="airConductionThresholds">An <see cref="AudiogramSpectrum"/> that holds the
		/// targeted real-ear audiometric data of the virtual patient.</param>
		/// <param name="style">The manufacturing style of the device.</param>
		/// <returns><c>true</c> if <paramref name="style"/> is a <see cref="Style.IIC"/> or <see cref="Style.CIC"/>
		/// and the audiogram is not supported by that style and a larger style is recommended;
		/// otherwise <c>false</c>.</returns>
		public static bool IsLargerStyleRecommended(AudiogramSpectrum airConductionThresholds, Style style)
		{
			// Only half-shell styles are checked; Iic has its own limits and every other
			// half-shell style uses the CIC limits.
			if (style.ToShellCode() == ShellCode.CIC)
			{
				var (lowFrequencyAverage, highFrequencyAverage) = GetAudiogramAveragesForCustomRecommendations(airConductionThresholds);
				if (style == Style.IIC)
				{
					return IsIICStyleTooSmallForAudiogram(lowFrequencyAverage, highFrequencyAverage);
				}

				return IsCICStyleTooSmallForAudiogram(lowFrequencyAverage, highFrequencyAverage);
			}

			return false;
		}

		/// <summary>
		/// Computes the default matrix gain to use for RIC custom cased products with custom earmolds.
		/// </summary>
		/// <param name="airConductionThresholds">The audiogram.</param>
		/// <returns>The default matrix gain for custom cased product.</returns>
		private static int GetDefaultMatrixGainForRicCustomCased(AudiogramSpectrum airConductionThresholds)
		{
			var completeAudiogram = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(
				airConductionThresholds);
			// The division is on the point values, so if they are integers the average is
			// truncated, for example 45 and 50 give 47, not 47.5.
			var averageLowFrequencyAudiogram = (completeAudiogram[500].Value + completeAudiogram[1000].Value) / 2;
			var averageHighFrequencyAudiogram = completeAudiogram[2000].Value;

			// Either average being too high gives UP gain, whichever one it is; this checks a
			// single 2000 Hz value rather than an average.
			if (averageHighFrequencyAudiogram > 80)
			{
				return GainUP;
			}

			if (averageLowFrequencyAudiogram > 70)
			{
				return GainUP;
			}

			if (averageLowFrequencyAudiogram <= 50 && averageHighFrequencyAudiogram <= 65)
			{
				return GainM;
			}

			return GainP;
		}

		/// <summary>
		/// Computes the default matrix gain to use for RIC (custom cased or micro) products with stock earmolds (star bows).
		/// </summary>
		/// <param name="airConductionThresholds">The audiogram.</param>
		/// <returns>The default matrix gain.</returns>
		private static int GetDefaultMatrixGainForRicStockCable(AudiogramSpectrum airConductionThresholds)
		{
			var completeAudiogram = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(
				airConductionThresholds);
			var averageLowFrequencyAudiogram = (completeAudiogram[500].Value + completeAudiogram[1000].Value) / 2;
			var averageHighFrequencyAudiogram = completeAudiogram[2000].Value;

			// Stock cables never get UP or lower gains; only M or P is possible.
			return averageLowFrequencyAudiogram <= 50 && averageHighFrequencyAudiogram <= 65
				? GainM
				: GainP;
		}

		/// <summary>
		/// Computes the low and high frequency thresholds averages to use for recommendations of certain style parameters.
		/// </summary>
		/// <param name="airConductionThresholds">The audiogram.</param>
		/// <returns>Average thresholds in two frequency regions.</returns>
		private static (double, double) GetAudiogramAveragesForCustomRecommendations(AudiogramSpectrum airConductionThresholds)
		{
			var completeAudiogram = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(
				airConductionThresholds);
			var averageLowFrequencyAudiogram = (completeAudiogram[500].Value + completeAudiogram[1000].Value) / 2;
			// Unlike the vent rule, the high-frequency average here is the plain mean of 2000 and
			// 4000 Hz.
			var averageHighFrequencyAudiogram = (completeAudiogram[2000].Value + completeAudiogram[4000].Value) / 2;

			return (averageLowFrequencyAudiogram, averageHighFrequencyAudiogram);
		}

		/// <summary>
		/// Computes the Matrix gain recommendation for styles that are custom made (products are in the custom platform).
		/// </summary>
		/// <param name="airConductionThresholds">The audiogram.</param>
		/// <param name="style">The style of the product being virtual fitted.</param>
		/// <returns>Default matrix gain.</returns>
		private static int GetDefaultMatrixGainForCustomStyle(AudiogramSpectrum airConductionThresholds, Style style)
		{
			var (averageLowFrequencyAudiogram, averageHighFrequencyAudiogram) =
				GetAudiogramAveragesForCustomRecommendations(airConductionThresholds);

			// Iic is tested before the half-shell check, so it does not fall through to the CIC
			// rule.
			if (style == Style.IIC)
			{
				return GetDefaultMatrixGainForIIC(averageLowFrequencyAudiogram, averageHighFrequencyAudiogram);
			}

			if (style.ToShellCode() == ShellCode.Half)
			{
				return GetDefaultMatrixGainForCIC(averageLowFrequencyAudiogram, averageHighFrequencyAudiogram);
			}

			if (style.ToShellCode() == ShellCode.Full || style.ToShellCode() == ShellCode.FullQuickChangeTuba)
			{
				return GetDefaultMatrixGainForITCAndITE(averageLowFrequencyAudiogram, averageHighFrequencyAudiogram);
			}

			throw new System.NotSupportedException($"Custom matrix gain is not implemented for style '{style}'.");
		}

		private static int GetDefaultMatrixGainForIIC(double lowFrequencyAverage, double highFrequencyAverage)
		{
			// The order of these checks matters; the first matching band wins and anything past
			// them gets M.
			if (lowFrequencyAverage <= 20 && highFrequencyAverage <= 40)
			{
				return GainLMinus;
			}

			if (lowFrequencyAverage <= 30 && highFrequencyAverage <= 40)
			{
				return GainL;
			}

			if (lowFrequencyAverage <= 20 && highFrequencyAverage <= 55)
			{
				return GainL;
			}

			return GainM;
		}

		private static bool IsIICStyleTooSmallForAudiogram(double lowFrequencyAverage, double highFrequencyAverage)
		{
			return lowFrequencyAverage > 50 || highFrequencyAverage > 75;
		}

		private static int GetDefaultMatrixGainForCIC(double lowFrequencyAverage, double highFrequencyAverage)
		{
			// The UP limits here are the same as the CIC too-small limits, so any audiogram that
			// gets UP here also triggers a larger style recommendation.
			if (highFrequencyAverage > 90)
			{
				return GainUP;
			}

			if (lowFrequencyAverage > 70)
			{
				return GainUP;
			}

			if (highFrequencyAverage > 75)
			{
				return GainP;
			}

			if (lowFrequencyAverage > 50)
			{
				return GainP;
			}

			if (lowFrequencyAverage <= 30 && highFrequencyAverage <= 55)
			{
				return GainL;
			}

			return GainM;
		}

		private static bool IsCICStyleTooSmallForAudiogram(double lowFrequencyAverage, double highFrequencyAverage)
		{
			return lowFrequencyAverage > 70 || highFrequencyAverage > 90;
		}

		private static int GetDefaultMatrixGainForITCAndITE(double lowFrequencyAverage, double highFrequencyAverage)
		{
			// With a low-frequency average of 30 dB or less and a high one of 40 dB or less, this
			// gives L; there is no L-minus step for these styles.
			if (highFrequencyAverage > 80)
			{
				return GainUP;
			}

			if (lowFrequencyAverage > 70)
			{
				return GainUP;
			}

			if (lowFrequencyAverage <= 30
				&& highFrequencyAverage <= 40)
			{
				return GainL;
			}

			if (lowFrequencyAverage <= 50
				&& highFrequencyAverage <= 65)
			{
				return GainM;
			}

			return GainP;
		}

		#endregion
	}
}
