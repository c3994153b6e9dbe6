/*
 * Turns each change of the manual gain acclimation experience level into per-channel gain changes
 * on the fitting presets. The position-changed handler ignores deserialization and Unknown, and
 * surrounds moves into or out of TransitionFromElroto with calls to the competitive-fit processor.
 * CalculateAndApplyExperienceLevel splits a jump of more than one level into adjacent steps. Each
 * step asks the calculator for a change spectrum and applies it to the star-normal preset first,
 * then to the other enabled fitting presets. For every product channel, the extreme scaled
 * spectrum value inside the channel's frequency range is added to that preset's gain positions.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
  /// <summary>
  /// Applies experience-level changes as gain offsets on every enabled preset, and switches
  /// competitive-fit mode on and off when the level enters or leaves TransitionFromElroto.
  /// </summary>
  public class ManualGainAcclimationSubService : IManualGainAcclimationSubService
  {
    // Services
    [SubMembersNeedDependencies]
    private IGainAcclimationChangeCalculator _spectrumCalculator;
    /// <summary>
    /// Supplies the enter and leave calls made when the level crosses TransitionFromElroto.
    /// </summary>
    [SubMembersNeedDependencies]
    private ICompetitiveFitProcessor _competitiveFitProcessor;

    [NeedsDependency]
    private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;

    // Features
    private readonly IManualGainAcclimationServiceAccess _manualGainAcclimationFeature;
    /// <summary>
    /// Channel frequency bounds and the channel count come from here, and each channel index is
    /// also used to index the Meco feature's per-channel gain adjustments.
    /// </summary>
    private IChannelConfiguration _channelConfiguration;
    private IPresetConfiguration _presetConfiguration;
    private IMecoFeature _mecoFeature;
    private IEnvironmentsFeature _environmentsFeature;
    private IPresetLinkingFeature _presetLinkingFeature;
    private IPresetEnabledFeature _presetEnabledFeature;

    #region Constructors

    public ManualGainAcclimationSubService(IManualGainAcclimationServiceAccess manualGainAcclimationSubFeature,
      IMecoFeature mecoFeature,
      IEnvironmentsFeature environmentsFeature,
      IPresetLinkingFeature presetLinkingFeature,
      IPresetEnabledFeature presetEnabledFeature,
      IGainAcclimationChangeCalculator spectrumCalculator,
      IChannelConfiguration channelConfiguration,
      IPresetConfiguration presetConfiguration,
      ICompetitiveFitProcessor competitiveFitProcessor)
    {
      _manualGainAcclimationFeature = manualGainAcclimationSubFeature.ThrowIfNull("manualGainAcclimationSubFeature");
      _mecoFeature = mecoFeature.ThrowIfNull("mecoFeature");
      _environmentsFeature = environmentsFeature.ThrowIfNull("environmentsFeature");
      _presetLinkingFeature = presetLinkingFeature.ThrowIfNull("presetLinkingFeature");
      _presetEnabledFeature = presetEnabledFeature.ThrowIfNull("presetEnabledFeature");
      _spectrumCalculator = spectrumCalculator.ThrowIfNull("spectrumCalculator");
      _channelConfiguration = channelConfiguration.ThrowIfNull("channelConfiguration");
      _presetConfiguration = presetConfiguration.ThrowIfNull("presetConfiguration");
      _competitiveFitProcessor = competitiveFitProcessor.ThrowIfNull("competitiveFitProcessor");

      // This subscription is what triggers every transition, since the private methods below are
      // reached only through its handler.
      _manualGainAcclimationFeature.ExperienceLevel.PositionChanged += ExperienceLevel_PositionChanged;
    }

    #endregion Constructors

    #region Private Methods

    /// <summary>
    /// Entering TransitionFromElroto applies gain as if the target were Experienced and only then
    /// enters competitive fit. Leaving it first leaves competitive fit and then applies gain from
    /// the old position, which the next method reads as Experienced. Example: Novice to
    /// TransitionFromElroto applies Novice→Familiar→Experienced and then enters competitive fit.
    /// </summary>
    private void ExperienceLevel_PositionChanged(object sender, PositionChangedEventArgs<GainExperience> e)
    {
      // Returning here keeps a level restored during deserialization from triggering any gain
      // change.
      if (e.IsDeserializing)
        return;

      // Unknown never reaches the calculation, so no offset is applied and competitive fit is left
      // as it is, even when the old position was TransitionFromElroto.
      if (e.NewPosition == GainExperience.Unknown)
        return;
      else if (e.NewPosition == GainExperience.TransitionFromElroto)
      {
        CalculateAndApplyExperienceLevel(e.OldPosition, GainExperience.Experienced);
        _competitiveFitProcessor.EnterCompetitiveFit();
      }
      else if (e.OldPosition == GainExperience.TransitionFromElroto)
      {
        _competitiveFitProcessor.LeaveCompetitiveFit();
        CalculateAndApplyExperienceLevel(e.OldPosition, e.NewPosition);
      }
      else
      {
        // Covers moves whose old position is not TransitionFromElroto. Example: Unknown to Novice
        // is read below as Experienced to Novice, which runs Experienced→Familiar→Novice.
        CalculateAndApplyExperienceLevel(e.OldPosition, e.NewPosition);
      }
    }

    // A map to store the gain experience as an integer
    private Dictionary<GainExperience, int> _levelValuesAsInt = new Dictionary<GainExperience, int>
    {
      { GainExperience.Novice, 1},
      { GainExperience.Familiar, 2},
      { GainExperience.Experienced, 3},
      { GainExperience.ExtraGain, 4}
    };

    /// <summary>
    /// Runs the whole change inside one suppression transaction, so listeners see one model change
    /// rather than one per step. Any old position outside the level map (Unknown,
    /// TransitionFromElroto) is treated as Experienced. Example: Novice to ExtraGain runs
    /// Novice→Familiar, Familiar→Experienced, Experienced→ExtraGain.
    /// </summary>
    private void CalculateAndApplyExperienceLevel(GainExperience oldPosition, GainExperience newPosition)
    {
      using (_modelChangedEventSuppressor.BeginTransaction())
      {
        oldPosition = (_levelValuesAsInt.ContainsKey(oldPosition)) ? oldPosition : GainExperience.Experienced;

        // Make a step-by-step transition between the experience levels
        if (oldPosition == GainExperience.Novice)
        {
          // Novice to ExtraGain needs two intermediate steps, after which oldPosition is
          // Experienced and the final call does Experienced→ExtraGain.
          if (newPosition == GainExperience.ExtraGain)
          {
            GainExperience nextStep = GainExperience.Familiar;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
            nextStep = GainExperience.Experienced;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
          }
          else if (newPosition == GainExperience.Experienced)
          {
            GainExperience nextStep = GainExperience.Familiar;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
          }
        }
        else if (oldPosition == GainExperience.Familiar)
        {
          // Familiar to Novice and Familiar to Experienced have no intermediate step and go
          // straight to the final call.
          if (newPosition == GainExperience.ExtraGain)
          {
            GainExperience nextStep = GainExperience.Experienced;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
          }
        }
        else if (oldPosition == GainExperience.Experienced)
        {
          // Experienced to Familiar and Experienced to ExtraGain are single steps, and only
          // Experienced to Novice passes through Familiar.
          if (newPosition == GainExperience.Novice)
          {
            GainExperience nextStep = GainExperience.Familiar;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
          }
        }
        else if (oldPosition == GainExperience.ExtraGain)
        {
          // ExtraGain to Novice passes through Experienced and Familiar, so the final call does
          // Familiar→Novice.
          if (newPosition == GainExperience.Novice)
          {
            GainExperience nextStep = GainExperience.Experienced;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
            nextStep = GainExperience.Familiar;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
          }
          else if (newPosition == GainExperience.Familiar)
          {
            GainExperience nextStep = GainExperience.Experienced;
            PerformExperienceLevelTransition(oldPosition, nextStep);

            oldPosition = nextStep;
          }
        }

        // Always runs, from the last intermediate level or the original one to the target. A
        // same-level request such as Familiar to Familiar also arrives here, with equal positions.
        PerformExperienceLevelTransition(oldPosition, newPosition);
      }
    }

    /// <summary>
    /// Both positions must be among the four mapped levels, because the map indexer throws
    /// KeyNotFoundException otherwise. The spectrum is fetched once per step and shared by all
    /// presets.
    /// </summary>
    private void PerformExperienceLevelTransition(GainExperience oldPosition, GainExperience newPosition)
    {
      Spectrum twoDecibelGranularityPositionChangeCurve = _spectrumCalculator.GetTwoDecibelGranularityPositionChangeSpectrum(oldPosition, newPosition);

      // Example: Familiar (2) to Experienced (3) gives 1 > 0, so gain is increasing. Equal levels
      // give 0 and count as not increasing.
      bool isGainIncreasing = _levelValuesAsInt[newPosition] - _levelValuesAsInt[oldPosition] > 0;

      bool modifiedFeaturePreset = false;
      foreach (var presetIndex in GetEnabledPresetsWithStarNormalFirst())
      {
        // Among linked presets, only the first one in the order receives the offset and later
        // linked presets are skipped, while every unlinked preset is changed. Because star-normal
        // comes first, a linked star-normal preset is the linked preset that gets changed.
        if (_presetLinkingFeature.FeaturePresets[presetIndex].IsPresetLinked.Position)
        {
          if (modifiedFeaturePreset)
            continue;

          modifiedFeaturePreset = true;
        }

        PerformExperienceLevelOffsetOnPreset(presetIndex, twoDecibelGranularityPositionChangeCurve, isGainIncreasing);
      }
    }

    /// <summary>
    /// Star-normal is always added first, without checking whether it is enabled or a fitting
    /// preset. The rest are the enabled fitting presets in PresetIndexes order, with star-normal
    /// excluded so it is not changed twice.
    /// </summary>
    private IEnumerable<int> GetEnabledPresetsWithStarNormalFirst()
    {
      var resultList = new List<int>();

      var starNormalIndex = _environmentsFeature.GetStarNormalPresetIndex();
      resultList.Add(starNormalIndex);

      resultList.AddRange(_presetEnabledFeature.FeaturePresets.PresetIndexes
        .Where(i => _presetConfiguration.FittingPresets.Contains(i) && i != starNormalIndex && _presetEnabledFeature.FeaturePresets[i].IsPresetEnabled.Position));

      return resultList;
    }

    private void PerformExperienceLevelOffsetOnPreset(int presetIndex, Spectrum twoDecibelGranularityPositionChangeCurve, bool isGainIncreasing)
    {
      int numberOfChannels;
      int multiplier;
      // The multiplier converts spectrum values into gain positions: one dB per position doubles
      // them and two dB per position keeps them. Any other step size throws before any gain of
      // this preset is changed.
      switch (_mecoFeature.ChangeInDbPerGainPosition)
      {
        case 1:
          multiplier = 2;
          break;
        case 2:
          multiplier = 1;
          break;
        default:
          throw new InvalidOperationException($"{nameof(IMecoFeature.ChangeInDbPerGainPosition)} value of {_mecoFeature.ChangeInDbPerGainPosition} is not expected.");
      }

      { // Scoping block
        numberOfChannels = _channelConfiguration.MecoProductChannels.Count;
        for (int channelNumber = 0; channelNumber < numberOfChannels; channelNumber++)
        {
          var lowerFrequencyBound = _channelConfiguration.MecoProductChannels[channelNumber].LowFrequency;
          var upperFrequencyBound = _channelConfiguration.MecoProductChannels[channelNumber].HighFrequency;

          // Only spectrum frequencies within the channel's inclusive low and high bounds count. If
          // none fall inside, Min or Max on the empty sequence throws InvalidOperationException.
          IEnumerable<double> values = twoDecibelGranularityPositionChangeCurve.Keys
            .Where(freq => freq >= lowerFrequencyBound && freq <= upperFrequencyBound)
            .Select(freq => twoDecibelGranularityPositionChangeCurve[freq] * multiplier);

          // An increasing level takes the smallest scaled value in the band and a decreasing one
          // the largest. Example: values -1 and 0.5 at one dB per position become -2 and 1, so
          // increasing gives -2 and decreasing gives 1.
          var maximumChangeEffectOnChannel = (isGainIncreasing) ? values.Min() : values.Max();
          // A zero result leaves the channel untouched.
          if (maximumChangeEffectOnChannel == default(double))
            continue;

          // Change the gain of the feature preset
          if (_mecoFeature.FeaturePresets[presetIndex].GetIsDedicatedMusicEnabled() &&
            _environmentsFeature.FeaturePresets[presetIndex].Environment.Position == EnvironmentName.Music)
          {
            var unconstrainedGainSoftAdjustment = _mecoFeature.FeaturePresets[presetIndex].UnconstrainedGainSoft[channelNumber];
            var unconstrainedGainLoudAdjustment = _mecoFeature.FeaturePresets[presetIndex].UnconstrainedGainLoud[channelNumber];

            // The cast truncates toward zero, so 1.5 becomes 1 and -1.5 becomes -1. The sum goes
            // through SetClosestEnabledPosition rather than being assigned directly.
            var newUnconstrainedGainSoftValue = unconstrainedGainSoftAdjustment.Position + (int)maximumChangeEffectOnChannel;
            var newUnconstrainedGainLoudValue = unconstrainedGainLoudAdjustment.Position + (int)maximumChangeEffectOnChannel;
            unconstrainedGainSoftAdjustment.SetClosestEnabledPosition(newUnconstrainedGainSoftValue);
            unconstrainedGainLoudAdjustment.SetClosestEnabledPosition(newUnconstrainedGainLoudValue);
          }
          else
          {
            var allGainsAdjustment = _mecoFeature.FeaturePresets[presetIndex].AllGains[channelNumber];
            allGainsAdjustment.SetClosestEnabledPosition(allGainsAdjustment.Position + (int)maximumChangeEffectOnChannel);
          }
        }
      }
    }

    #endregion Private Methods
  }
}
