/*
 * Turns channel indices and curve input levels into display text for session notes. Channel
 * indices are grouped into runs of consecutive numbers, each run becomes a single or low-to-high
 * center-frequency string, and the strings are joined into one list. Input levels either collapse
 * into an all-levels label or are translated one by one through ConvertInputLevelToString. When
 * the normalized flag is set, each method uses the normalized translations, invariant-culture
 * numbers and a plain comma separator; otherwise it uses the current culture's formatting and list
 * separator.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System.Collections.Generic;
using System.Linq;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
	public static class AdjustmentEngineUtilities
	{
		public static string ChannelIndicesToFrequencyDisplayString(IEnumerable<int> channelIndices, IReadOnlyList<IProductChannel> productChannels, bool normalized = false)
		{
			if (!channelIndices.Any())
			{
				return string.Empty;
			}

			// Runs are built in input order and nothing is sorted. An index joins the current run
			// only when it is exactly one above the previous index, so 1, 2, 3, 6 yields [1,2,3]
			// and [6], while 3, 2 or 2, 2 yields two one-item runs.
			var ranges = new List<int[]>();
			var currentRange = new List<int>();

			foreach (var channelIndex in channelIndices)
			{
				if (currentRange.Count == 0 || currentRange.Last() == channelIndex - 1)
				{
					currentRange.Add(channelIndex);
				}
				else
				{
					ranges.Add(currentRange.ToArray());
					currentRange = new List<int> { channelIndex };
				}
			}
			// The loop never closes the last run, so it is added here; the earlier Any check keeps
			// it from being empty.
			ranges.Add(currentRange.ToArray());

			var frequencyStrings = new List<string>();

			foreach (var range in ranges)
			{
				// Indices are used directly as positions in productChannels, so they must fall
				// within its bounds. A longer run shows only its first and last channel, so
				// [1,2,3] shows the frequencies of channels 1 and 3.
				if (range.Length == 1)
				{
					var channel = productChannels[range[0]];
					var rangeString = normalized
						? UITranslator.GetNormalizedFormattedString(ProFitStringEnums.ProFitStringKeys.Channel_Center_Frequency_Single, channel.DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture))
						: UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.Channel_Center_Frequency_Single, channel.DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.CurrentCulture));
					frequencyStrings.Add(rangeString);
				}
				else
				{
					var channelLow = productChannels[range.First()];
					var channelHigh = productChannels[range.Last()];
					var rangeString = normalized
						? UITranslator.GetNormalizedFormattedString(ProFitStringEnums.ProFitStringKeys.Channel_Center_Frequency, channelLow.DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture), channelHigh.DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.InvariantCulture))
						: UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.Channel_Center_Frequency, channelLow.DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.CurrentCulture), channelHigh.DisplayCenterFrequency.ToString(System.Globalization.CultureInfo.CurrentCulture));
					frequencyStrings.Add(rangeString);
				}
			}

			var sb = new System.Text.StringBuilder();

			var channelFreqString = normalized ? string.Join(", ", frequencyStrings) : string.Join(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ", frequencyStrings);
			sb.Append(channelFreqString);

			return sb.ToString();
		}


		public static string ConvertInputLevelsToLocalizedString(IEnumerable<CurveInputLevel> inputLevels, bool normalized = false)
		{
			// The all-levels label needs exactly three items that include Soft, Average and Loud.
			// A list that also holds MaxOutput, or repeats a level, is spelled out item by item in
			// input order.
			if (inputLevels.Count() == 3 && inputLevels.Contains(CurveInputLevel.Soft) && inputLevels.Contains(CurveInputLevel.Average) && inputLevels.Contains(CurveInputLevel.Loud))
			{
				return (normalized ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_AllLevels) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_AllLevels));
			}

			var inputLevelString = new List<string>();

			foreach (var inputLevel in inputLevels)
			{
				inputLevelString.Add(ConvertInputLevelToString(inputLevel, normalized));
			}

			return normalized ? (string.Join(", ", inputLevelString)) : string.Join(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ", inputLevelString);
		}


		public static string ConvertInputLevelToString(CurveInputLevel inputLevel, bool normalized = false)
		{
			// Any level other than the four named ones maps to an empty string, which the caller
			// still joins into its list.
			return inputLevel switch
			{
				CurveInputLevel.Soft => (normalized ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_Soft) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_Soft)),
				CurveInputLevel.Average => (normalized ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_Average) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_Average)),
				CurveInputLevel.Loud => (normalized ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_Loud) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_Loud)),
				CurveInputLevel.MaxOutput => (normalized ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_MaxOutput) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CurveInputLevel_MaxOutput)),
				_ => string.Empty,
			};
		}
	}
}
