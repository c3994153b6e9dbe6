using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;

namespace ProFit.Application.FittingLogicCore.Utilities
{
  /// <summary>
  /// Compares the modelled soft, medium and loud responses with the targets for the same levels and
  /// returns one RMS value.
  /// </summary>
  public class RMSErrorCalculator
  {
    /// <summary>
    /// Sentinel callers can use when no error is known; this class never returns it and returns 0
    /// when model curves are missing.
    /// </summary>
    public const double UnknownRMSError = -1;

    /// <summary>
    /// Calculates the RMS fitting error from the model of the current FI to the Target.
    /// </summary>
    /// <param name="fi">The fitting instrument</param>
    /// <param name="getModelInputSource">The Delegate to retrieve the MecoModelInputSource for the model curves</param>
    /// <returns>The total RMS error of the current model vs target.</returns>
    public static double CalculateRMSError(IFittingInstrument fi, Func<MecoModelInputSource> getModelInputSource)
    {
      Spectrum[] responses;

      try
      {
        // The level unit decides whether gain or output curves are compared; targets are always
        // output spectra.
        responses = fi.ModelAndTargetParameters.LevelUnit == LevelUnit.Gain
          ? [fi.GetModelCurves<ModelGainSpectrums>(getModelInputSource(), false)!.SoftSpectrum,
            fi.GetModelCurves<ModelGainSpectrums>(getModelInputSource(), false)!.MediumSpectrum,
            fi.GetModelCurves<ModelGainSpectrums>(getModelInputSource(), false)!.LoudSpectrum]
          : [fi.GetModelCurves<ModelOutputSpectrums>(getModelInputSource(), false)!.SoftSpectrum,
            fi.GetModelCurves<ModelOutputSpectrums>(getModelInputSource(), false)!.MediumSpectrum,
            fi.GetModelCurves<ModelOutputSpectrums>(getModelInputSource(), false)!.LoudSpectrum];
      }
      catch (NullReferenceException)
      {
        // A missing model curve makes the result 0, which looks the same as a perfect match.
        return 0;
      }

      // Don't count the 8K target unless it exists on the instrument.
      var highestFreqForRMSCalculation = fi.VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Last().ModelCenterFrequency;

      // Only firmware channels up to the highest product channel's centre frequency are kept, so
      // targets above the instrument's range are left out.
      var targetMatchFrequencies = fi.VirtualHearingAid.ChannelConfiguration.MecoFirmwareChannels
        .Select(a => a.ModelCenterFrequency).Where(f => f <= highestFreqForRMSCalculation);

      var targets = new[]
        {
          fi.Target[InputLevelCategory.Soft].GetOutputSpectrum(Bandwidth.Full),
          fi.Target[InputLevelCategory.Medium].GetOutputSpectrum(Bandwidth.Full),
          fi.Target[InputLevelCategory.Loud].GetOutputSpectrum(Bandwidth.Full)
        };

      // Responses keep their own frequencies while targets are moved to the channel frequencies;
      // RootMeanSquareCalculator receives both lists in soft, medium, loud order.
      var responsesToUse = CloneResponsesToSpectrums(responses);
      var targetsToUse = CloneTargetsToSpectrums(targets, targetMatchFrequencies);

      return RootMeanSquareCalculator.Calculate(responsesToUse, targetsToUse);
    }

    /// <summary>
    /// Clones the targets to spectrums with a new SpectrumDefinition based upon the specified targetMatchFrequencies.
    /// </summary>
    /// <param name="targets">The targets.</param>
    /// <param name="targetMatchFrequencies">The target match frequencies.</param>
    /// <returns>For each target spectrum, returns a new clone of the spectrum with a new specturmDefinition.</returns>
    private static IReadOnlyList<Spectrum> CloneTargetsToSpectrums(Spectrum[] targets, IEnumerable<int> targetMatchFrequencies)
    {
      var requiredDefinitionForFit = new SpectrumDefinition(targetMatchFrequencies);

      List<Spectrum> clonedSpectrums = [];

      foreach (var targetSpectrum in targets)
      {
        // Clone into a new spectrum with all its values and the new SpectrumDefinition.
        Spectrum clonedSpectrum = new(targetSpectrum.Values, new SpectrumDefinition(targetSpectrum.Keys));
        // ExtrapolationMethod.None means channel frequencies outside the target's frequency range
        // are not filled by extrapolation.
        clonedSpectrums.Add(clonedSpectrum.AdaptWithInterpolation(requiredDefinitionForFit,
          InterpolationAlgorithm.PchipSpline, ExtrapolationMethod.None));
      }

      return clonedSpectrums;
    }

    /// <summary>
    /// Clones the responses to spectrums.
    /// </summary>
    /// <param name="responses">The responses.</param>
    /// <returns>For each response spectrum, returns a new clone of the spectrum with a new spectrumDefinition.</returns>
    private static IReadOnlyList<Spectrum> CloneResponsesToSpectrums(Spectrum[] responses)
    {
      List<Spectrum> clonedSpectrums = [];

      foreach (var spectrum in responses)
      {
        // Clone into a new spectrum with all its values and the new SpectrumDefinition.
        Spectrum clonedSpectrum = new(spectrum.Values, new SpectrumDefinition(spectrum.Keys));
        clonedSpectrums.Add(clonedSpectrum);
      }

      return clonedSpectrums;
    }
  }
}
