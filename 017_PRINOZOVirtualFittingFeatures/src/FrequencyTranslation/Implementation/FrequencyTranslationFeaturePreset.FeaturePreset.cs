/*
 * Holds one preset's frequency translation adjustments (enabled, gain and bandwidth) and keeps the
 * bandwidth position and the knee frequency, warping ratio and splitting filter gain parameters in
 * step with each other. A table of bandwidth parameter sets, read by positions 0 to 6, is derived
 * from the air conduction thresholds of the fitted side's audiogram. Moving the bandwidth
 * adjustment writes the chosen entry's values to the preset parameter provider. A change of those
 * parameters moves the bandwidth position back to the best matching entry without writing them
 * again. The constructor only builds the adjustments; OnDependenciesResolved must run afterwards
 * to wire the event handlers and the rules that tie enablement to the environment, tinnitus,
 * classification, directionality and adaptive tuning features.
 */
namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using PRINOZO.Common.ComponentFramework;
  using PRINOZO.Common.ComponentFramework.Data;
  using PRINOZO.Common.Extensions.System;
  using PRINOZO.Common.Logging;
  using PRINOZO.VirtualFitting.ComponentFramework.Data;
  using PRINOZO.VirtualFitting.Features.AEC;
  using PRINOZO.VirtualFitting.Features.Directionality;
  using PRINOZO.VirtualFitting.Features.Environments;
  using PRINOZO.VirtualFitting.Features.FittingConfiguration;
  using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation.Rules;
  using PRINOZO.VirtualFitting.Features.Framework;
  using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
  using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
  using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
  using PRINOZO.VirtualFitting.Features.Framework.Serialization;
  using PRINOZO.VirtualFitting.Features.Meco;
  using PRINOZO.VirtualFitting.Features.PatientInfo;
  using PRINOZO.VirtualFitting.Features.Tinnitus;

  public class FrequencyTranslationFeaturePreset : IFrequencyTranslationFeaturePreset,
    IDependencyResolutionListener
  {
    /// <summary>
    /// Built on the first read of OrderedAdjustments and reused by every later read.
    /// </summary>
    private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
    private readonly IIndexedAdjustment<bool> _isFrequencyTranslationEnabled;
    private readonly IIndexedAdjustment<int> _frequencyTranslationGain;
    private readonly IIndexedAdjustment<int> _frequencyTranslationBandwidth;
    private readonly IFrequencySplitterData _frequencySplitterData;
    private readonly IBandwidthParameterSetPositionsProvider _bandwidthParameterSetPositionsProvider;
    /// <summary>
    /// Audiogram whose thresholds produced the current table; UpdateBandwidthParameterSetValues
    /// compares against it so the table is rebuilt only when the thresholds change.
    /// </summary>
    private IAudiogram _currentAudiogram;
    private readonly IFrequencyTranslationPresetParameterProvider _frequencyTranslationPresetParameterProvider;
    /// <summary>
    /// Created in OnDependenciesResolved; the environment and mute handlers and
    /// DeserializationNotifier_DeserializationCompleted all call Apply on it, and they are
    /// subscribed only after it exists.
    /// </summary>
    private IsFrequencyTranslationEnabledDependsOnMultipleAdjustmentsRule _frequencyTranslationEnabledDependsOnOtherAdjustmentsRule;
    private readonly IFrequencyTranslationAdaptiveTuningParametersAccessor _adaptiveTuningParametersAccessor;

    /// <summary>
    /// The required dependencies are used without null checks: the environments preset, patient
    /// information and fitting configuration are dereferenced directly. Each optional one marked
    /// Required = false is reached only through a null check or ?. before use.
    /// </summary>
    [NeedsDependency]
    private readonly IPatientInformationFeature _patientInformationFeature;

    [NeedsDependency]
    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

    [NeedsDependency]
    private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;

    [NeedsDependency]
    private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

    [NeedsDependency]
    private readonly IEnvironmentsFeature _environmentsFeature;

    [NeedsDependency(Required = false)]
    private readonly ITinnitusFeaturePreset _tinnitusFeaturePreset;

    [NeedsDependency(Required = false)]
    private readonly IAdvancedEnvironmentClassificationFeaturePreset _advancedEnvironmentClassificationPreset;

    [NeedsDependency(Required = false)]
    private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;

    [NeedsDependency(Required = false)]
    private readonly IDirectionalityFeaturePreset _directionalityFeaturePreset;

    [NeedsDependency(Required = false)]
    private readonly IDeserializationNotifier _deserializationNotifier;

    /// <summary>
    /// Indexed by bandwidth position and replaced by UpdateBandwidthParameterSetValues with
    /// whatever the positions provider returns, which can be null, so each reader of this field
    /// checks for null first.
    /// </summary>
    private BandwidthParameterSet[] _bandwidthParameterSetPositions = new BandwidthParameterSet[7];

    /// <summary>Initializes a new instance of the <see cref="FrequencyTranslationFeaturePreset" /> class.</summary>
    /// <param name="presetIndex">Index of the preset to create this instance for [1;maxPresetIndex].</param>
    /// <param name="frequencyTranslationEnabledPositionMap">The position map for the FT Enabled adjustment.</param>
    /// <param name="frequencyTranslationGainPositionMap">The position map for the FT gain adjustment.</param>
    /// <param name="frequencyTranslationBandwidthPositionMap">The position map for the FT bandwidth adjustment.</param>
    /// <param name="adjustmentFactory">An adjustment factory used to create adjustments.</param>
    /// <param name="parameterIdentifierProvider">FrequencyTranslationPresetParameterProvider that provides parameter identifiers .</param>
    /// <param name="logger">The logger.</param>
    /// <param name="parameterValueProviderFactory">A parameter value provider factory used to create choice group adjustments.</param>
    /// <param name="frequencySplitterData">Class containing FT APD model gain vectors.</param>
    /// <param name="bandwidthParameterSetPositionsProvider">Class that stores FT bandwidth map in memory.</param>
    /// <param name="adaptiveTuningParametersAccessor"> provides access to FT Adaptive Tuning parameters.</param>
    public FrequencyTranslationFeaturePreset(
      int                                                   presetIndex,
      IPositionMap<bool>                                    frequencyTranslationEnabledPositionMap,
      IPositionMap<int>                                     frequencyTranslationGainPositionMap,
      IPositionMap<int>                                     frequencyTranslationBandwidthPositionMap,
      IAdjustmentFactory                                    adjustmentFactory,
      IFrequencyTranslationPresetParameterProvider          parameterIdentifierProvider,
      Logger                                                logger,
      IParameterValueProviderFactory                        parameterValueProviderFactory,
      IFrequencySplitterData                                frequencySplitterData,
      IBandwidthParameterSetPositionsProvider               bandwidthParameterSetPositionsProvider,
      IFrequencyTranslationAdaptiveTuningParametersAccessor adaptiveTuningParametersAccessor)
    {
      // Factories and splitter data must be present and presetIndex must be non-negative; the
      // three position maps and the remaining services may be null.
      adjustmentFactory.ThrowIfNull("adjustmentFactory");
      parameterValueProviderFactory.ThrowIfNull("parameterValueProviderFactory");
      frequencySplitterData.ThrowIfNull("frequencySplitterData");

      this.PresetIndex = presetIndex.ThrowIfNegative("presetIndex");
      _bandwidthParameterSetPositionsProvider = bandwidthParameterSetPositionsProvider;
      _frequencyTranslationPresetParameterProvider    = parameterIdentifierProvider;
      
      // The category-bound logger is handed to each adjustment the factory creates.
      var log = logger.BindCategory("FrequencyTranslationFeaturePreset");

      _adaptiveTuningParametersAccessor = adaptiveTuningParametersAccessor;

      // A missing position map leaves the matching adjustment and its public property null and
      // drops it from OrderedAdjustments; later code guards each adjustment separately.
      if (frequencyTranslationEnabledPositionMap != null)
      {
        _isFrequencyTranslationEnabled             = adjustmentFactory.CreateAdjustment(frequencyTranslationEnabledPositionMap,
                                                                                        nameof(IFrequencyTranslationFeaturePreset),
                                                                                        nameof(this.IsFrequencyTranslationEnabled),
                                                                                        presetIndex,
                                                                                        log);
      }

      if (frequencyTranslationGainPositionMap != null)
      {
        _frequencyTranslationGain             = adjustmentFactory.CreateAdjustment(frequencyTranslationGainPositionMap,
                                                                                   nameof(IFrequencyTranslationFeaturePreset),
                                                                                   nameof(this.FrequencyTranslationGain),
                                                                                   presetIndex,
                                                                                   log);
      }

      if (frequencyTranslationBandwidthPositionMap != null)
      {
        _frequencyTranslationBandwidth             = adjustmentFactory.CreateAdjustment(frequencyTranslationBandwidthPositionMap,
                                                                                        nameof(IFrequencyTranslationFeaturePreset),
                                                                                      nameof(this.FrequencyTranslationBandwidth),
                                                                                        presetIndex,
                                                                                        log);
      }

      _frequencySplitterData = frequencySplitterData;

      // Gain and bandwidth register IsFrequencyTranslationEnabled as the adjustment they depend on
      // through EnableBasedOnBooleanAdjustmentRule; the ?. skips the registration for an
      // adjustment that was not created.
      this.FrequencyTranslationBandwidth?.DependsOn(this.IsFrequencyTranslationEnabled, EnableBasedOnBooleanAdjustmentRule<int>.Common);
      this.FrequencyTranslationGain?.DependsOn(this.IsFrequencyTranslationEnabled,      EnableBasedOnBooleanAdjustmentRule<int>.Common);
    }

    public int PresetIndex { get; }
    /// <summary> Returns current <see cref="BandwidthParameterSet"/> depending on FT_Bandwidth adjustment position </summary>
    public BandwidthParameterSet CurrentBandwidthParameterSet
    {
      get
      {
        // Falls back to BandwidthParameterSet.Default when there is no bandwidth adjustment, no
        // table, or a position outside 0 to 6; for example position 3 returns the fourth table
        // entry.
        var bandwidthPosition = _frequencyTranslationBandwidth?.Position;
        if (_bandwidthParameterSetPositions == null
         || !bandwidthPosition.HasValue
         || bandwidthPosition < 0
         || bandwidthPosition >= 7)
        {
          return BandwidthParameterSet.Default;
        }

        return _bandwidthParameterSetPositions[bandwidthPosition.Value];
      }
    }

    /// <summary>
    /// Lists the adjustments in the order enabled, gain, bandwidth, with any that were not created
    /// filtered out; the list is cached, so later calls return the same object.
    /// </summary>
    public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments
      => _orderedAdjustments
      ?? (_orderedAdjustments = new IIndexedAdjustment[]
      {
        _isFrequencyTranslationEnabled,
        _frequencyTranslationGain,
        _frequencyTranslationBandwidth
      }.Where(a => a != null)
       .AsReadOnlyList());

    public IAdjustment<bool> IsFrequencyTranslationEnabled
    {
      get { return _isFrequencyTranslationEnabled; }
    }

    public IAdjustment<int> FrequencyTranslationGain
    {
      get { return _frequencyTranslationGain; }
    }

    public IAdjustment<int> FrequencyTranslationBandwidth
    {
      get { return _frequencyTranslationBandwidth; }
    }

    public IFrequencyTranslationAdaptiveTuningParametersAccessor AdaptiveTuningParameterAccessor
    {
      get { return _adaptiveTuningParametersAccessor; }
    }

    /// <summary>
    /// Runs after the NeedsDependency fields are filled; calling it again would add each
    /// subscription below a second time.
    /// </summary>
    public void OnDependenciesResolved()
    {
      // The rule receives the environment adjustment, the tinnitus mute adjustment or null when
      // tinnitus is absent, and the frequency translation feature cast to IPresetMovementListener,
      // which is null if the feature does not implement that interface.
      this._frequencyTranslationEnabledDependsOnOtherAdjustmentsRule =
        new IsFrequencyTranslationEnabledDependsOnMultipleAdjustmentsRule(this,
                                                                          this._environmentsFeaturePreset.Environment,
                                                                          this._tinnitusFeaturePreset?.IsMicrophoneMuted,
                                                                          _frequencyTranslationFeature as
                                                                            IPresetMovementListener);

      // Enablement is re-evaluated on every environment change, passing along whether that change
      // comes from deserialization.
      this._environmentsFeaturePreset.Environment.PositionChanged += (sender, args) =>
      {
        this._frequencyTranslationEnabledDependsOnOtherAdjustmentsRule.Apply(args.IsDeserializing);
      };

      // The mute adjustment is optional, so enablement follows it only when the tinnitus preset
      // supplies one.
      if (this._tinnitusFeaturePreset?.IsMicrophoneMuted != null)
      {
        this._tinnitusFeaturePreset.IsMicrophoneMuted.PositionChanged += (sender, args) =>
        {
          this._frequencyTranslationEnabledDependsOnOtherAdjustmentsRule.Apply(args.IsDeserializing);
        };
      }

      // Enablement and binaural speech-in-noise gain reduction are linked by
      // MutuallyExclusiveAdjustmentsPositionRule, which is skipped while deserializing; DNN-based
      // spatial awareness gets the same link below.
      if (this._advancedEnvironmentClassificationPreset?.IsBinauralSpeechInNoiseGainReductionEnabled != null)
      {
        this.IsFrequencyTranslationEnabled.DependsOn(this._advancedEnvironmentClassificationPreset.IsBinauralSpeechInNoiseGainReductionEnabled, MutuallyExclusiveAdjustmentsPositionRule.Common.IgnoreWhenDeserializing());
      }

      if (this._directionalityFeaturePreset?.IsDnnBasedSpatialAwarenessEnabled != null)
      {
        this.IsFrequencyTranslationEnabled.DependsOn(this._directionalityFeaturePreset.IsDnnBasedSpatialAwarenessEnabled, MutuallyExclusiveAdjustmentsPositionRule.Common.IgnoreWhenDeserializing());
      }
      
      // Parameter changes drive the bandwidth position through
      // FrequencyTranslationPresetParameterProvider_ParameterValueChanged.
      if (this._frequencyTranslationPresetParameterProvider != null)
      {
        this._frequencyTranslationPresetParameterProvider.FrequencyTranslationPresetParameterValueChanged +=
          this.FrequencyTranslationPresetParameterProvider_ParameterValueChanged;
      }

      // Every audiogram change rebuilds the table and may rewrite the parameters.
      this._patientInformationFeature.AudiogramChanged    += this.PatientInformationFeature_AudiogramChanged;

      // Bandwidth moves write the parameters of the selected table entry.
      if (_frequencyTranslationBandwidth != null)
      {
        this._frequencyTranslationBandwidth.PositionChanged += this.FrequencyTranslationBandwidth_PositionChanged;
      }

      // Without the notifier the enablement rule gets no final non-deserializing pass after
      // loading.
      if (_deserializationNotifier != null)
      {
        _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
      }

      // The adaptive tuning rule needs both the parameters accessor and an adaptive tuning mode
      // adjustment; it is re-applied whenever enablement or the mode changes.
      if (_adaptiveTuningParametersAccessor != null)
      {
        if (_adaptiveTuningFeature?.AdaptiveTuningMode != null)
        {
          var adaptiveTuningRule =
            new DynamicAdaptiveTuningDependsOnFrequencyTranslationEnableAndEdgeModeRule(this,
                                                                                        this._environmentsFeature,
                                                                                        this._adaptiveTuningFeature
                                                                                            .AdaptiveTuningMode,
                                                                                        this.PresetIndex);

          this.IsFrequencyTranslationEnabled.PositionChanged += (sender, e) =>
          {
            // The deserialization notifier is optional; without it, the change is treated as not
            // deserializing.
            adaptiveTuningRule.Apply(this._deserializationNotifier?.IsDeserializing == true);
          };

          this._adaptiveTuningFeature.AdaptiveTuningMode.PositionChanged += (sender, e) =>
          {
            adaptiveTuningRule.Apply(this._deserializationNotifier?.IsDeserializing == true);
          };
        }
      }
    }

    /// <summary>
    /// Re-runs the enablement rule once loading ends, as a non-deserializing change, so a result
    /// skipped while deserializing is applied.
    /// </summary>
    void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
    {
      _frequencyTranslationEnabledDependsOnOtherAdjustmentsRule.Apply(isDeserializing: false);
    }

    /// <summary>
    /// Iterates through the BandwidthParameterSets in memory, based on the parameter that edge mode is in
    /// and sets the FT_Bandwidth position accordingly.
    /// </summary>
    private void SyncBandwidthPositionWithParameters()
    {
      // With no parameters to read or no table to search there is nothing to sync.
      if (_frequencyTranslationPresetParameterProvider == null || _bandwidthParameterSetPositions == null)
      {
        return;
      }

      int                  newBandwidthPointerPosition;
      // The gain stored at FilterGainsIndex tells which splitting frequency's gain vector is
      // currently written to the parameter.
      var gainAtIndexParameter = this._frequencyTranslationPresetParameterProvider.SplittingFilterGainValues[this._frequencySplitterData.FilterGainsIndex];
      var splittingFrequency   = GetSplittingFrequency(gainAtIndexParameter);
      var kneeFrequency        = this._frequencyTranslationPresetParameterProvider.KneeFrequency;
      var warpingRatio         = this._frequencyTranslationPresetParameterProvider.WarpingRatio;

      var index = -1;
      // Takes the first entry whose knee frequency lies within 5 of the parameter, scanning
      // entries 0 to Length - 2; for example a parameter of 1997 matches an entry holding 2000,
      // while 1990 does not.
      for (int i = 0; i < _bandwidthParameterSetPositions.Length - 1; i++)
      {
        if (Math.Abs(_bandwidthParameterSetPositions[i].KneeFrequency - kneeFrequency) < 5d)
        {
          index = i;
          break;
        }
      }

      // No knee match: a knee above entry 0's knee selects position 0, and anything else selects
      // the last position.
      if (index == -1)
      {
        if (kneeFrequency > _bandwidthParameterSetPositions[0].KneeFrequency)
        {
          newBandwidthPointerPosition = 0;
        }
        else
        {
          newBandwidthPointerPosition = _bandwidthParameterSetPositions.Length - 1;
        }
      }
      else
      {
        // With a knee match, the matched entry, then the next entry, then the previous one is
        // tested with IsAGoodBandwidthParameterSetMatch against the warping ratio and splitting
        // frequency; the first that fits wins, and the matched index is kept when none fits. A
        // neighbour outside the table is replaced by BandwidthParameterSet.Default.
        int indexPlusOne  = index + 1;
        int indexMinusOne = index - 1;
        var indexPlusOneBandwidthParameterSet = index < 6
                                                  ? _bandwidthParameterSetPositions[indexPlusOne]
                                                  : BandwidthParameterSet.Default;
        var indexBandwidthParameterSet        = _bandwidthParameterSetPositions[index];
        var indexMinusOneBandwidthParameterSet = index > 0
                                                   ? _bandwidthParameterSetPositions[indexMinusOne]
                                                   : BandwidthParameterSet.Default;

        if (indexBandwidthParameterSet.IsAGoodBandwidthParameterSetMatch(warpingRatio, splittingFrequency))
        {
          newBandwidthPointerPosition = index;
        }
        else if (indexPlusOneBandwidthParameterSet.IsAGoodBandwidthParameterSetMatch(warpingRatio,
                                                                                   splittingFrequency))
        {
          newBandwidthPointerPosition = indexPlusOne;
        }
        else if (indexMinusOneBandwidthParameterSet.IsAGoodBandwidthParameterSetMatch(warpingRatio,
                                                                                    splittingFrequency))
        {
          newBandwidthPointerPosition = indexMinusOne;
        }
        else
        {
          newBandwidthPointerPosition = index;
        }
      }

      // The position is set with the PositionChanged handler detached so choosing it does not
      // write the parameters back.
      this.UpdateBandwidthPositionValueWhileIgnoringPositionChangedEvent(newBandwidthPointerPosition);
    }

    private SplittingFrequency GetSplittingFrequency(double gainAtIndexParameter)
    {
      // Example with PreTeslaFrequencySplitterData: the 2500 Hz vector holds 0.0 at index 5, so a
      // stored gain of 0.0 yields At2500Hz, while -8.0 yields At3000Hz; any gain that does not
      // match the 2500 Hz entry within 0.1 falls to At3000Hz.
      var gainAtIndexParameterFor2500 = this._frequencySplitterData.TranslationDictionary[SplittingFrequency.At2500Hz][this._frequencySplitterData.FilterGainsIndex];
      return gainAtIndexParameter.CompareUsingEpsilon(gainAtIndexParameterFor2500, 0.1)
               ? SplittingFrequency.At2500Hz
               : SplittingFrequency.At3000Hz;
    }

    /// <summary>
    /// Refreshes the bandwidth parameter sets and syncs the Bandwidth Set position with the parameters
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void FrequencyTranslationPresetParameterProvider_ParameterValueChanged(object sender, System.EventArgs e)
    {
        // The table is refreshed first so the position search runs against the thresholds of the
        // current audiogram.
        UpdateBandwidthParameterSetValues();
        this.SyncBandwidthPositionWithParameters();
    }

    /// <summary>
    /// Sets the parameters when Bandwidth Set position has changed
    /// </summary>
    /// <param name="sender">The adjustment which position has changed.</param>
    /// <param name="e"></param>
    private void FrequencyTranslationBandwidth_PositionChanged(object sender, PositionChangedEventArgs<int> e)
    {
      // position changed is called every time we go to different memory eventhough
      // position hasn't changed we need to check in memory callback if old and new position are the same.
      if (e.OldPosition != e.NewPosition && _bandwidthParameterSetPositions != null)
      {
        // OldPosition and NewPosition index the seven-entry table directly, with no range check.
        var oldBandwidthParameterSet = _bandwidthParameterSetPositions[e.OldPosition];
        var newBandwidthParameterSet = _bandwidthParameterSetPositions[e.NewPosition];
        // The new set's values are written only if they differ from the old set's.
        SyncParametersWithCurrentPosition(oldBandwidthParameterSet, newBandwidthParameterSet);
      }
    }

    private void PatientInformationFeature_AudiogramChanged(object sender, AudiogramChangedEventArgs e)
    {
      // The set at the current position is read before the table is rebuilt, so the old and new
      // values at the same position can be compared and the parameters rewritten only when the new
      // audiogram changed them.
      var lastBandwidthParameterSet = this.CurrentBandwidthParameterSet;
      this.UpdateBandwidthParameterSetValues();
      var newBandwidthParameterSet  = this.CurrentBandwidthParameterSet;
      this.SyncParametersWithCurrentPosition(lastBandwidthParameterSet, newBandwidthParameterSet);
    }

    private void UpdateBandwidthParameterSetValues()
    {
      // The table follows the audiogram of the side this fitting is configured for.
      var           side                     = this._fittingConfigurationFeature.Side.Position.AsEnum();
      IAudiogram newAudiogram = this._patientInformationFeature.GetAudiogramForSide(side);
      // Without air conduction thresholds the existing table and cached audiogram are kept
      // unchanged.
      if (newAudiogram.AirConductionThresholds == null) return;
      // On the first call the cache is null, so the thresholds compare unequal and a table is
      // built; afterwards it is rebuilt only when Equals reports different thresholds.
      if (!(newAudiogram.AirConductionThresholds.Equals(_currentAudiogram?.AirConductionThresholds)))
      {
        this._currentAudiogram = newAudiogram;
        // A missing positions provider sets the table to null, which turns off lookups and syncing
        // until a table is built.
        this._bandwidthParameterSetPositions = _bandwidthParameterSetPositionsProvider?.GetBandwidthParameterSetValues(newAudiogram.AirConductionThresholds);
      }
    }

    /// <summary> Update FT bandwidth adjustment position without triggering position changed event </summary>
    private void UpdateBandwidthPositionValueWhileIgnoringPositionChangedEvent(int position)
    {
      if (_frequencyTranslationBandwidth == null)
      {
        return;
      }

      // Detaching the handler keeps this position change from writing the table entry back to the
      // parameters, which would raise parameter change events again.
      this._frequencyTranslationBandwidth.PositionChanged -= this.FrequencyTranslationBandwidth_PositionChanged;

      // A disabled adjustment is enabled just for the write; the finally block restores the
      // original state even if the write throws.
      var originalAdjustmentEnabled = this._frequencyTranslationBandwidth.Enabled;
      if (originalAdjustmentEnabled == false)
      {
        this._frequencyTranslationBandwidth.Enabled = true;
      }
      
      try
      {
        _frequencyTranslationBandwidth.Position = position;
      }
      finally
      {
        if (originalAdjustmentEnabled != this._frequencyTranslationBandwidth.Enabled)
        {
          this._frequencyTranslationBandwidth.Enabled = originalAdjustmentEnabled;
        }
      }

      this._frequencyTranslationBandwidth.PositionChanged += this.FrequencyTranslationBandwidth_PositionChanged;
    }

    private void SyncParametersWithCurrentPosition(BandwidthParameterSet oldBandwidthParameterSet,
                                                   BandwidthParameterSet newBandwidthParameterSet)
    {
      // Without a parameter provider the table cannot be written anywhere.
      if (_frequencyTranslationPresetParameterProvider == null)
      {
        return;
      }

      // Equal sets need no parameter writes.
      if (!newBandwidthParameterSet.Equals(oldBandwidthParameterSet))
      {
        // The splitting filter gains are the vector stored for the new set's splitting frequency.
        // Each of the three writes goes to a value provider whose change event the preset
        // parameter provider forwards to
        // FrequencyTranslationPresetParameterProvider_ParameterValueChanged; that re-sync sets the
        // position with PositionChanged detached, so it does not call back here.
        var splittingFilterGains = this._frequencySplitterData.TranslationDictionary[newBandwidthParameterSet.SplittingFrequency];
        _frequencyTranslationPresetParameterProvider.SplittingFilterGainValues = splittingFilterGains;
        _frequencyTranslationPresetParameterProvider.KneeFrequency = newBandwidthParameterSet.KneeFrequency;
        _frequencyTranslationPresetParameterProvider.WarpingRatio = newBandwidthParameterSet.WarpingRatio;
      }
    }
  }
}
