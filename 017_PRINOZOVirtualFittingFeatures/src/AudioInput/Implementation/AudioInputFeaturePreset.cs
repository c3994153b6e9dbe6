/*
 * Builds this preset's audio-input adjustments and keeps them consistent with the environment, on
 * this side and on the other side. The constructor creates up to three adjustments, one for each
 * non-null position map. OnDependenciesResolved then builds the rules and subscribes them to the
 * adjustments they read. The binaural OnDependenciesResolved adds other-side rules, and
 * OnBinauralDisconnectReferences undoes them. The binaural setup uses the attenuation rule through
 * null-conditional calls, so it is linked to the other side only if the plain dependency
 * resolution ran first. ApplyFinalEnvironmentAdjustmentChange re-runs all rules after an
 * environment switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation;

public class AudioInputFeaturePreset : IAudioInputFeaturePreset, IFeaturePreset, IHasPresetIndex, IHasAdjustmentAffectedByEnvironment,
    IBinauralDependencyResolutionListener, IDependencyResolutionListener
{
    /// <summary>
    /// Null when no phone streaming position map was given; every use of it is guarded by a null
    /// check.
    /// </summary>
    private readonly IIndexedAdjustment<PhoneStreamingMode> _e2ePhoneStreamingMode;
    private readonly IIndexedAdjustment<SignalConfigurationMode> _signalConfigurationMode;
    private readonly bool _isPiccolo;
    /// <summary>
    /// Cache for OrderedAdjustments, filled on its first read.
    /// </summary>
    private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
    private SignalConfigurationModeDependsOnEnvironmentAndMicrophoneRule _signalConfigurationMultiDependencyRule;
    private Ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentAndT2Rule _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule;

    [NeedsBinauralDependency(Required = false)]
    private readonly IEnvironmentsFeature _otherSideEnvironmentsFeature;

    [NeedsBinauralDependency]
    private readonly IAudioInputFeaturePreset _otherSideAudioInputFeaturePreset;

    [NeedsDependency(Required = false)]
    private readonly ITouchToneOnDemandFeature _touchToneOnDemandFeature;

    [NeedsDependency]
    private readonly IEnvironmentsFeaturePreset _environmentFeaturePreset;

    [NeedsDependency(Required = false)]
    private readonly ITinnitusFeaturePreset _tinnitusFeaturePreset;

    [NeedsDependency]
    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

    [NeedsDependency]
    private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

    [NeedsDependency(Required = false)]
    private readonly IDeserializationNotifier _deserializationNotifier;

    private Ear2EarPhoneStreamingModeDependsOnEnvironmentRule _ear2EarPhoneStreamingModeRule;
    /// <summary>
    /// Holds only the other-side environment subscriptions, so OnBinauralDisconnectReferences can
    /// dispose exactly those.
    /// </summary>
    private IList<IDisposable> _binauralSubscriptions = new List<IDisposable>();

    public AudioInputFeaturePreset(IPositionMap<TelecoilAndMicrophoneAttenuationLevel> microphoneAttenuationPositionMap,
        IPositionMap<PhoneStreamingMode> e2ePhoneStreamingModePositionMap, IPositionMap<SignalConfigurationMode> signalConfigurationModePosMap,
        int presetIndex, IAdjustmentFactory adjustmentFactory, bool isPiccolo, Logger logger)
    {
        adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
        // A negative index throws; PresetIndex is later used to find the matching preset on the
        // other side.
        PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
        var categorizedLogger = logger.BindCategory(nameof(AudioInputFeaturePreset));
        _isPiccolo = isPiccolo;

        if (microphoneAttenuationPositionMap != null)
        {
            Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation = adjustmentFactory.CreateAdjustment(microphoneAttenuationPositionMap, "IAudioInputFeature",
                nameof(Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation), presetIndex, categorizedLogger);
        }

        if (e2ePhoneStreamingModePositionMap != null)
        {
            _e2ePhoneStreamingMode = adjustmentFactory.CreateAdjustment(e2ePhoneStreamingModePositionMap, "IAudioInputFeature",
                nameof(_e2ePhoneStreamingMode), presetIndex, categorizedLogger);
            _e2ePhoneStreamingMode.DependsOn(Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation,
                Ear2arEPhoneStreamingModeDependsOnE2ECoilAndPhoneStreamingMicrophoneAttenuationRule.Common);
        }

        if (signalConfigurationModePosMap != null)
        {
            _signalConfigurationMode = adjustmentFactory.CreateAdjustment(signalConfigurationModePosMap, "IAudioInputFeature",
                nameof(_signalConfigurationMode), presetIndex, categorizedLogger);
        }
    }

    public IAdjustment<TelecoilAndMicrophoneAttenuationLevel> Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation { get; }

    public IReadOnlyAdjustment<PhoneStreamingMode> Ear2EarPhoneStreamingMode => _e2ePhoneStreamingMode;

    public IReadOnlyAdjustment<SignalConfigurationMode> SignalConfigurationMode => _signalConfigurationMode;

    public int PresetIndex { get; }

    /// <summary>
    /// Contains the attenuation adjustment, or is empty when it was not created. Because the list
    /// is cached on first access, later reads return the same list.
    /// </summary>
    public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments =>
        _orderedAdjustments ??= new[] { (IIndexedAdjustment)Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation }
            .Where(adjustment => adjustment != null)
            .AsReadOnlyList();

    public void OnDependenciesResolved()
    {
        // Every rule built here shares this environment adjustment as its input.
        var environment = _environmentFeaturePreset.Environment;

        if (Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation != null)
        {
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule = new Ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentAndT2Rule(
                Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation, environment, _touchToneOnDemandFeature?.IsTouchToneOnDemandEnabled, _mirrorChangesSuppressor);

            if (_touchToneOnDemandFeature?.IsTouchToneOnDemandEnabled != null)
            {
                // A touch-tone-on-demand change is passed in as a local, non-environment change:
                // there are no event args and the other-side flag is false. The Piccolo flag is
                // still passed so the rule keeps its Mute check.
                _touchToneOnDemandFeature.IsTouchToneOnDemandEnabled.PositionChanged += (sender, args) =>
                    _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule.Apply(args.IsDeserializing, null, false, _isPiccolo);
            }
        }

        if (_signalConfigurationMode != null)
        {
            // The signal configuration rule reads several inputs. Each input that exists below
            // gets a handler that re-applies the rule, and each handler passes on whether the
            // change came from deserialization.
            _signalConfigurationMultiDependencyRule = new SignalConfigurationModeDependsOnEnvironmentAndMicrophoneRule(_signalConfigurationMode, environment,
                Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation, _tinnitusFeaturePreset, _e2ePhoneStreamingMode);

            environment.PositionChanged += (sender, e) => _signalConfigurationMultiDependencyRule.Apply(e.IsDeserializing);

            if (Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation != null)
            {
                Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.PositionChanged += (sender, e) => _signalConfigurationMultiDependencyRule.Apply(e.IsDeserializing);
            }

            if (_e2ePhoneStreamingMode != null)
            {
                _e2ePhoneStreamingMode.PositionChanged += (sender, e) => _signalConfigurationMultiDependencyRule.Apply(e.IsDeserializing);
            }

            if (_tinnitusFeaturePreset != null)
            {
                _tinnitusFeaturePreset.IsMicrophoneMuted.PositionChanged += (sender, e) => _signalConfigurationMultiDependencyRule.Apply(e.IsDeserializing);
            }
        }

        if (_deserializationNotifier != null)
        {
            // Needed only when a deserialization notifier was injected. The handler runs once and
            // then removes itself.
            _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
        }
    }

    private void OnDeserializationCompleted(object sender, EventArgs e)
    {
        // The rule is applied once more after loading finishes, this time with isDeserializing
        // false. The call is skipped when no signal configuration mode exists.
        _signalConfigurationMultiDependencyRule?.Apply(false);
        // The handler unsubscribes itself, so later deserialization completions do not run the
        // rule again.
        _deserializationNotifier.DeserializationCompleted -= OnDeserializationCompleted;
    }

    void IBinauralDependencyResolutionListener.OnDependenciesResolved()
    {
        var environment = _environmentFeaturePreset.Environment;
        // The other side's preset list is reached through the feature's preset collection. A null
        // feature gives a null here, and the next line turns that into no other-side environment.
        var otherSideEnvironmentsFeature = (IHasFeaturePresets<IEnvironmentsFeaturePreset>)_otherSideEnvironmentsFeature;
        var hasOtherSidePreset = otherSideEnvironmentsFeature != null && otherSideEnvironmentsFeature.FeaturePresets.PresetIndexes.Contains(PresetIndex);
        // Null when the other device has no preset at this PresetIndex; in that case no other-side
        // wiring is done.
        var otherSideEnvironment = hasOtherSidePreset ? otherSideEnvironmentsFeature.FeaturePresets[PresetIndex].Environment : null;

        if (_e2ePhoneStreamingMode != null && otherSideEnvironment != null)
        {
            // The rule gets the OtherSideEnvironment method rather than a fixed value, so it can
            // read the other side's current environment each time it runs.
            var e2ePhoneStreamingModeRule = new Ear2EarPhoneStreamingModeDependsOnEnvironmentRule(_e2ePhoneStreamingMode, environment,
                _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired, OtherSideEnvironment);
            _binauralSubscriptions.Add(otherSideEnvironment.SubscribeToPositionChanged((sender, args) =>
                e2ePhoneStreamingModeRule.Apply(args.IsDeserializing)));
        }

        if (otherSideEnvironment != null)
        {
            // Does nothing if the attenuation rule was not created, for example when the
            // attenuation adjustment is null.
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule?.SetOtherSide(_otherSideAudioInputFeaturePreset, otherSideEnvironment);
            // Changes to the other side's environment run the attenuation rule with
            // isOtherSideEnvironmentChanged true. They are ignored while mirror changes are
            // suppressed.
            _binauralSubscriptions.Add(otherSideEnvironment.SubscribeToPositionChanged((sender, args) =>
            {
                if (!_mirrorChangesSuppressor.AreMirrorChangesSuppressed)
                {
                    _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule?.Apply(args.IsDeserializing, args, true, _isPiccolo);
                }
            }));
        }
    }

    public void OnBinauralDisconnectReferences()
    {
        // Drops the rule's other-side references first, so a later Apply does not mirror into the
        // disconnected device.
        _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule?.ClearOtherSide();
        foreach (var subscription in _binauralSubscriptions)
        {
            subscription.Dispose();
        }
        // The list is cleared after disposal, so a later binaural resolution starts with no stale
        // entries.
        _binauralSubscriptions.Clear();
    }

    /// <summary>
    /// Does nothing; this preset reacts only in the final environment stage.
    /// </summary>
    public void ApplyInitialEnvironmentAdjustmentChange(bool isEnvironmentChangeToDedicatedMusic, bool useTargetOffsetsOnly)
    {
    }

    public void ApplyFinalEnvironmentAdjustmentChange(PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs, bool useTargetOffsetsOnly)
    {
        // A target-offsets-only change leaves all audio-input adjustments untouched.
        if (useTargetOffsetsOnly)
        {
            return;
        }

        var environment = _environmentFeaturePreset.Environment;
        // The new environment's event args are passed so the rule can detect a Mute switch on
        // Piccolo and a switch from a telecoil environment.
        _ear2EarCoilAndPhoneStreamingMicrophoneAttenuationDependsOnEnvironmentRule?.Apply(false, positionChangedEventArgs, false, _isPiccolo);

        if (_e2ePhoneStreamingMode != null)
        {
            // Created on the first call and reused afterwards, separately from the instance built
            // during binaural resolution.
            _ear2EarPhoneStreamingModeRule ??= new Ear2EarPhoneStreamingModeDependsOnEnvironmentRule(_e2ePhoneStreamingMode, environment,
                _fittingConfigurationFeature.WirelessConfiguration.IsAidPaired, OtherSideEnvironment);
            _ear2EarPhoneStreamingModeRule.Apply(false);
        }

        // Runs last, after the attenuation and phone streaming mode adjustments it was built with
        // have been updated.
        _signalConfigurationMultiDependencyRule?.Apply(false);
    }

    /// <summary>
    /// Returns null when there is no other-side feature or it has no preset at this PresetIndex.
    /// Otherwise it returns that preset's current environment position.
    /// </summary>
    private EnvironmentName OtherSideEnvironment()
    {
        var otherSideEnvironmentsFeature = (IHasFeaturePresets<IEnvironmentsFeaturePreset>)_otherSideEnvironmentsFeature;
        if (otherSideEnvironmentsFeature == null || !otherSideEnvironmentsFeature.FeaturePresets.PresetIndexes.Contains(PresetIndex))
        {
            return null;
        }

        return otherSideEnvironmentsFeature.FeaturePresets[PresetIndex].Environment.Position;
    }
}
