/*
 * Sets the frequency translation enable state, gain and bandwidth positions of hearing-aid presets
 * during best fit. It works from the paired audiogram candidacy, an optional directionality
 * eligibility check and the preset's environment. ApplyBestFitSingle decides one preset's state,
 * and ApplyBestFitAll runs it for the star normal preset before copying that preset's positions to
 * the affected presets and the other side. The instance flag
 * _isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled is reset and set in
 * ApplyBestFitSingle and then read and widened in ApplyBestFitAll, so that order matters. Every
 * copy to another preset goes through SyncFrequencyTranslationPositions, which does nothing while
 * mirror changes are suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYNORIA.FenleRel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;
using JetBrains.Annotations;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
  /// <inheritdoc />
  public class FrequencyTranslationBestFitSubService : BestFitSubServiceBase, IDependencyResolutionListener
  {
    /// <summary>
    /// Bandwidth position picked when this side's own audiogram is a Normal candidate; borderline
    /// candidates get the narrower position 2.
    /// </summary>
    private const int BestFitNormalCandidateBandwidthPosition = 4;
    private const int BestFitBorderCandidateBandwidthPosition = 2;
    /// <summary>
    /// Gain position written whenever the paired candidacy counts as a frequency translation
    /// candidate; non-candidates get 0.
    /// </summary>
    private const int BestFitGainPosition = 3;
    /// <summary>
    /// True when the last ApplyBestFitSingle call switched its preset from off to on;
    /// ApplyBestFitAll may also set it when an affected preset would switch on.
    /// </summary>
    private bool _isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled;
    /// <summary>
    /// Fixed at construction; when true, best fit only turns the preset off, and
    /// OnDependenciesResolved copies the value onto the feature.
    /// </summary>
    private readonly bool _forceFrequencyTranslationOffDuringBestFit;

    [UsedImplicitly]
    [NeedsDependency]
    private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;
    [UsedImplicitly]
    [NeedsDependency]
    private readonly IFrequencyTranslationModelingService _frequencyTranslationModelingService;
    [UsedImplicitly]
    [NeedsDependency]
    private readonly IEnvironmentsFeature _environmentFeature;
    [UsedImplicitly]
    [NeedsDependency]
    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
    [UsedImplicitly]
    [NeedsDependency]
    private readonly IPatientInformationFeature _patientInformationFeature;
    /// <summary>
    /// Optional; when it is null, the directionality eligibility check in
    /// DoesFrequencyTranslationCandidacyApplyToPreset is skipped.
    /// </summary>
    [UsedImplicitly]
    [NeedsDependency(Required = false)]
    private readonly IDirectionalityFeature _directionalityFeature;
    [UsedImplicitly]
    [NeedsDependency]
    private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;
     /// <summary>
     /// Accessed with the null-conditional operator, so a missing other-side feature just means
     /// nothing is mirrored.
     /// </summary>
     [UsedImplicitly]
    [NeedsBinauralDependency]
    private readonly IFrequencyTranslationFeature _otherSideFrequencyTranslationFeature;
     /// <summary>
     /// When null, the candidacy check treats the other side as having this side's candidacy.
     /// </summary>
     [UsedImplicitly]
    [NeedsBinauralDependency]
    private readonly IFrequencyTranslationModelingService _otherSideFrequencyTranslationModelingService;

    public FrequencyTranslationBestFitSubService(bool forceFrequencyTranslationOffDuringBestFit)
    {
      _forceFrequencyTranslationOffDuringBestFit = forceFrequencyTranslationOffDuringBestFit;
    }

    /// <inheritdoc />
    public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
    {
      // Rejects negative indexes before any preset collection is indexed.
      presetIndex.ThrowIfNegative(nameof(presetIndex));
      // Reset on every call so the flag describes only this preset.
      _isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled = false;
      IFrequencyTranslationFeaturePreset frequencyTranslationPreset = _frequencyTranslationFeature.FeaturePresets[presetIndex];

      // Forced-off mode skips candidacy, gain and bandwidth entirely and leaves them at their
      // current positions.
      if (_forceFrequencyTranslationOffDuringBestFit)
      {
        frequencyTranslationPreset.IsFrequencyTranslationEnabled.SetPositionEvenIfDisabled(false);
        return;
      }

      // A false result leaves the preset untouched; the out value records whether both sides are
      // candidates.
      if (!DoesFrequencyTranslationCandidacyApplyToPreset(_frequencyTranslationFeature, _frequencyTranslationModelingService, _otherSideFrequencyTranslationModelingService, _directionalityFeature, presetIndex, out bool areBothSidesFrequencyTranslationCandidates))
        return;

      var binauralCandidacy = _frequencyTranslationModelingService.GetThePairedFrequencyTranslationCandidacy(presetIndex);
      // Null when there is no other side, which SyncFrequencyTranslationPositions and
      // SetOtherSideEnabledState both tolerate.
      var otherSideFrequencyTranslationPreset = _otherSideFrequencyTranslationFeature?.FeaturePresets[presetIndex];

      // Not both candidates: gain and bandwidth are still stored, but the feature is switched off,
      // and the result is mirrored to the other side.
      if (!areBothSidesFrequencyTranslationCandidates)
      {
        frequencyTranslationPreset.FrequencyTranslationGain.SetPositionEvenIfDisabled(GetBestFitGainPosition(binauralCandidacy));
        frequencyTranslationPreset.FrequencyTranslationBandwidth.SetPositionEvenIfDisabled(GetBestFitBandwidthPosition(binauralCandidacy, patientAgeGroup));
        frequencyTranslationPreset.IsFrequencyTranslationEnabled.SetPositionEvenIfDisabled(false);
        SyncFrequencyTranslationPositions(frequencyTranslationPreset, otherSideFrequencyTranslationPreset, _mirrorChangesSuppressor);
      }
      else
      {
        // Records an off-to-on transition before the position is overwritten; if the preset was
        // already on, this stays false.
        _isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled = !frequencyTranslationPreset.IsFrequencyTranslationEnabled.Position;
        frequencyTranslationPreset.IsFrequencyTranslationEnabled.Position = true;
        frequencyTranslationPreset.FrequencyTranslationGain.Position = GetBestFitGainPosition(binauralCandidacy);
        frequencyTranslationPreset.FrequencyTranslationBandwidth.Position = GetBestFitBandwidthPosition(binauralCandidacy, patientAgeGroup);
        // Mirroring happens only in monaural context and only on a fresh turn-on, so an
        // already-enabled preset keeps the other side's own values.
        if (bestFitSideContext == BestFitSideContext.Monaural && _isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled)
        {
          SyncFrequencyTranslationPositions(frequencyTranslationPreset, otherSideFrequencyTranslationPreset, _mirrorChangesSuppressor);
        }
      }

      // Streaming overrides every decision above: the preset is switched off after its gain and
      // bandwidth are set, and in monaural context the other side is switched off too.
      if (_environmentFeature.FeaturePresets[presetIndex].Environment.Position == EnvironmentName.Streaming)
      {
        frequencyTranslationPreset.IsFrequencyTranslationEnabled.SetPositionEvenIfDisabled(false);
        SetOtherSideEnabledState(bestFitSideContext, otherSideFrequencyTranslationPreset, false, _mirrorChangesSuppressor);
      }
    }

    /// <summary>
    /// This method contains the common logic, across both monaural and binaural, for determining if frequency translation
    /// fitting will be enabled on a particular preset.
    /// </summary>
    public static bool WillFrequencyTranslationBeTurnedOn(IFrequencyTranslationFeature frequencyTranslationFeature,
      IFrequencyTranslationModelingService frequencyTranslationModelingService, IFrequencyTranslationModelingService otherSideFrequencyTranslationModelingService,
      IDirectionalityFeature directionalityFeature, EnvironmentName environmentName, int presetIndex)
    {
      // Gives the same answer as the enable decision in ApplyBestFitSingle: candidacy applies,
      // both sides are candidates, and the environment is not streaming.
      if (DoesFrequencyTranslationCandidacyApplyToPreset(frequencyTranslationFeature, frequencyTranslationModelingService, otherSideFrequencyTranslationModelingService, directionalityFeature, presetIndex, out bool areBothSidesFrequencyTranslationCandidates) &&
          areBothSidesFrequencyTranslationCandidates
          && environmentName != EnvironmentName.Streaming)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns false when best fit should not touch the preset;
    /// areBothSidesFrequencyTranslationCandidates is false on the early exit.
    /// </summary>
    private static bool DoesFrequencyTranslationCandidacyApplyToPreset(IFrequencyTranslationFeature frequencyTranslationFeature,
      IFrequencyTranslationModelingService frequencyTranslationModelingService, IFrequencyTranslationModelingService otherSideFrequencyTranslationModelingService,
      IDirectionalityFeature directionalityFeature, int presetIndex, out bool areBothSidesFrequencyTranslationCandidates)
    {
      // Exits when forcing is on, the index is not a known preset, or the enable control is
      // disabled for this preset.
      if (frequencyTranslationFeature.ForceFrequencyTranslationOffDuringBestFit || !frequencyTranslationFeature.FeaturePresets.PresetIndexes.Contains(presetIndex)
          || !frequencyTranslationFeature.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled.Enabled)
      {
        areBothSidesFrequencyTranslationCandidates = false;
        return false;
      }
      
      var thisSideCandidacy = frequencyTranslationModelingService.GetThePairedFrequencyTranslationCandidacy(presetIndex);
      // With no other-side service, the paired check reduces to this side's candidacy alone.
      var otherSideCandidacy = otherSideFrequencyTranslationModelingService != null ? otherSideFrequencyTranslationModelingService.GetThePairedFrequencyTranslationCandidacy(presetIndex) : thisSideCandidacy;

      areBothSidesFrequencyTranslationCandidates = thisSideCandidacy.IsFrequencyTranslationCandidate() && otherSideCandidacy.IsFrequencyTranslationCandidate();
      
      // The cast yields null for presets that lack the internal access interface, which skips the
      // check below.
      var directionalityPreset = directionalityFeature?.FeaturePresets[presetIndex] as IDirectionalityFeaturePresetInternalAccess;
      // When both sides are candidates and the preset is eligible under
      // IsEligibleForDnnSaIgnoringFrequencyTranslation, best fit leaves frequency translation
      // alone.
      if (directionalityPreset != null && directionalityPreset.IsEligibleForDnnSaIgnoringFrequencyTranslation && areBothSidesFrequencyTranslationCandidates)
      {
        return false;
      }

      return true;
    }

    public override void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
    {
      // Runs first so the star normal preset is decided and the change flag is reset before the
      // affected presets are examined.
      ApplyBestFitSingle(starNormalPresetIndex, target, patientAgeGroup, bestFitSideContext, preferences);

      if (_forceFrequencyTranslationOffDuringBestFit)
        return;


      var starNormalFrequencyTranslationPreset = _frequencyTranslationFeature.FeaturePresets[starNormalPresetIndex];
       // In any other context, only the star normal preset changes; affected presets are not
       // synced here.
       if (bestFitSideContext == BestFitSideContext.Monaural)
       {
         // Even when the star preset was not newly enabled, a sync is still needed if any
         // non-streaming affected preset is currently off but could be switched on.
         if (!_isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled)
         {
            if (starNormalFrequencyTranslationPreset.IsFrequencyTranslationEnabled.Position)
            {
              foreach (int affectedPresetIndex in affectedPresetIndexes)
              {
                IFrequencyTranslationFeaturePreset frequencyTranslationPreset = _frequencyTranslationFeature.FeaturePresets[affectedPresetIndex];
                if (_environmentFeature.FeaturePresets[affectedPresetIndex].Environment.Position != EnvironmentName.Streaming 
                    && frequencyTranslationPreset.IsFrequencyTranslationEnabled.Enabled && !frequencyTranslationPreset.IsFrequencyTranslationEnabled.Position)
                {
                  _isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled = true;
                  break;
                }
              }
            }
         }

         // Syncing happens when something turns on, or when the star preset ended up off, so that
         // every affected preset is switched off as well.
         if (_isAtLeastOneFrequencyTranslationPresetOfThisSideChangedToEnabled || !starNormalFrequencyTranslationPreset.IsFrequencyTranslationEnabled.Position)
         {
            var otherSideFrequencyTranslationPreset = _otherSideFrequencyTranslationFeature?.FeaturePresets[starNormalPresetIndex];
            SyncFrequencyTranslationPositions(starNormalFrequencyTranslationPreset,
              otherSideFrequencyTranslationPreset, _mirrorChangesSuppressor);

            // Copies the star preset's positions to each affected preset on this side and, where
            // present, on the other side, including streaming presets, since the sync does not
            // check the environment.
            foreach (int affectedPresetIndex in affectedPresetIndexes)
            {
              var frequencyTranslationPreset = _frequencyTranslationFeature.FeaturePresets[affectedPresetIndex];
              SyncFrequencyTranslationPositions(starNormalFrequencyTranslationPreset, frequencyTranslationPreset,
                _mirrorChangesSuppressor);

              if (_otherSideFrequencyTranslationFeature != null)
              {
                var otherFrequencyTranslationPreset = _otherSideFrequencyTranslationFeature.FeaturePresets[affectedPresetIndex];
                SyncFrequencyTranslationPositions(starNormalFrequencyTranslationPreset, otherFrequencyTranslationPreset,
                  _mirrorChangesSuppressor);
              }
            }
         }
       }
    }

    /// <summary>
    /// Copies enable, gain and bandwidth from source to target, ignoring whether each control is
    /// enabled; it is a no-op for a null target or while mirror changes are suppressed.
    /// </summary>
    private static void SyncFrequencyTranslationPositions(IFrequencyTranslationFeaturePreset sourcePreset, IFrequencyTranslationFeaturePreset targetPreset, IMirrorChangesSuppressor mirrorChangesSuppressor)
    {
      if (targetPreset == null || mirrorChangesSuppressor.AreMirrorChangesSuppressed)
        return;

      targetPreset.IsFrequencyTranslationEnabled.SetPositionEvenIfDisabled(sourcePreset.IsFrequencyTranslationEnabled.Position);
      targetPreset.FrequencyTranslationGain.SetPositionEvenIfDisabled(sourcePreset.FrequencyTranslationGain.Position);
      targetPreset.FrequencyTranslationBandwidth.SetPositionEvenIfDisabled(sourcePreset.FrequencyTranslationBandwidth.Position);
    }

    /// <summary>
    /// Changes only the other side's enable state, and only in monaural context; TrySetPosition is
    /// used here, unlike the sync helper.
    /// </summary>
    private static void SetOtherSideEnabledState(BestFitSideContext context, IFrequencyTranslationFeaturePreset otherSideFrequencyTranslationPreset, bool enable, IMirrorChangesSuppressor mirrorChangesSuppressor)
    {
      if (context == BestFitSideContext.Monaural && otherSideFrequencyTranslationPreset != null && !mirrorChangesSuppressor.AreMirrorChangesSuppressed)
      {
        otherSideFrequencyTranslationPreset.IsFrequencyTranslationEnabled.TrySetPosition(enable);
      }
    }

    /// <summary>
    /// The paired candidacy only gates the result: None gives 0. Otherwise the bandwidth comes from
    /// this side's own conduction thresholds for the configured side and age group, so Borderline
    /// gives 2, Normal gives 4 and anything else gives 0.
    /// </summary>
    private int GetBestFitBandwidthPosition(FrequencyTranslationAudiogramCandidacy binauralCandidacy, PatientAgeGroup patientAgeGroup)
    {
      if (binauralCandidacy == FrequencyTranslationAudiogramCandidacy.None)
        return 0;

      var side = _fittingConfigurationFeature.Side.Position.AsEnum();
      var frequencyTranslationAudiogramCandidacy = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, null)
        .ToAudiogramSpectrum()
        .GetFrequencyTranslationAudiogramCandidacy(patientAgeGroup);

      switch (frequencyTranslationAudiogramCandidacy)
      {
        case FrequencyTranslationAudiogramCandidacy.Borderline:
          return BestFitBorderCandidateBandwidthPosition;

        case FrequencyTranslationAudiogramCandidacy.Normal:
          return BestFitNormalCandidateBandwidthPosition;

        default:
          return 0;
      }
    }

    /// <summary>
    /// For example, a candidate gives 3 and a non-candidate gives 0.
    /// </summary>
    private static int GetBestFitGainPosition(FrequencyTranslationAudiogramCandidacy frequencyTranslationAudiogramCandidacy)
    {
      return !frequencyTranslationAudiogramCandidacy.IsFrequencyTranslationCandidate() ? 0 : BestFitGainPosition;
    }

    /// <summary>
    /// Pushes the constructor setting to the feature, where
    /// DoesFrequencyTranslationCandidacyApplyToPreset reads it, so the candidacy check also fails
    /// while forcing is on.
    /// </summary>
    public void OnDependenciesResolved()
    {
      _frequencyTranslationFeature.ForceFrequencyTranslationOffDuringBestFit = _forceFrequencyTranslationOffDuringBestFit;
    }

    /// <summary>
    /// Orders this sub-service after TinnitusBestFitSubService.
    /// </summary>
    public override IReadOnlyList<Type> NeedsToRunAfter { get { return new[] {typeof(TinnitusBestFitSubService)}; } }
  }
}
