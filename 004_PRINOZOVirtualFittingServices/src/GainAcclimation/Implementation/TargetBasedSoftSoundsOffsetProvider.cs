/*
 * Builds the gain acclimation offset spectrum for an experience level from a speech target
 * generated for the star-normal preset. Soft and moderate real-ear SPL output spectra are taken
 * from that one target. Experienced and ExtraGain scale the soft spectrum, Familiar takes the
 * point halfway from moderate to soft, and Novice uses the moderate spectrum. The result is
 * adapted to the Broadband24 definition, and when target generation fails GetOffset returns null
 * instead.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.FormattableString;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
  public class TargetBasedSoftSoundsOffsetProvider : IGainAcclimationOffsetProvider
  {
    #region Properties

    public SpectrumDefinition SpectrumDefinition => SpectrumDefinition.Broadband24;

    #endregion Properties

    #region Infrastructure

    [NeedsDependency]
    private readonly ITargetGenerationService _targetGenerationService;

    #endregion Infrastructure

    #region Private Fields
    private IEnvironmentsFeature _environments;
    /// <summary>
    /// These are the levels GetOffset accepts, so Unknown and TransitionFromElroto are rejected
    /// with ArgumentOutOfRangeException.
    /// </summary>
    private List<GainExperience> _allowedLevels = new List<GainExperience>()
    {
      GainExperience.Novice, GainExperience.Familiar, GainExperience.Experienced, GainExperience.ExtraGain
    };

    #endregion Private Fields

    #region Constructors

    public TargetBasedSoftSoundsOffsetProvider(IEnvironmentsFeature environments)
    {
      _environments = environments.ThrowIfNull(nameof(environments));
    }

    #endregion Constructors

    #region IGainAcclimationOffsetProvider
    public Spectrum GetOffset(GainExperience experienceLevel)
    {
      if (!_allowedLevels.Contains(experienceLevel))
        throw new ArgumentOutOfRangeException(nameof(experienceLevel), Invariant($"Experience level {experienceLevel}"));

      var starNormalPresetIndex = _environments.GetStarNormalPresetIndex();
      Spectrum result;
      if (TryGetExperienceLevelSpectrum(starNormalPresetIndex, experienceLevel, out result))
      {
        // Adapting happens only on success, so the failure path returns the null spectrum
        // unchanged.
        result = result.AdaptTo(SpectrumDefinition);
      }

      return result;
    }

    private bool TryGetExperienceLevelSpectrum(int preset, GainExperience experienceLevel, out Spectrum offsetSpectrum)
    {
      Spectrum softSpectrum;
      Spectrum moderateSpectrum;
      if (!TryGetSoftAndModerateTargetSpectrum(preset, out softSpectrum, out moderateSpectrum))
      {
        offsetSpectrum = null;
        return false;
      }
      
      if (experienceLevel == GainExperience.ExtraGain || experienceLevel == GainExperience.Experienced)
      {
        // The scaling coefficient for each of these two levels comes from
        // TargetBasedTwentyFourChannelOffsetProvider.
        offsetSpectrum = softSpectrum * TargetBasedTwentyFourChannelOffsetProvider.GetScalingCoefficient(experienceLevel);
      }
      else if (experienceLevel == GainExperience.Familiar)
      {
        var moderateLevels = moderateSpectrum.Levels;
        // Per band this is moderate + (soft − moderate) / 2, so soft 30 and moderate 20 give 25.
        // Moderate levels are indexed by the soft spectrum's positions, and the soft definition is
        // kept.
        var result = softSpectrum.Levels.Select((sl, i) => moderateLevels[i] + (sl - moderateLevels[i]) / 2.0).AsReadOnlyList();
        offsetSpectrum = new Spectrum(result, softSpectrum.Definition);
      }
      else if (experienceLevel == GainExperience.Novice)
      {
        offsetSpectrum = moderateSpectrum;
      }
      else
      {
        // Reached only when a level outside the four is passed directly, since GetOffset filters
        // levels first.
        throw new ArgumentOutOfRangeException(nameof(experienceLevel), Invariant($"Experience level {experienceLevel}"));
      }

      return true;
    }

    private bool TryGetSoftAndModerateTargetSpectrum(int preset, out Spectrum softSpectrum, out Spectrum moderateSpectrum)
    { 
      ITarget target;
      try
      {
        // The 50 and 65 input levels are read back below as the Soft and Moderate categories of
        // the target.
        target = _targetGenerationService?.GenerateTarget(preset, new[] { 50, 65 },
          CouplerMode.RealEar, LevelUnit.Spl, InputStimulusType.Speech, 0, null);
      }
      catch
      {
        // Any exception from target generation becomes a false result, which GetOffset passes on
        // as a null spectrum.
        softSpectrum = null;
        moderateSpectrum = null;
        return false;
      }

      softSpectrum = target[InputLevelCategory.Soft].GetOutputSpectrum(Bandwidth.BroadbandResults);
      moderateSpectrum = target[InputLevelCategory.Moderate].GetOutputSpectrum(Bandwidth.BroadbandResults);

      return true;
    }

    #endregion IGainAcclimationOffsetProvider
  }
}
