/*
 * Reshapes a set of soft, moderate and loud fitting targets so that they keep clear of a zone set
 * by the vent-in response. The targets are converted to 2cc gain, and the moderate target is
 * compared with the vent-in curve raised by 10 dB to find where the two cross. Below that
 * crossing, all targets are replaced by a fixed-slope line through it. Above it, the loud target
 * is held at or above the vent curve and the soft target at or below the line. The results are
 * then reordered, smoothed between 500 Hz and 1 kHz and converted back to the caller's coupler
 * mode and level unit. When the step does not apply or no crossing is found, the targets pass
 * through unchanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
	public class ThreeSegmentTargetVentInteractionMinimizer : ITargetVentInteractionMinimizer
	{
		[NeedsDependency]
		private readonly IAcousticViewConversionService _acousticViewConversionService;
		[NeedsDependency]
		private readonly IAcousticViewConversionDataProvider _acousticViewConversionDataProvider;
		[NeedsDependency]
		private readonly IAcousticOptionsFeature _acousticOptionsFeature;
		[NeedsDependency]
		private readonly IEnvironmentsFeature _environmentsFeature;
		[NeedsDependency]
		private readonly IHearingAidConfiguration _hearingAidConfiguration;
		private readonly ICategorizedLogger _categorizedLogger;
		private readonly TargetGenerationOptions _targetGenerationOptions;
		private const double InteractionZoneWidthDb = 10;
		private const double InteractionZoneSlope = 20;

		public ThreeSegmentTargetVentInteractionMinimizer(Logger logger, TargetGenerationOptions targetGenerationOptions)
		{
			_categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
			_targetGenerationOptions = targetGenerationOptions.ThrowIfNull(nameof(targetGenerationOptions));
		}

		/// <summary>
		/// Returns the input dictionary itself when the step does not apply. Otherwise it builds
		/// new dictionaries keyed by the same input levels, so the caller's dictionary is never
		/// altered.
		/// </summary>
		public IReadOnlyDictionary<int, FittingSpectrum> CreatesTargetThatMinimizesVentInteraction(IReadOnlyDictionary<int, FittingSpectrum> input, int presetIndex, FittingFormulaName fittingFormulaName, Side side, CouplerMode couplerMode, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null) 
		{
			// An explicit override wins over the environment of the preset at presetIndex.
			EnvironmentName environmentName = environmentOverride ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
			if (!IsTargetVentMinimizationApplicable(environmentName, fittingFormulaName))
			{
				return input;
			}
			// Past the applicability check this is always false, since only acoustic environments
			// get here; it is passed to both conversions.
			bool nonAcousticEnvironment = environmentName.IsNonAcousticEnvironment;
			// The level unit of the first entry is taken for all outputs; an empty input makes
			// First throw.
			LevelUnit levelUnit = input.First().Value.LevelUnit;
			Dictionary<int, FittingSpectrum> twoCcGainTargets = new Dictionary<int, FittingSpectrum>();
			foreach (KeyValuePair<int, FittingSpectrum> inputTarget in input)
			{
				FittingSpectrum inputSpectrum = inputTarget.Value;
				// Targets are brought to 2cc gain, the footing of the vent curve they are compared
				// with. After the adjustment they are converted back with the caller's coupler mode.
				twoCcGainTargets.Add(inputTarget.Key, _acousticViewConversionService.ConvertToAcousticView(inputSpectrum, CouplerMode.TwoCc, LevelUnit.Gain, fittingFormulaName, nonAcousticEnvironment, null));
			}
			IReadOnlyDictionary<int, FittingSpectrum> adjustedTargets = ConvertTargets(twoCcGainTargets, fittingFormulaName, targetCalculations);
			Dictionary<int, FittingSpectrum> outputTargets = new Dictionary<int, FittingSpectrum>();
			foreach (KeyValuePair<int, FittingSpectrum> adjustedTarget in adjustedTargets)
			{
				FittingSpectrum adjustedSpectrum = adjustedTarget.Value;
				// Converts back from 2cc gain to the coupler mode and level unit the caller
				// supplied, whether or not ConvertTargets changed anything.
				outputTargets.Add(adjustedTarget.Key, _acousticViewConversionService.ConvertToAcousticView(adjustedSpectrum, couplerMode, levelUnit, fittingFormulaName, nonAcousticEnvironment, null));
			}
			return outputTargets;
		}

		private bool IsTargetVentMinimizationApplicable(EnvironmentName environmentName, FittingFormulaName fittingFormula)
		{
			// Applies only to acoustic environments and the Estat and Elroto formulas. The option
			// flag can still turn it off.
			if (!environmentName.IsNonAcousticEnvironment && (fittingFormula == FittingFormulaName.Estat || fittingFormula == FittingFormulaName.Elroto))
			{
				return !_targetGenerationOptions.SkipApplicationOfMinimizeVentInteractionAlgorithmToTargets;
			}
			return false;
		}

		/// <summary>
		/// Expects one target in each of the soft, moderate and loud categories; First throws if
		/// one is missing. Only the moderate target decides whether there is an interaction point.
		/// </summary>
		private IReadOnlyDictionary<int, FittingSpectrum> ConvertTargets(Dictionary<int, FittingSpectrum> inputToMvi, FittingFormulaName fittingFormulaName, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
		{
			FittingSpectrum softTarget = inputToMvi.First((KeyValuePair<int, FittingSpectrum> x) => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Soft).Value;
			FittingSpectrum moderateTarget = inputToMvi.First((KeyValuePair<int, FittingSpectrum> x) => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Moderate).Value;
			FittingSpectrum loudTarget = inputToMvi.First((KeyValuePair<int, FittingSpectrum> x) => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Loud).Value;
			Spectrum softOutputSpectrum = softTarget.GetOutputSpectrum();
			Spectrum moderateOutputSpectrum = moderateTarget.GetOutputSpectrum();
			Spectrum loudOutputSpectrum = loudTarget.GetOutputSpectrum();
			_categorizedLogger.Debug("soft input in 2cc gain", softOutputSpectrum);
			_categorizedLogger.Debug("moderate input in 2cc gain", moderateOutputSpectrum);
			_categorizedLogger.Debug("loud input in 2cc gain", loudOutputSpectrum);
			// The vent-in curve is evaluated at the moderate target's input level and spectrum, on
			// the soft target's frequency grid.
			Spectrum ventInIn2CCGain = GetVentInIn2CCGain(moderateTarget.InputLevel, moderateTarget.InputSpectrum, softOutputSpectrum.Definition, fittingFormulaName);
			Spectrum targetCurve2CCGain = ventInIn2CCGain + 10.0;
			XYPair interactionPoint = FindInteractionPoint(moderateOutputSpectrum, targetCurve2CCGain);
			// A NaN frequency means FindInteractionPoint found no usable crossing, so the 2cc gain
			// targets are returned as they came in.
			if (!double.IsNaN(interactionPoint.X))
			{
				Dictionary<int, FittingSpectrum> targetsByInputLevel = new Dictionary<int, FittingSpectrum>
				{
					{
						softTarget.InputLevel,
						softTarget
					},
					{
						moderateTarget.InputLevel,
						moderateTarget
					},
					{
						loudTarget.InputLevel,
						loudTarget
					}
				};
				IReadOnlyDictionary<int, FittingSpectrum> movedTargets = MoveTargetsOutOfInteractionZone(targetsByInputLevel, interactionPoint, ventInIn2CCGain);
				// When calculation records are supplied, each one receives the moved target of its
				// category.
				if (targetCalculations != null)
				{
					string description = "Vent interaction minimized";
					foreach (FittingSpectrum movedTarget in movedTargets.Values)
					{
						targetCalculations[movedTarget.InputLevelCategory].SetResult(movedTarget.GetOutputSpectrum(), description);
					}
				}
				return movedTargets;
			}
			return inputToMvi;
		}

		/// <summary>
		/// Builds a pure-tone input spectrum from the vent-in values, converts it to 2cc gain and
		/// removes the microphone location effect, so it can be compared with the 2cc gain targets.
		/// </summary>
		private Spectrum GetVentInIn2CCGain(int inputLevel, Spectrum inputSpectrum, SpectrumDefinition outputDefinition, FittingFormulaName fittingFormulaName)
		{
			FittingSpectrum input = new FittingSpectrum(_acousticViewConversionService.GetVentIn(outputDefinition), Bandwidth.Wideband, inputSpectrum.AdaptWithInterpolation(outputDefinition), inputLevel, CouplerMode.Input, InputStimulusType.PureTone, LevelUnit.dBSPL);
			Spectrum outputSpectrum = _acousticViewConversionService.ConvertToTwoCCGain(input, fittingFormulaName).GetOutputSpectrum();
			Spectrum microphoneLocationEffect = GetMicrophoneLocationEffect(outputDefinition);
			return outputSpectrum - microphoneLocationEffect;
		}

		private Spectrum GetMicrophoneLocationEffect(SpectrumDefinition outputDefinition)
		{
			return _acousticViewConversionDataProvider.GetMicrophoneLocationEffect(_acousticOptionsFeature.GetFitDepth(), _hearingAidConfiguration).AdaptWithInterpolation(outputDefinition);
		}

		/// <summary>
		/// Works on plain value lists indexed like frequencies, then rebuilds FittingSpectrum
		/// objects from the originals so that their other properties are carried over.
		/// </summary>
		private IReadOnlyDictionary<int, FittingSpectrum> MoveTargetsOutOfInteractionZone(IReadOnlyDictionary<int, FittingSpectrum> targets, XYPair interactionPoint, Spectrum ventInIn2CCGain)
		{
			FittingSpectrum softFittingSpectrum = targets.First((KeyValuePair<int, FittingSpectrum> x) => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Soft).Value;
			FittingSpectrum moderateFittingSpectrum = targets.First((KeyValuePair<int, FittingSpectrum> x) => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Moderate).Value;
			FittingSpectrum loudFittingSpectrum = targets.First((KeyValuePair<int, FittingSpectrum> x) => FittingSpectrum.GetInputLevelCategory(x.Key) == InputLevelCategory.Loud).Value;
			Dictionary<int, IReadOnlyList<double>> unmodifiedTargets = new Dictionary<int, IReadOnlyList<double>>(3);
			Dictionary<int, IList<double>> modifiedTargets = new Dictionary<int, IList<double>>(3);
			foreach (KeyValuePair<int, FittingSpectrum> target in targets)
			{
				// The read-only lists keep the original targets for the comparisons above fzUpper.
				// The copies in modifiedTargets are the ones overwritten.
				unmodifiedTargets.Add(target.Key, target.Value.GetOutputSpectrum().ValuesList);
				modifiedTargets.Add(target.Key, target.Value.GetOutputSpectrum().ValuesList.ToList());
			}
			// The grid of the first target is used for all three, so the targets are expected to
			// share one frequency grid.
			int[] frequencies = targets.First().Value.GetOutputSpectrum().Frequencies.ToArray();
			double fzUpper = interactionPoint.X;
			// The lower edge of the zone lies two-thirds of an octave below the interaction point.
			// For example, fzUpper 1000 Hz gives about 630 Hz.
			double fzLower = fzUpper / Math.Pow(2.0, 2.0 / 3.0);
			// The fixed-slope line through the interaction point is evaluated once per band and
			// shared by every target.
			Dictionary<int, double> modgIntersectionLine = new Dictionary<int, double>(frequencies.Count());
			int[] array2 = frequencies;
			foreach (int frequency in array2)
			{
				modgIntersectionLine[frequency] = ModG(interactionPoint, frequency);
			}
			_categorizedLogger.Debug("modgIntersectionLine:", modgIntersectionLine.Values.ToArray());
			ModifyTargetsInInteractionZone(interactionPoint, ventInIn2CCGain, modifiedTargets, fzLower, frequencies, fzUpper, modgIntersectionLine, unmodifiedTargets);
			IList<double> softValues = modifiedTargets[softFittingSpectrum.InputLevel];
			IList<double> moderateValues = modifiedTargets[moderateFittingSpectrum.InputLevel];
			IList<double> loudValues = modifiedTargets[loudFittingSpectrum.InputLevel];
			// Enforces level order per band: moderate is raised to at least loud, then soft to at
			// least the new moderate. This order matters because soft is compared with the already
			// raised moderate values.
			moderateValues = moderateValues.Select((double x, int i) => Math.Max(x, loudValues[i])).ToArray();
			softValues = softValues.Select((double x, int i) => Math.Max(x, moderateValues[i])).ToArray();
			return SmoothTheResponseBetween500And1KHz(frequencies, softValues, moderateValues, loudValues, softFittingSpectrum, moderateFittingSpectrum, loudFittingSpectrum);
		}

		/// <summary>
		/// Overwrites each target in place band by band. Below fzLower it is set to the line's
		/// level at fzLower, a flat floor. Between fzLower and fzUpper it follows the line. Above
		/// fzUpper only loud and soft change.
		/// </summary>
		private void ModifyTargetsInInteractionZone(XYPair interactionPoint, Spectrum ventInIn2CCGain, Dictionary<int, IList<double>> modifiedTargets, double fzLower, int[] frequencies, double fzUpper, Dictionary<int, double> modgIntersectionLine, Dictionary<int, IReadOnlyList<double>> unmodifiedTargets)
		{
			foreach (KeyValuePair<int, IList<double>> modifiedTarget in modifiedTargets)
			{
				int inputLevel = modifiedTarget.Key;
				IList<double> targetValues = modifiedTarget.Value;
				double levelAtFzLower = ModG(interactionPoint, fzLower);
				_categorizedLogger.Debug(string.Format(CultureInfo.InvariantCulture, "fz_minus = {0:0.00} Hz, Level = {1:0.00}", fzLower, levelAtFzLower));
				for (int i = 0; i < frequencies.Length; i++)
				{
					// A band exactly at fzLower matches none of the branches and keeps its value.
					if ((double)frequencies[i] < fzLower)
					{
						targetValues[i] = levelAtFzLower;
					}
					else if (fzLower < (double)frequencies[i] && (double)frequencies[i] <= fzUpper)
					{
						targetValues[i] = modgIntersectionLine[frequencies[i]];
					}
					else if ((double)frequencies[i] > fzUpper)
					{
						// Above fzUpper, loud takes the larger of its original value and the vent
						// curve plus 10 dB, soft takes the smaller of its original value and the
						// line, and moderate is left as it was.
						if (InputLevelCategory.Loud == FittingSpectrum.GetInputLevelCategory(inputLevel))
						{
							targetValues[i] = Math.Max(unmodifiedTargets[inputLevel][i], ventInIn2CCGain[frequencies[i]] + 10.0);
						}
						else if (InputLevelCategory.Moderate != FittingSpectrum.GetInputLevelCategory(inputLevel) && InputLevelCategory.Soft == FittingSpectrum.GetInputLevelCategory(inputLevel))
						{
							targetValues[i] = Math.Min(unmodifiedTargets[inputLevel][i], modgIntersectionLine[frequencies[i]]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Drops every band strictly between 500 and 1000 Hz and interpolates back onto the full
		/// grid, so those bands are refilled from their neighbours. For example, with bands at 500,
		/// 750 and 1000 Hz, the 750 Hz value is rebuilt from the 500 and 1000 Hz values.
		/// </summary>
		private static Dictionary<int, FittingSpectrum> SmoothTheResponseBetween500And1KHz(int[] frequencies, IList<double> softValues, IList<double> moderateValues, IList<double> loudValues, FittingSpectrum softFittingSpectrum, FittingSpectrum moderateFittingSpectrum, FittingSpectrum loudFittingSpectrum)
		{
			SpectrumDefinition spectrumDefinition = new SpectrumDefinition(frequencies);
			Spectrum input = new Spectrum(softValues, spectrumDefinition);
			Spectrum input2 = new Spectrum(moderateValues, spectrumDefinition);
			Spectrum input3 = new Spectrum(loudValues, spectrumDefinition);
			SpectrumDefinition outputDefinition = new SpectrumDefinition(frequencies.Where((int k) => k <= 500 || k >= 1000));
			input = input.AdaptWithInterpolation(outputDefinition).AdaptWithInterpolation(spectrumDefinition);
			input2 = input2.AdaptWithInterpolation(outputDefinition).AdaptWithInterpolation(spectrumDefinition);
			input3 = input3.AdaptWithInterpolation(outputDefinition).AdaptWithInterpolation(spectrumDefinition);
			return new Dictionary<int, FittingSpectrum>
			{
				{
					softFittingSpectrum.InputLevel,
					new FittingSpectrum(softFittingSpectrum, input)
				},
				{
					moderateFittingSpectrum.InputLevel,
					new FittingSpectrum(moderateFittingSpectrum, input2)
				},
				{
					loudFittingSpectrum.InputLevel,
					new FittingSpectrum(loudFittingSpectrum, input3)
				}
			};
		}

		/// <summary>
		/// A straight line in log10 of frequency through the interaction point, using the fixed
		/// coefficient as its rise per decade. At f equal to X it returns Y, and at 10 times X it
		/// returns Y plus that coefficient. A non-positive ratio throws through CheckedLog10.
		/// </summary>
		private static double ModG(XYPair interactionPoint, double f)
		{
			double x = interactionPoint.X;
			double y = interactionPoint.Y;
			return 66.66666666666667 * CheckedLog10(f / x) + y;
		}

		/// <summary>
		/// As called, the first parameter receives the moderate 2cc gain target and the second the
		/// vent curve plus 10 dB. The result carries NaN in both fields when nothing usable is
		/// found.
		/// </summary>
		private XYPair FindInteractionPoint(Spectrum targetCurve2CCGain, Spectrum interactionZoneSpectrum)
		{
			XYPair result = default(XYPair);
			result.X = double.NaN;
			result.Y = double.NaN;
			// The subtraction needs the second curve on the first curve's grid. The per-band
			// lookups further on index the second curve directly by the first curve's frequencies.
			Spectrum subtrahend = interactionZoneSpectrum.AdaptWithInterpolation(targetCurve2CCGain.Definition);
			Spectrum spectrum = targetCurve2CCGain - subtrahend;
			IReadOnlyList<double> valuesList = spectrum.ValuesList;
			// The search starts at the band where the first curve exceeds the second by the most,
			// taking the first such band on a tie, and walks down in frequency from there.
			double maximumValue = valuesList.Max();
			int locationIndex = valuesList.ToList().IndexOf(maximumValue);
			int maximumSearchFrequency = spectrum.Frequencies.ToList()[locationIndex];
			List<int> descendingFrequencies = (from f in targetCurve2CCGain.Frequencies
				where f <= maximumSearchFrequency
				orderby f descending
				select f).ToList();
			double firstFrequency = descendingFrequencies.First();
			int previousFrequency = -1;
			double previousDifference = double.NaN;
			foreach (int frequency in descendingFrequencies)
			{
				double difference = targetCurve2CCGain[frequency] - interactionZoneSpectrum[frequency];
				// The first frequency is skipped, so Math.Sign never sees the NaN seed in previousDifference. A
				// change of sign between neighbouring bands marks a crossing of the two curves.
				if (frequency != firstFrequency && Math.Sign(difference) != Math.Sign(previousDifference))
				{
					// The crossing lies between this band and the one just above it. A difference
					// of exactly zero has sign 0 and also counts as a change.
					result = FindWhereCurvesIntersect(targetCurve2CCGain, interactionZoneSpectrum, frequency, previousFrequency);
					break;
				}
				previousDifference = difference;
				previousFrequency = frequency;
			}
			// Counts the bands at or below the start frequency where the first curve is at least
			// 10 dB under the second curve.
			int bandsWellBelowZone = 0;
			foreach (int frequency in descendingFrequencies)
			{
				double levelWellBelowZone = interactionZoneSpectrum[frequency] - 10.0;
				if (targetCurve2CCGain[frequency] <= levelWellBelowZone)
				{
					bandsWellBelowZone++;
				}
			}
			// With no such band, any crossing found is discarded.
			if (bandsWellBelowZone == 0)
			{
				result.X = double.NaN;
				result.Y = double.NaN;
			}
			_categorizedLogger.Debug(string.Format(CultureInfo.InvariantCulture, Environment.NewLine + "Interaction Point: Frequency = {0:0.00} Hz, Level = {1:0.00}", result.X, result.Y));
			return result;
		}

		/// <summary>
		/// Treats each curve as a straight line in log10 of frequency between the two bands and
		/// solves for where the lines meet.
		/// </summary>
		private static XYPair FindWhereCurvesIntersect(Spectrum s1, Spectrum s2, int freq1, int freq2)
		{
			double crossingFrequency = double.NaN;
			double crossingLevel = double.NaN;
			XYPair result = default(XYPair);
			result.X = crossingFrequency;
			result.Y = crossingLevel;
			// freq1 is the lower band and freq2 the one above it, both taken from the walk in
			// FindInteractionPoint.
			double x = CheckedLog10(freq1);
			double y = s1[freq1];
			double y2 = s1[freq2];
			double x2 = CheckedLog10(freq2);
			double slope1 = Slope(x, y, x2, y2);
			double slope2 = Slope(x, s2[freq1], x2, s2[freq2]);
			double intercept = Intercept(x, s1[freq1], slope1);
			double interceptDifference = Intercept(x, s2[freq1], slope2) - intercept;
			double slopeDifference = slope1 - slope2;
			if (slopeDifference == float.Epsilon)
			{
				return result;
			}
			// Example: s1 is 20 at 1000 Hz and 30 at 2000 Hz, and s2 is 25 at both. Then slope1 is
			// about 33.2, the intercepts are about -79.7 and 25, and the log frequency is
			// 104.7/33.2, about 3.15. The crossing is therefore at about 1413 Hz and 25 dB.
			double logCrossingFrequency = interceptDifference / slopeDifference;
			crossingLevel = slope1 * logCrossingFrequency + intercept;
			// logCrossingFrequency is log10 of the crossing frequency. A value of 3 gives 1000 Hz.
			crossingFrequency = Math.Pow(10.0, logCrossingFrequency);
			result.X = crossingFrequency;
			result.Y = crossingLevel;
			return result;
		}

		private static double Slope(double x1, double y1, double x2, double y2)
		{
			return (y2 - y1) / (x2 - x1);
		}

		private static double Intercept(double x, double y, double slope)
		{
			return y - slope * x;
		}

		/// <summary>
		/// Rejects NaN, zero and negative arguments with an exception instead of letting Math.Log10
		/// return NaN or negative infinity.
		/// </summary>
		private static double CheckedLog10(double x)
		{
			if (double.IsNaN(x) || x <= 0.0)
			{
				throw new InvalidOperationException("The argument of the Log10() function must be greater than zero.");
			}
			return Math.Log10(x);
		}

		/// <summary>
		/// A frequency in Hz (X) and a level (Y). Here NaN in both fields marks a missing point.
		/// </summary>
		private struct XYPair
		{
			public double X;
			public double Y;
		}
	}
}
