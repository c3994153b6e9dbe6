/*
 * Maps each CROS access setting to the parameter identifier Piccolo uses for it: a pair of a
 * context name and a parameter name. Per-preset settings take a preset index and get their context
 * from GetPiccoloMemoryContext, so index 0 lands in "Memory1". Device-wide settings use fixed
 * contexts such as "Manufacturer", "System" or "UserInterface". Callers can use the shared
 * instance from Common; every member builds a new identifier on each call and reads no instance
 * state. A few members return an identifier converted from a null string instead of a named pair.
 */
namespace PRINOZO.CalteVo.FirmwareServices.CROS.Implementation
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.ComponentFramework.Data;
    
    
    /// <summary>
    /// Provides the CROS device type access parameter identifiers that apply to Piccolo
    /// </summary>
    public class PiccoloCrosDeviceTypeAccessParameterIdentifiersProvider : ICrosDeviceTypeAccessParameterIdentifiersProvider
    {
        /// <summary>
        /// Backing store for Common; it is handed by reference to ThreadSafe.LazyInit and is not
        /// read anywhere else in this class.
        /// </summary>
        private static ICrosDeviceTypeAccessParameterIdentifiersProvider _common;
        /// <summary>
        /// Passes the field and a factory for this provider to ThreadSafe.LazyInit, which returns
        /// the instance callers share. The class has no instance fields, so any instance gives the
        /// same identifiers as this one.
        /// </summary>
        public static ICrosDeviceTypeAccessParameterIdentifiersProvider Common => ThreadSafe.LazyInit(ref _common, () => new PiccoloCrosDeviceTypeAccessParameterIdentifiersProvider());
        /// <summary>
        /// The four ear-to-ear permission flags share the "Manufacturer" context and differ only in
        /// parameter name. Because each one is an expression-bodied property, reading it twice
        /// gives two separate ParameterIdentifier objects.
        /// </summary>
        public ParameterIdentifier EarToEarMemoryEnabledParameterIdentifier => new ParameterIdentifier("Manufacturer", "CanMemoryBeChangedByOppositeSide");
        public ParameterIdentifier EarToEarMuteEnabledParameterIdentifier => new ParameterIdentifier("Manufacturer", "CanMuteBeChangedByOppositeSide");
        public ParameterIdentifier EarToEarVolumeControlEnabledParameterIdentifier => new ParameterIdentifier("Manufacturer", "CanVolumeBeChangedByOppositeSide");
        public ParameterIdentifier EarToEarTinnitusEnabledParameterIdentifier => new ParameterIdentifier("Manufacturer", "CanTinnitusLevelBeChangedByOppositeSide");
        /// <summary>
        /// The NFMI id of the opposite side sits in the "NfmiGlobal" context, not in a per-preset
        /// memory context, so it is the same for every preset.
        /// </summary>
        public ParameterIdentifier PairedDeviceNFMIIdParameterIdentifier => new ParameterIdentifier("NfmiGlobal", "OppositeSideNfmiDeviceId");
        public ParameterIdentifier ToneFrequencyParameterIdentifier => new ParameterIdentifier("Indicator", "ToneFrequency");
        /// <summary>
        /// Per-preset identifier: preset 2 gives context "Memory3" with name
        /// "WiCrosStreamingMicMode". The same pattern applies to every member below that takes an
        /// int preset.
        /// </summary>
        public ParameterIdentifier StrmEarToEarMicModeParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "WiCrosStreamingMicMode");
        public ParameterIdentifier StrmEarToEarPhoneStreamingModeParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "E2ePhoneStreamingMode");
        public ParameterIdentifier BalanceControlPositionParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "BalanceDefaultIndex");
        /// <summary>
        /// For these three per-preset members the preset argument plays no part. The result comes
        /// from converting a null string to ParameterIdentifier, so callers get whatever that
        /// conversion makes of null rather than a context-and-name pair.
        /// </summary>
        public ParameterIdentifier EarToEarDirectionalityEnablePerPresetParameterIdentifier(int preset) => (string)null;
        public ParameterIdentifier EarToEarMachineNoiseAdaptionEnableParameterIdentifier(int preset) => (string)null;
        public ParameterIdentifier EarToEarWindNoiseAdaptionEnableParameterIdentifier(int preset) => (string)null; 
        /// <summary>
        /// Directionality sync is enabled once in the "System" context. This differs from the
        /// per-preset variant above, which yields the null-string conversion.
        /// </summary>
        public ParameterIdentifier EarToEarDirectionalityEnableParameterIdentifier => new ParameterIdentifier("System", "E2eDirectionalitySyncEnable");
        public ParameterIdentifier EarToEarAdvancedEnvironmentClassificationEnableParameterIdentifier => new ParameterIdentifier("System", "E2eAdvancedEnvironmentClassificationSyncEnable");
        public ParameterIdentifier BalanceControlTableParameterIdentifier => new ParameterIdentifier("System", "BalanceControlTable");
        /// <summary>
        /// The GMR active and inactive feature ids share the "NormalLocalUiFeatureMap" context with
        /// the push-button mappings further down.
        /// </summary>
        public ParameterIdentifier FeatureIdGmrActiveParameterIdentifier => new ParameterIdentifier("NormalLocalUiFeatureMap", "GmrFeatureIdGmrActive");
        public ParameterIdentifier FeatureIdGmrInactiveParameterIdentifier => new ParameterIdentifier("NormalLocalUiFeatureMap", "GmrFeatureIdGmrInactive");
        /// <summary>
        /// Each indicator-enable member returns "IndicatorEnable" under its own indicator context,
        /// for example "IndicatorBalanceDefault" for the default balance position. The boolean
        /// argument is not part of the identifier.
        /// </summary>
        public ParameterIdentifier BalanceDefaultIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorBalanceDefault", "IndicatorEnable");
        public ParameterIdentifier BalanceMaxIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorBalanceMaximum", "IndicatorEnable");
        public ParameterIdentifier BalanceMinIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorBalanceMinimum", "IndicatorEnable");
        public ParameterIdentifier BalanceStepIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorBalanceIntermediate", "IndicatorEnable");
        public ParameterIdentifier WiCrosStartStreamingIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorWiCrosStartStream", "IndicatorEnable");
        public ParameterIdentifier WiCrosStopStreamingIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorWiCrosStopStream", "IndicatorEnable");
        public ParameterIdentifier PowerOnIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorPowerOn", "IndicatorEnable");
        public ParameterIdentifier VcDefaultIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorVcDefault", "IndicatorEnable");
        public ParameterIdentifier VcMaxIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorVcMaximum", "IndicatorEnable");
        public ParameterIdentifier VcMinIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorVcMinimum", "IndicatorEnable");
        public ParameterIdentifier VcIntermediateIndicatorEnableParameterIdentifier(bool isPostNapa) => new ParameterIdentifier("IndicatorVcIntermediate", "IndicatorEnable");
        /// <summary>
        /// The pre-cue flags for memory changes use one context per target memory, numbered 1 to 4.
        /// The parameter name is "PreCueEnable" in each.
        /// </summary>
        public ParameterIdentifier MemoryChangeTo1PreCueEnableParameterIdentifier => new ParameterIdentifier("IndicatorMemoryChangeTo1", "PreCueEnable");
        public ParameterIdentifier MemoryChangeTo2PreCueEnableParameterIdentifier => new ParameterIdentifier("IndicatorMemoryChangeTo2", "PreCueEnable");
        public ParameterIdentifier MemoryChangeTo3PreCueEnableParameterIdentifier => new ParameterIdentifier("IndicatorMemoryChangeTo3", "PreCueEnable");
        public ParameterIdentifier MemoryChangeTo4PreCueEnableParameterIdentifier => new ParameterIdentifier("IndicatorMemoryChangeTo4", "PreCueEnable");
        /// <summary>
        /// Neither rotary switch has a feature-id parameter here. Both members return the same
        /// null-string conversion as the per-preset members above.
        /// </summary>
        public ParameterIdentifier DigitalRotarySwitch1FeatureIdParameterIdentifier => (string)null;
        public ParameterIdentifier DigitalRotarySwitch2FeatureIdParameterIdentifier => (string)null;
        /// <summary>
        /// The three push-button members cover short press-release, extended press and extended
        /// press-release for button 1. All three are in "NormalLocalUiFeatureMap".
        /// </summary>
        public ParameterIdentifier PushButton1FeatureIdShortPressReleaseParameterIdentifier => new ParameterIdentifier("NormalLocalUiFeatureMap", "PushButton1FeatureIdShortPressRelease");
        public ParameterIdentifier PushButton1FeatureIdExtendedPressParameterIdentifier => new ParameterIdentifier("NormalLocalUiFeatureMap", "PushButton1FeatureIdExtendedPress");
        public ParameterIdentifier PushButton1FeatureIdExtendedPressReleaseParameterIdentifier => new ParameterIdentifier("NormalLocalUiFeatureMap", "PushButton1FeatureIdExtendedPressRelease");
        /// <summary>
        /// The enable flag is per preset, for example preset 0 gives
        /// "Memory1"/"AutoAcclimatizationEnable". The pause flag on the next line is global, in
        /// "MemoryGlobal".
        /// </summary>
        public ParameterIdentifier AutoAcclimatizationEnableParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "AutoAcclimatizationEnable");
        public ParameterIdentifier AutoAcclimatizationPauseParameterIdentifier => new ParameterIdentifier("MemoryGlobal", "AutoAcclimatizationPause");
        /// <summary>
        /// The feedback canceller settings from here to the 3250 Hz adaptation are all per preset.
        /// Each resolves its context through GetPiccoloMemoryContext with the caller's index.
        /// </summary>
        public ParameterIdentifier FeedbackCancellerEnableParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcEnable");
        public ParameterIdentifier FeedbackCancellerModeParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcMode");
        public ParameterIdentifier TinnitusTherapyEnableParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "TinnitusTherapyEnable");
        public ParameterIdentifier FbcOpmAdaptationRateParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcOpmAdaptationRate");
        public ParameterIdentifier FbcNlmsAdaptationBelow1250HzParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcNlmsAdaptationBelow1250Hz");
        public ParameterIdentifier FbcNlmsAdaptation1500HzParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcNlmsAdaptation1500Hz");
        public ParameterIdentifier FbcNlmsAdaptation2000HzParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcNlmsAdaptation2000Hz");
        public ParameterIdentifier FbcNlmsAdaptation2500HzParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcNlmsAdaptation2500Hz");
        public ParameterIdentifier FbcNlmsAdaptation3000HzParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcNlmsAdaptation3000Hz");
        public ParameterIdentifier FbcNlmsAdaptationAbove3250HzParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "FbcNlmsAdaptationAbove3250Hz");
        /// <summary>
        /// The FBC initialization attempted and completed flags are device-wide "System"
        /// parameters. Unlike the adaptation settings above, they take no preset.
        /// </summary>
        public ParameterIdentifier FbcInitializationAttemptedParameterIdentifier => new ParameterIdentifier("System", "FbcInitializationAttempted");
        public ParameterIdentifier FbcInitializationCompletedParameterIdentifier => new ParameterIdentifier("System", "FbcInitializationCompleted");
        /// <summary>
        /// A property without the ParameterIdentifier suffix used by most members, but built the
        /// same way, from the "System" context.
        /// </summary>
        public ParameterIdentifier WiCrosTransmitterOutputEnable => new ParameterIdentifier("System", "WiCrosTxOutputEnable");
        public ParameterIdentifier MemoryEnable => new ParameterIdentifier("UserInterface", "MemoryEnable");
        /// <summary>
        /// Wireless memory enable lives in "BleConfiguration", apart from the "UserInterface"
        /// MemoryEnable on the line above.
        /// </summary>
        public ParameterIdentifier WirelessMemoryEnable => new ParameterIdentifier("BleConfiguration", "WirelessMemoryEnable");
        public ParameterIdentifier NoiseReductionModeParameterIdentifier(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "NoiseReductionMode");
        public ParameterIdentifier DnnBasedSpatialAwarenessEnabled(int preset) => new ParameterIdentifier(GetPiccoloMemoryContext(preset), "DnnBasedSpatialAwarenessEnable");
        /// <summary>
        /// The three volatile-state sync flags are all in the "UserInterface" context and do not
        /// vary by preset.
        /// </summary>
        public ParameterIdentifier E2eVolatileStateSyncMemoryEnable => new ParameterIdentifier("UserInterface", "E2eVolatileStateSyncMemoryEnable");
        public ParameterIdentifier E2eVolatileStateSyncAdaptiveTuningEnable => new ParameterIdentifier("UserInterface", "E2eVolatileStateSyncAdaptiveTuningEnable");
        public ParameterIdentifier E2eVolatileStateSyncLeAudioStreamingVolumeEnable => new ParameterIdentifier("UserInterface", "E2eVolatileStateSyncLeAudioStreamingVolumeEnable");

        /// <summary>
        /// Adds one to the index and appends it to "Memory": 0 gives "Memory1" and 3 gives
        /// "Memory4". No range check is made, so -1 gives "Memory0".
        /// </summary>
        private static string GetPiccoloMemoryContext(int preset) => "Memory" + (preset + 1);
    }
}
