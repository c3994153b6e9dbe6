/*
 * Declares the parameter identifiers that the CROS device type access uses. Fixed identifiers are
 * properties. Identifiers that exist once per preset are methods taking the preset index, and the
 * indicator enables take an isPostNapa flag, so one indicator can map to different identifiers.
 * The members cover ear-to-ear settings, streaming, balance, indicator and pre-cue enables,
 * control feature ids, feedback canceller tuning and state-sync enables.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.CalteVo.FirmwareServices.CROS
{
    /// <summary>
    /// The parameters the CROS device type access reads and writes, as one firmware family names
    /// them (Piccolo or SSI); a member the family lacks gives null.
    /// </summary>
    public interface ICrosDeviceTypeAccessParameterIdentifiersProvider
    {
        ParameterIdentifier EarToEarMemoryEnabledParameterIdentifier { get; }

        ParameterIdentifier EarToEarMuteEnabledParameterIdentifier { get; }

        ParameterIdentifier EarToEarVolumeControlEnabledParameterIdentifier { get; }

        ParameterIdentifier EarToEarTinnitusEnabledParameterIdentifier { get; }

        ParameterIdentifier PairedDeviceNFMIIdParameterIdentifier { get; }

        ParameterIdentifier ToneFrequencyParameterIdentifier { get; }

        /// <summary>
        /// Each per-preset method returns a different identifier for each preset index passed in.
        /// </summary>
        ParameterIdentifier StrmEarToEarMicModeParameterIdentifier(int preset);

        ParameterIdentifier StrmEarToEarPhoneStreamingModeParameterIdentifier(int preset);

        ParameterIdentifier BalanceControlPositionParameterIdentifier(int preset);

        ParameterIdentifier EarToEarDirectionalityEnablePerPresetParameterIdentifier(int preset);

        ParameterIdentifier EarToEarMachineNoiseAdaptionEnableParameterIdentifier(int preset);

        ParameterIdentifier EarToEarWindNoiseAdaptionEnableParameterIdentifier(int preset);

        /// <summary>
        /// Unlike EarToEarDirectionalityEnablePerPresetParameterIdentifier, this member takes no
        /// preset, so it is a single identifier.
        /// </summary>
        ParameterIdentifier EarToEarDirectionalityEnableParameterIdentifier { get; }

        ParameterIdentifier EarToEarAdvancedEnvironmentClassificationEnableParameterIdentifier { get; }

        ParameterIdentifier BalanceControlTableParameterIdentifier { get; }

        ParameterIdentifier FeatureIdGmrActiveParameterIdentifier { get; }

        ParameterIdentifier FeatureIdGmrInactiveParameterIdentifier { get; }

        /// <summary>
        /// The indicator enables from here to VcIntermediate all take isPostNapa, and callers must
        /// pass the value that matches the device to get the right identifier.
        /// </summary>
        ParameterIdentifier BalanceDefaultIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier BalanceMaxIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier BalanceMinIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier BalanceStepIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier WiCrosStartStreamingIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier WiCrosStopStreamingIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier PowerOnIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier VcDefaultIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier VcMaxIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier VcMinIndicatorEnableParameterIdentifier(bool isPostNapa);

        ParameterIdentifier VcIntermediateIndicatorEnableParameterIdentifier(bool isPostNapa);

        /// <summary>
        /// There is one pre-cue enable per target memory, 1 to 4, each as its own property rather
        /// than an indexed method.
        /// </summary>
        ParameterIdentifier MemoryChangeTo1PreCueEnableParameterIdentifier { get; }

        ParameterIdentifier MemoryChangeTo2PreCueEnableParameterIdentifier { get; }

        ParameterIdentifier MemoryChangeTo3PreCueEnableParameterIdentifier { get; }

        ParameterIdentifier MemoryChangeTo4PreCueEnableParameterIdentifier { get; }

        /// <summary>
        /// These are the feature id parameters of the two rotary switches and the three press
        /// events of push button 1.
        /// </summary>
        ParameterIdentifier DigitalRotarySwitch1FeatureIdParameterIdentifier { get; }

        ParameterIdentifier DigitalRotarySwitch2FeatureIdParameterIdentifier { get; }

        ParameterIdentifier PushButton1FeatureIdShortPressReleaseParameterIdentifier { get; }

        ParameterIdentifier PushButton1FeatureIdExtendedPressParameterIdentifier { get; }

        ParameterIdentifier PushButton1FeatureIdExtendedPressReleaseParameterIdentifier { get; }

        /// <summary>
        /// Auto acclimatization has its enable per preset but a single pause identifier.
        /// </summary>
        ParameterIdentifier AutoAcclimatizationEnableParameterIdentifier(int preset);

        ParameterIdentifier AutoAcclimatizationPauseParameterIdentifier { get; }

        ParameterIdentifier FeedbackCancellerEnableParameterIdentifier(int preset);

        ParameterIdentifier FeedbackCancellerModeParameterIdentifier(int preset);

        ParameterIdentifier TinnitusTherapyEnableParameterIdentifier(int preset);

        ParameterIdentifier FbcOpmAdaptationRateParameterIdentifier(int preset);

        /// <summary>
        /// The NLMS adaptation identifiers split the spectrum into six bands: below 1250 Hz, then
        /// 1500, 2000, 2500 and 3000 Hz, then above 3250 Hz. Each band is looked up per preset.
        /// </summary>
        ParameterIdentifier FbcNlmsAdaptationBelow1250HzParameterIdentifier(int preset);

        ParameterIdentifier FbcNlmsAdaptation1500HzParameterIdentifier(int preset);

        ParameterIdentifier FbcNlmsAdaptation2000HzParameterIdentifier(int preset);

        ParameterIdentifier FbcNlmsAdaptation2500HzParameterIdentifier(int preset);

        ParameterIdentifier FbcNlmsAdaptation3000HzParameterIdentifier(int preset);

        ParameterIdentifier FbcNlmsAdaptationAbove3250HzParameterIdentifier(int preset);

        /// <summary>
        /// Separate identifiers record that feedback canceller initialization was attempted and
        /// that it completed.
        /// </summary>
        ParameterIdentifier FbcInitializationAttemptedParameterIdentifier { get; }

        ParameterIdentifier FbcInitializationCompletedParameterIdentifier { get; }

        /// <summary>
        /// These three lack the ParameterIdentifier suffix but return identifiers in the same way
        /// as the other members.
        /// </summary>
        ParameterIdentifier WiCrosTransmitterOutputEnable { get; }

        ParameterIdentifier MemoryEnable { get; }

        ParameterIdentifier WirelessMemoryEnable { get; }

        ParameterIdentifier NoiseReductionModeParameterIdentifier(int preset);

        ParameterIdentifier DnnBasedSpatialAwarenessEnabled(int preset);

        /// <summary>
        /// There are three volatile state sync enables, one each for memory, adaptive tuning and LE
        /// Audio streaming volume.
        /// </summary>
        ParameterIdentifier E2eVolatileStateSyncMemoryEnable { get; }

        ParameterIdentifier E2eVolatileStateSyncAdaptiveTuningEnable { get; }

        ParameterIdentifier E2eVolatileStateSyncLeAudioStreamingVolumeEnable { get; }
    }
}
