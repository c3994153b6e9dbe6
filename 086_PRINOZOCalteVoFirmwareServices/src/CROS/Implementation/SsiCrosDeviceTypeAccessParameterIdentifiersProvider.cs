/*
 * Maps named CROS-related settings to the firmware ParameterIdentifier used on SSI devices, behind
 * ICrosDeviceTypeAccessParameterIdentifiersProvider. The class holds no instance state, and each
 * property or method builds a new ParameterIdentifier on every call, so callers should not rely on
 * reference identity. A shared instance is available through Common. Identifiers come in three
 * forms: a plain name, a name plus a preset index, and, for indicator settings, a name chosen by
 * the isPostNapa flag. Members with no SSI counterpart return null, so callers must check before
 * use.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;

namespace PRINOZO.CalteVo.FirmwareServices.CROS.Implementation
{
    public class SsiCrosDeviceTypeAccessParameterIdentifiersProvider
        : ICrosDeviceTypeAccessParameterIdentifiersProvider
    {
        /// <summary>
        /// Backing field for Common; it stays null until Common is first read.
        /// </summary>
        private static ICrosDeviceTypeAccessParameterIdentifiersProvider _common;

        /// <summary>
        /// Hands _common by reference to ThreadSafe.LazyInit together with a factory that
        /// constructs this class, so the shared instance is built on demand rather than when the
        /// type loads.
        /// </summary>
        public static ICrosDeviceTypeAccessParameterIdentifiersProvider Common =>
            ThreadSafe.LazyInit(ref _common, () => new SsiCrosDeviceTypeAccessParameterIdentifiersProvider());

        /// <summary>
        /// Identifiers without a preset carry only a name. The preset-taking members below add the
        /// preset index as a second constructor argument.
        /// </summary>
        public ParameterIdentifier EarToEarMemoryEnabledParameterIdentifier =>
            new ParameterIdentifier(@"MDA_IsEarToEarMemoryEnabled");

        public ParameterIdentifier EarToEarMuteEnabledParameterIdentifier =>
            new ParameterIdentifier(@"MDA_IsEarToEarMuteEnabled");

        public ParameterIdentifier EarToEarVolumeControlEnabledParameterIdentifier =>
            new ParameterIdentifier(@"MDA_IsEarToEarVolumeControlEnabled");

        public ParameterIdentifier EarToEarTinnitusEnabledParameterIdentifier =>
            new ParameterIdentifier(@"MDA_IsEarToEarTinnitusEnabled");

        public ParameterIdentifier PairedDeviceNFMIIdParameterIdentifier =>
            new ParameterIdentifier("Nfmi_PairedDeviceId");

        public ParameterIdentifier ToneFrequencyParameterIdentifier => new ParameterIdentifier("ToneFrequency");

        /// <summary>
        /// The preset index is passed through unchanged. For preset 2, this gives
        /// StrmE2EXStreamingMicMode with preset 2, a separate identifier for each preset.
        /// </summary>
        public ParameterIdentifier StrmEarToEarMicModeParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"StrmE2EXStreamingMicMode", preset);

        public ParameterIdentifier StrmEarToEarPhoneStreamingModeParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"StrmE2EPhoneStreamingMode", preset);

        public ParameterIdentifier BalanceControlPositionParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"BalanceControlPosition", preset);

        public ParameterIdentifier EarToEarDirectionalityEnablePerPresetParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"E2E_AD_Enable", preset);

        public ParameterIdentifier EarToEarMachineNoiseAdaptionEnableParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"E2E_EDA_MachNoiseAdaptEnable", preset);

        public ParameterIdentifier EarToEarWindNoiseAdaptionEnableParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"E2E_EDA_WindNoiseAdaptEnable", preset);

        /// <summary>
        /// Returns null. The per-preset E2E_AD_Enable form above is the only directionality-enable
        /// name given here.
        /// </summary>
        public ParameterIdentifier EarToEarDirectionalityEnableParameterIdentifier => null;

        /// <summary>
        /// Also null; no SSI name is given for this setting.
        /// </summary>
        public ParameterIdentifier EarToEarAdvancedEnvironmentClassificationEnableParameterIdentifier => null;

        public ParameterIdentifier BalanceControlTableParameterIdentifier => new ParameterIdentifier(@"BalanceControlTable");

        public ParameterIdentifier FeatureIdGmrActiveParameterIdentifier =>
            new ParameterIdentifier(@"UI_GMR_FeatureIDGMRActive");

        public ParameterIdentifier FeatureIdGmrInactiveParameterIdentifier =>
            new ParameterIdentifier(@"UI_GMR_FeatureIDGMRInactive");

        /// <summary>
        /// Each indicator method picks between two names using isPostNapa. False gives the flat
        /// name, and true gives an EEPROM_Indicator_&lt;event&gt;:IndicatorEnable name. The same
        /// pattern repeats through VcIntermediateIndicatorEnableParameterIdentifier.
        /// </summary>
        public ParameterIdentifier BalanceDefaultIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"BalanceDefaultIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_BalanceDefault:IndicatorEnable");
        }

        public ParameterIdentifier BalanceMaxIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"BalanceMaxIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_BalanceMax:IndicatorEnable");
        }

        public ParameterIdentifier BalanceMinIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"BalanceMinIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_BalanceMin:IndicatorEnable");
        }

        /// <summary>
        /// The step indicator maps to the Intermediate names. isPostNapa true gives
        /// EEPROM_Indicator_BalanceIntermediate:IndicatorEnable, and false gives
        /// BalanceIntermediateIndicatorEnable.
        /// </summary>
        public ParameterIdentifier BalanceStepIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"BalanceIntermediateIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_BalanceIntermediate:IndicatorEnable");
        }

        /// <summary>
        /// The WiCros streaming indicators use the XStrm names. For example, false gives
        /// StartXStrmIndicatorEnable and true gives EEPROM_Indicator_StartXStrm:IndicatorEnable.
        /// </summary>
        public ParameterIdentifier WiCrosStartStreamingIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"StartXStrmIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_StartXStrm:IndicatorEnable");
        }

        public ParameterIdentifier WiCrosStopStreamingIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"StopXStrmIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_StopXStrm:IndicatorEnable");
        }

        public ParameterIdentifier PowerOnIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"PowerOnIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_PowerOn:IndicatorEnable");
        }

        public ParameterIdentifier VcDefaultIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"VCDefaultIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_VCDefault:IndicatorEnable");
        }

        public ParameterIdentifier VcMaxIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"VCMaxIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_VCMax:IndicatorEnable");
        }

        public ParameterIdentifier VcMinIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"VCMinIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_VCMin:IndicatorEnable");
        }

        public ParameterIdentifier VcIntermediateIndicatorEnableParameterIdentifier(bool isPostNapa)
        {
            if (!isPostNapa)
            {
                return new ParameterIdentifier(@"VCIntermediateIndicatorEnable");
            }

            return new ParameterIdentifier(@"EEPROM_Indicator_VCIntermediate:IndicatorEnable");
        }

        /// <summary>
        /// The memory-change pre-cue identifiers exist only in the EEPROM_Indicator form and take
        /// no isPostNapa flag, unlike the indicator-enable methods above. They select PreCueEnable
        /// rather than IndicatorEnable.
        /// </summary>
        public ParameterIdentifier MemoryChangeTo1PreCueEnableParameterIdentifier =>
            new ParameterIdentifier(@"EEPROM_Indicator_MemoryChangeTo1:PreCueEnable");

        public ParameterIdentifier MemoryChangeTo2PreCueEnableParameterIdentifier =>
            new ParameterIdentifier(@"EEPROM_Indicator_MemoryChangeTo2:PreCueEnable");

        public ParameterIdentifier MemoryChangeTo3PreCueEnableParameterIdentifier =>
            new ParameterIdentifier(@"EEPROM_Indicator_MemoryChangeTo3:PreCueEnable");

        public ParameterIdentifier MemoryChangeTo4PreCueEnableParameterIdentifier =>
            new ParameterIdentifier(@"EEPROM_Indicator_MemoryChangeTo4:PreCueEnable");

        /// <summary>
        /// The user-interface control identifiers carry no preset and have a single name each, with
        /// no isPostNapa variant.
        /// </summary>
        public ParameterIdentifier DigitalRotarySwitch1FeatureIdParameterIdentifier =>
            new ParameterIdentifier(@"UI_DigitalRotarySwitch1_FeatureIDRotate");

        public ParameterIdentifier DigitalRotarySwitch2FeatureIdParameterIdentifier =>
            new ParameterIdentifier(@"UI_DigitalRotarySwitch2_FeatureIDRotate");

        public ParameterIdentifier PushButton1FeatureIdShortPressReleaseParameterIdentifier =>
            new ParameterIdentifier(@"UI_Pushbutton1_FeatureIDShortPressRelease");

        public ParameterIdentifier PushButton1FeatureIdExtendedPressParameterIdentifier =>
            new ParameterIdentifier(@"UI_Pushbutton1_FeatureIDExtendedPress");

        public ParameterIdentifier PushButton1FeatureIdExtendedPressReleaseParameterIdentifier =>
            new ParameterIdentifier(@"UI_Pushbutton1_FeatureIDExtendedPressRelease");

        /// <summary>
        /// AutoAcclimatizationEnable is built per preset, while AutoAcclimatizationPause below
        /// carries no preset.
        /// </summary>
        public ParameterIdentifier AutoAcclimatizationEnableParameterIdentifier(int preset)
            => new ParameterIdentifier("AutoAcclimatizationEnable", preset);

        public ParameterIdentifier AutoAcclimatizationPauseParameterIdentifier =>
            new ParameterIdentifier("AutoAcclimatizationPause");

        /// <summary>
        /// The preset argument is not used here or in the feedback-canceller and tinnitus members
        /// that follow. Every preset gets the same name-only identifier, so preset 0 and preset 3
        /// produce equal results.
        /// </summary>
        public ParameterIdentifier FeedbackCancellerEnableParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FeedbackCancellerEnable");

        /// <summary>
        /// The mode identifier maps to the FeedbackCancellerAdaptationEnable parameter name.
        /// </summary>
        public ParameterIdentifier FeedbackCancellerModeParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FeedbackCancellerAdaptationEnable");

        public ParameterIdentifier TinnitusTherapyEnableParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"TinnitusTherapyEnable");

        public ParameterIdentifier FbcOpmAdaptationRateParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCOPMAdaptationRate");

        /// <summary>
        /// The below-1250 Hz band maps to the parameter named for 1000 Hz, while the above-3250 Hz
        /// band keeps a name matching its member.
        /// </summary>
        public ParameterIdentifier FbcNlmsAdaptationBelow1250HzParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCNLMSAdaptation1000Hz");

        public ParameterIdentifier FbcNlmsAdaptation1500HzParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCNLMSAdaptation1500Hz");

        public ParameterIdentifier FbcNlmsAdaptation2000HzParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCNLMSAdaptation2000Hz");

        public ParameterIdentifier FbcNlmsAdaptation2500HzParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCNLMSAdaptation2500Hz");

        public ParameterIdentifier FbcNlmsAdaptation3000HzParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCNLMSAdaptation3000Hz");

        public ParameterIdentifier FbcNlmsAdaptationAbove3250HzParameterIdentifier(int preset) =>
            new ParameterIdentifier(@"FBCNLMSAdaptationAbove3250Hz");

        /// <summary>
        /// The two FBC initialization identifiers are plain names with no preset.
        /// </summary>
        public ParameterIdentifier FbcInitializationAttemptedParameterIdentifier =>
            new ParameterIdentifier(@"FBCInitAttempted");

        public ParameterIdentifier FbcInitializationCompletedParameterIdentifier =>
            new ParameterIdentifier(@"FBCInitializationComplete");

        /// <summary>
        /// A plain name with no preset, even though the streaming mode and mic mode identifiers
        /// above are per preset.
        /// </summary>
        public ParameterIdentifier WiCrosTransmitterOutputEnable =>
            new ParameterIdentifier(@"StrmE2EXStrmTxOutputEnable");

        /// <summary>
        /// MemoryEnable and WirelessMemoryEnable lack the ParameterIdentifier suffix, but they
        /// return identifiers in the same way: a new name-only instance on each read.
        /// </summary>
        public ParameterIdentifier MemoryEnable => new ParameterIdentifier(@"MemoryEnable");

        public ParameterIdentifier WirelessMemoryEnable => new ParameterIdentifier(@"MemoryInWirelessBitmaskEnable");

        /// <summary>
        /// Built per preset, like the streaming-mode identifiers, so each preset index yields a
        /// distinct NR_Mode identifier.
        /// </summary>
        public ParameterIdentifier NoiseReductionModeParameterIdentifier(int preset)
            => new ParameterIdentifier("NR_Mode", preset);

        /// <summary>
        /// The three E2E volatile-state-sync members always return null. They are marked CanBeNull
        /// so that annotation-aware tooling warns callers who dereference them unchecked.
        /// </summary>
        [CanBeNull]
        public ParameterIdentifier E2eVolatileStateSyncMemoryEnable
            => null;

        [CanBeNull]
        public ParameterIdentifier E2eVolatileStateSyncAdaptiveTuningEnable
            => null;

        [CanBeNull]
        public ParameterIdentifier E2eVolatileStateSyncLeAudioStreamingVolumeEnable
            => null;

        /// <summary>
        /// Returns null for every preset. It has no CanBeNull mark, but callers still need the same
        /// null check as for the members above.
        /// </summary>
        public ParameterIdentifier DnnBasedSpatialAwarenessEnabled(int preset) => null;
    }
}
