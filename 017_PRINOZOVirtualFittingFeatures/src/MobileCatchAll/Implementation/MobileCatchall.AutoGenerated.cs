/*
 * Feeds a fixed list of parameter names into the inherited Add method of
 * MobileCatchAllFeatureBase. The list is several hundred string literals. Some are passed alone
 * and some are passed with an integer index, and every index used lies between 0 and 5. The
 * constructor only hands its factory to the base class. All the Add calls sit in
 * OnDependenciesResolved, so none of the names is supplied until that method runs, and every run
 * repeats the whole sequence. The calls have no branches or loops, so the literals alone decide
 * what reaches Add; whatever storage or checking applies to them belongs to the base class.
 */
namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Logging;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using PRINOZO.VirtualFitting.Features.MobileCatchAll;
    using PRINOZO.VirtualFitting.Features.Meco;

    /// <summary>
    /// Declares no fields and no members of its own beyond the constructor and the listener method.
    /// Because every name goes through the inherited Add, a change in how names are held, looked up
    /// or checked has to be made in MobileCatchAllFeatureBase, not here. Implementing
    /// IDependencyResolutionListener is what lets the list be built in OnDependenciesResolved
    /// rather than at construction time.
    /// </summary>
    public class MobileCatchAllFeatureForPython : MobileCatchAllFeatureBase, IDependencyResolutionListener
    {
        /// <summary>
        /// Makes no Add call, so a newly built instance has supplied none of the names below. The
        /// factory is passed unchanged to the base constructor, which is where any use of it
        /// happens.
        /// </summary>
        public MobileCatchAllFeatureForPython(IParameterValueProviderFactory parameterValueProviderFactory)
            : base(parameterValueProviderFactory)
        {
        }

        /// <summary>
        /// Runs every Add call in a fixed sequence with no condition, loop or early return. If Add
        /// throws partway through, the names before that call have already been passed and the rest
        /// are not. The shown code keeps no flag that skips a second run, so each call of this
        /// method repeats the full list of calls, including the names that already appear twice
        /// within it.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // The MDA_ names use the one-argument Add overload throughout this block. The
            // one-argument and two-argument forms are separate calls, so moving a name from one
            // form to the other changes which base method receives it.
            Add("MDA_AdaptiveExpansionApplied");
            Add("MDA_AidState");
            Add("MDA_BestFitParameterSetVersion");
            Add("MDA_BrandTime");
            Add("MDA_CircuitFeaturePackageId");
            // The slash is part of the literal and reaches Add unchanged; nothing in this method
            // splits, trims or escapes any of the strings.
            Add("MDA_CROS/BiCROSDeviceType");
            Add("MDA_DesignGroupId");
            Add("MDA_FirstTargetMatchAppliedToMemorySix");
            Add("MDA_FitDepth");
            Add("MDA_FittingTime");
            Add("MDA_HardwareConfiguration");
            Add("MDA_InUserTestMode");
            Add("MDA_IsAidInTestMode");
            Add("MDA_IsFittedAsBinaural");
            Add("MDA_IsPushButtonMixed");
            Add("MDA_IsRealEarCapable");
            Add("MDA_IsRealEarMeasurementTestToneLevelSetToPediatric");
            Add("MDA_ManufacturerId");
            Add("MDA_MatrixGain");
            Add("MDA_MatrixPeakOutput");
            Add("MDA_MiniMobileEnabled");
            Add("MDA_PairedAidAddress");
            Add("MDA_ProcessedAutoPathCondition");
            Add("MDA_ProductFamilyId");
            Add("MDA_ProductLineId");
            // MDA_AidState is passed here for the second time in this block, with the same single
            // argument as before. A rename has to touch both calls, and how a repeated name is
            // handled is decided by Add.
            Add("MDA_AidState");
            Add("MDA_IsBrandedBySuite");
            Add("MDA_RemoteMicrophoneEnabled");
            Add("MDA_ShellCode");
            Add("MDA_StyleId");
            Add("MDA_GaltetoTelephoneBackCompatHasBeenRun");
            Add("MDA_GaltetoTelephoneBeepTonesEnabled");
            Add("MDA_GaltetoTelephoneBeepTonesLevelOffsetFrom60dB");
            Add("MDA_UncomfortableLoudnessLevelSource");
            Add("MDA_UseAdvancedRealEarModelError");
            Add("MDA_UseMeasuredRealEarToCouplerDifference");
            Add("MDA_WirelessRemoteStyle");
            Add("MDA_WirelessRemoteType");
            Add("MDA_MeasuredRealEarUnaidedGain");
            Add("MDA_MeasuredModelError");
            Add("MDA_UseAutoRemModelError");
            // From here on, many names are passed once for each index value with the two-argument
            // Add. ADCInputSource gets six calls carrying 2, 0, 3, 5, 4 and 1, which covers each
            // value from 0 to 5 exactly once. The order differs from one name to the next, and
            // nothing shown gives that order any meaning.
            Add("ADCInputSource", 2);
            Add("ADCInputSource", 0);
            Add("ADCInputSource", 3);
            Add("ADCInputSource", 5);
            Add("ADCInputSource", 4);
            Add("ADCInputSource", 1);
            // ADCMute follows the same complete pattern: 4, 0, 5, 2, 1 and 3, with no gap and no
            // repeat. Supporting another index would therefore take one extra call for every
            // indexed name, not a change to one line.
            Add("ADCMute", 4);
            Add("ADCMute", 0);
            Add("ADCMute", 5);
            Add("ADCMute", 2);
            Add("ADCMute", 1);
            Add("ADCMute", 3);
            // These ADP_ names take no index. The BNR_ and MNR_ names further down share the same
            // suffixes but are passed once per index from 0 to 5.
            Add("ADP_BNR_AHL_MaxAttnAboveTk");
            Add("ADP_BNR_AHL_SlopeAboveTk");
            Add("ADP_BNR_GainRuleMaxAttendB");
            Add("ADP_BNR_GainTaylorSlope");
            Add("ADP_BNR_SNROffsetdB");
            Add("ADP_MNR_AHL_MaxAttnAboveTk");
            Add("ADP_MNR_AHL_SlopeAboveTk");
            Add("ADP_MNR_GainRuleMaxAttendB");
            Add("ADP_MNR_GainTaylorSlope");
            Add("ADP_MNR_SNROffsetdB");
            // Each Aec...Probability name below gets its own run of six calls. Nothing in this
            // method checks that a run is complete, so removing a single line would leave that
            // name supplied for five indices only. For example, dropping the index 3 call for
            // AecMusicDetectionProbability would do this.
            Add("AecMachineNoiseDetectionProbability", 4);
            Add("AecMachineNoiseDetectionProbability", 1);
            Add("AecMachineNoiseDetectionProbability", 5);
            Add("AecMachineNoiseDetectionProbability", 0);
            Add("AecMachineNoiseDetectionProbability", 2);
            Add("AecMachineNoiseDetectionProbability", 3);
            Add("AecMusicDetectionProbability", 1);
            Add("AecMusicDetectionProbability", 3);
            Add("AecMusicDetectionProbability", 4);
            Add("AecMusicDetectionProbability", 0);
            Add("AecMusicDetectionProbability", 2);
            Add("AecMusicDetectionProbability", 5);
            Add("AecNonMachineNoiseDetectionProbability", 2);
            Add("AecNonMachineNoiseDetectionProbability", 0);
            Add("AecNonMachineNoiseDetectionProbability", 4);
            Add("AecNonMachineNoiseDetectionProbability", 5);
            Add("AecNonMachineNoiseDetectionProbability", 3);
            Add("AecNonMachineNoiseDetectionProbability", 1);
            Add("AecNonMusicDetectionProbability", 5);
            Add("AecNonMusicDetectionProbability", 1);
            Add("AecNonMusicDetectionProbability", 0);
            Add("AecNonMusicDetectionProbability", 3);
            Add("AecNonMusicDetectionProbability", 2);
            Add("AecNonMusicDetectionProbability", 4);
            Add("AecNonWindNoiseDetectionProbability", 2);
            Add("AecNonWindNoiseDetectionProbability", 1);
            Add("AecNonWindNoiseDetectionProbability", 4);
            Add("AecNonWindNoiseDetectionProbability", 3);
            Add("AecNonWindNoiseDetectionProbability", 0);
            Add("AecNonWindNoiseDetectionProbability", 5);
            Add("AecSpeechInNoiseDetectionProbability", 4);
            Add("AecSpeechInNoiseDetectionProbability", 2);
            Add("AecSpeechInNoiseDetectionProbability", 3);
            Add("AecSpeechInNoiseDetectionProbability", 0);
            Add("AecSpeechInNoiseDetectionProbability", 5);
            Add("AecSpeechInNoiseDetectionProbability", 1);
            Add("AecSpeechInQuietDetectionProbability", 2);
            Add("AecSpeechInQuietDetectionProbability", 3);
            Add("AecSpeechInQuietDetectionProbability", 4);
            Add("AecSpeechInQuietDetectionProbability", 0);
            Add("AecSpeechInQuietDetectionProbability", 1);
            Add("AecSpeechInQuietDetectionProbability", 5);
            Add("AecWindNoiseDetectionProbability", 3);
            Add("AecWindNoiseDetectionProbability", 1);
            Add("AecWindNoiseDetectionProbability", 4);
            Add("AecWindNoiseDetectionProbability", 5);
            Add("AecWindNoiseDetectionProbability", 2);
            Add("AecWindNoiseDetectionProbability", 0);
            // Single-argument names resume here but are mixed with indexed ones in the next few
            // lines. The argument count has to be read call by call rather than assumed from the
            // neighbouring names.
            Add("AidStyle");
            Add("AidType");
            Add("AlertCategoryImportantEnable");
            Add("AlertCategoryIndicatorIndex");
            Add("AlertCategorySilentEnable");
            Add("AudiologyIdentityMDADevelopmentVersion");
            Add("AudiologyIdentityMDAReleaseVersion");
            // AutoAcclimatizationEnable is the only name in the method passed with just one index
            // value, 4. It is not part of a 0-to-5 run and has no one-argument call either.
            Add("AutoAcclimatizationEnable", 4);
            Add("AutoDirectTransitionTimeConstant");
            // BalanceControlPosition goes back to a full run: 3, 2, 4, 0, 1 and 5.
            Add("BalanceControlPosition", 3);
            Add("BalanceControlPosition", 2);
            Add("BalanceControlPosition", 4);
            Add("BalanceControlPosition", 0);
            Add("BalanceControlPosition", 1);
            Add("BalanceControlPosition", 5);
            // Both BLE_In_Use names are passed once with no index.
            Add("BLE_In_Use_Image");
            Add("BLE_In_Use_Parameters");
            // The BNR_ block covers nine names, each with a complete 0-to-5 run, so it makes 9 × 6
            // = 54 calls. The ADP_BNR_ and NC_BNR_ names elsewhere pass only five of these
            // suffixes, and they pass them without an index.
            Add("BNR_AHL_MaxAttnAboveTk", 5);
            Add("BNR_AHL_MaxAttnAboveTk", 3);
            Add("BNR_AHL_MaxAttnAboveTk", 1);
            Add("BNR_AHL_MaxAttnAboveTk", 4);
            Add("BNR_AHL_MaxAttnAboveTk", 0);
            Add("BNR_AHL_MaxAttnAboveTk", 2);
            Add("BNR_AHL_MaxAttnBelowTk", 3);
            Add("BNR_AHL_MaxAttnBelowTk", 1);
            Add("BNR_AHL_MaxAttnBelowTk", 0);
            Add("BNR_AHL_MaxAttnBelowTk", 4);
            Add("BNR_AHL_MaxAttnBelowTk", 5);
            Add("BNR_AHL_MaxAttnBelowTk", 2);
            Add("BNR_AHL_SlopeAboveTk", 1);
            Add("BNR_AHL_SlopeAboveTk", 0);
            Add("BNR_AHL_SlopeAboveTk", 2);
            Add("BNR_AHL_SlopeAboveTk", 4);
            Add("BNR_AHL_SlopeAboveTk", 5);
            Add("BNR_AHL_SlopeAboveTk", 3);
            Add("BNR_AHL_SlopeBelowTk", 4);
            Add("BNR_AHL_SlopeBelowTk", 2);
            Add("BNR_AHL_SlopeBelowTk", 0);
            Add("BNR_AHL_SlopeBelowTk", 1);
            Add("BNR_AHL_SlopeBelowTk", 5);
            Add("BNR_AHL_SlopeBelowTk", 3);
            Add("BNR_GainRuleMaxAttendB", 0);
            Add("BNR_GainRuleMaxAttendB", 5);
            Add("BNR_GainRuleMaxAttendB", 4);
            Add("BNR_GainRuleMaxAttendB", 1);
            Add("BNR_GainRuleMaxAttendB", 2);
            Add("BNR_GainRuleMaxAttendB", 3);
            Add("BNR_GainTaylorSlope", 3);
            Add("BNR_GainTaylorSlope", 1);
            Add("BNR_GainTaylorSlope", 2);
            Add("BNR_GainTaylorSlope", 5);
            Add("BNR_GainTaylorSlope", 0);
            Add("BNR_GainTaylorSlope", 4);
            // BNR_MaxLateralAttenuation and BNR_PowerDifferencePenalizationCoeff have no MNR_
            // counterpart in this method. The BNR_ and MNR_ blocks therefore differ by these two
            // names, 12 calls in all.
            Add("BNR_MaxLateralAttenuation", 2);
            Add("BNR_MaxLateralAttenuation", 1);
            Add("BNR_MaxLateralAttenuation", 5);
            Add("BNR_MaxLateralAttenuation", 0);
            Add("BNR_MaxLateralAttenuation", 4);
            Add("BNR_MaxLateralAttenuation", 3);
            Add("BNR_PowerDifferencePenalizationCoeff", 4);
            Add("BNR_PowerDifferencePenalizationCoeff", 0);
            Add("BNR_PowerDifferencePenalizationCoeff", 3);
            Add("BNR_PowerDifferencePenalizationCoeff", 1);
            Add("BNR_PowerDifferencePenalizationCoeff", 2);
            Add("BNR_PowerDifferencePenalizationCoeff", 5);
            Add("BNR_SNROffsetdB", 0);
            Add("BNR_SNROffsetdB", 2);
            Add("BNR_SNROffsetdB", 5);
            Add("BNR_SNROffsetdB", 3);
            Add("BNR_SNROffsetdB", 4);
            Add("BNR_SNROffsetdB", 1);
            // DAIMode is indexed with the order 0, 2, 4, 5, 3, 1, and it is the last indexed name
            // before a long stretch of single-argument ones.
            Add("DAIMode", 0);
            Add("DAIMode", 2);
            Add("DAIMode", 4);
            Add("DAIMode", 5);
            Add("DAIMode", 3);
            Add("DAIMode", 1);
            // From Device_Name to DtmfWirelessToggleKeyIndex, each name is passed once with no
            // index. Some of these names are written with DTMF in capitals and others with Dtmf;
            // each literal reaches Add exactly as written.
            Add("Device_Name");
            Add("DHFRevision");
            Add("DTMFEnableInFittingSession");
            Add("DtmfLockFlag");
            Add("DtmfLockMapping");
            Add("DtmfMemDecrMapping");
            Add("DtmfMemIncrMapping");
            Add("DtmfMuteMapping");
            Add("DTMFRemoteControlEnableFlag");
            Add("DtmfTTDecrMapping");
            Add("DtmfTTIncrMapping");
            Add("DtmfVolDecrMapping");
            Add("DtmfVolIncrMapping");
            Add("DtmfWirelessToggleKeyIndex");
            // The two E2E_ names take no index, like the names just above.
            Add("E2E_DD_ODD_FrontRearThreshold");
            Add("E2E_EDA_AttenuationThreshold");
            // Each indicator literal joins an indicator name and a field name with a colon inside
            // one string, and Add receives the whole string. ANCS_Email passes seven fields:
            // CueLevelTone, PostCueEnable, PreCueEnable, RepeatCount, RepeatDelay, SpeechIndex and
            // SpeechLevel. Later comments call these the seven common fields.
            Add("EEPROM_Indicator_ANCS_Email:CueLevelTone");
            Add("EEPROM_Indicator_ANCS_Email:PostCueEnable");
            Add("EEPROM_Indicator_ANCS_Email:PreCueEnable");
            Add("EEPROM_Indicator_ANCS_Email:RepeatCount");
            Add("EEPROM_Indicator_ANCS_Email:RepeatDelay");
            Add("EEPROM_Indicator_ANCS_Email:SpeechIndex");
            Add("EEPROM_Indicator_ANCS_Email:SpeechLevel");
            // ANCS_Schedule, and ANCS_Social after it, pass the same seven fields as ANCS_Email,
            // in the same order.
            Add("EEPROM_Indicator_ANCS_Schedule:CueLevelTone");
            Add("EEPROM_Indicator_ANCS_Schedule:PostCueEnable");
            Add("EEPROM_Indicator_ANCS_Schedule:PreCueEnable");
            Add("EEPROM_Indicator_ANCS_Schedule:RepeatCount");
            Add("EEPROM_Indicator_ANCS_Schedule:RepeatDelay");
            Add("EEPROM_Indicator_ANCS_Schedule:SpeechIndex");
            Add("EEPROM_Indicator_ANCS_Schedule:SpeechLevel");
            Add("EEPROM_Indicator_ANCS_Social:CueLevelTone");
            Add("EEPROM_Indicator_ANCS_Social:PostCueEnable");
            Add("EEPROM_Indicator_ANCS_Social:PreCueEnable");
            Add("EEPROM_Indicator_ANCS_Social:RepeatCount");
            Add("EEPROM_Indicator_ANCS_Social:RepeatDelay");
            Add("EEPROM_Indicator_ANCS_Social:SpeechIndex");
            Add("EEPROM_Indicator_ANCS_Social:SpeechLevel");
            // Indicators do not all pass the same fields, and nothing pads them to a common shape.
            // DtmfEeFail passes six fields and leaves out SpeechLevel, so adding a field to one
            // indicator does not add it to any other.
            Add("EEPROM_Indicator_DtmfEeFail:CueLevelTone");
            Add("EEPROM_Indicator_DtmfEeFail:PostCueEnable");
            Add("EEPROM_Indicator_DtmfEeFail:PreCueEnable");
            Add("EEPROM_Indicator_DtmfEeFail:RepeatCount");
            Add("EEPROM_Indicator_DtmfEeFail:RepeatDelay");
            Add("EEPROM_Indicator_DtmfEeFail:SpeechIndex");
            // DtmfLock passes ten fields: the seven common ones plus IndicatorEnable,
            // IndicatorTone and PlayAsTone. RemoteControlPair further down passes the same ten.
            Add("EEPROM_Indicator_DtmfLock:CueLevelTone");
            Add("EEPROM_Indicator_DtmfLock:IndicatorEnable");
            Add("EEPROM_Indicator_DtmfLock:IndicatorTone");
            Add("EEPROM_Indicator_DtmfLock:PlayAsTone");
            Add("EEPROM_Indicator_DtmfLock:PostCueEnable");
            Add("EEPROM_Indicator_DtmfLock:PreCueEnable");
            Add("EEPROM_Indicator_DtmfLock:RepeatCount");
            Add("EEPROM_Indicator_DtmfLock:RepeatDelay");
            Add("EEPROM_Indicator_DtmfLock:SpeechIndex");
            Add("EEPROM_Indicator_DtmfLock:SpeechLevel");
            // DTMFTimeOut stops at six fields with no SpeechLevel, like DtmfEeFail. Its capitals
            // differ from the other Dtmf indicators, and the literal carries that spelling as
            // written.
            Add("EEPROM_Indicator_DTMFTimeOut:CueLevelTone");
            Add("EEPROM_Indicator_DTMFTimeOut:PostCueEnable");
            Add("EEPROM_Indicator_DTMFTimeOut:PreCueEnable");
            Add("EEPROM_Indicator_DTMFTimeOut:RepeatCount");
            Add("EEPROM_Indicator_DTMFTimeOut:RepeatDelay");
            Add("EEPROM_Indicator_DTMFTimeOut:SpeechIndex");
            // DtmfUnlock passes only the seven common fields. It does not get the three extra
            // fields given to DtmfLock.
            Add("EEPROM_Indicator_DtmfUnlock:CueLevelTone");
            Add("EEPROM_Indicator_DtmfUnlock:PostCueEnable");
            Add("EEPROM_Indicator_DtmfUnlock:PreCueEnable");
            Add("EEPROM_Indicator_DtmfUnlock:RepeatCount");
            Add("EEPROM_Indicator_DtmfUnlock:RepeatDelay");
            Add("EEPROM_Indicator_DtmfUnlock:SpeechIndex");
            Add("EEPROM_Indicator_DtmfUnlock:SpeechLevel");
            // EnableNoiseControl is the third indicator with six fields and no SpeechLevel.
            Add("EEPROM_Indicator_EnableNoiseControl:CueLevelTone");
            Add("EEPROM_Indicator_EnableNoiseControl:PostCueEnable");
            Add("EEPROM_Indicator_EnableNoiseControl:PreCueEnable");
            Add("EEPROM_Indicator_EnableNoiseControl:RepeatCount");
            Add("EEPROM_Indicator_EnableNoiseControl:RepeatDelay");
            Add("EEPROM_Indicator_EnableNoiseControl:SpeechIndex");
            // The two battery indicators and MemoryChangeTo1 to MemoryChangeTo4 each pass four
            // fields: PostCueEnable, RepeatCount, RepeatDelay and SpeechIndex. They have no
            // CueLevelTone, PreCueEnable or SpeechLevel, so these six indicators make 6 × 4 = 24
            // calls.
            Add("EEPROM_Indicator_LowBatteryShutdown:PostCueEnable");
            Add("EEPROM_Indicator_LowBatteryShutdown:RepeatCount");
            Add("EEPROM_Indicator_LowBatteryShutdown:RepeatDelay");
            Add("EEPROM_Indicator_LowBatteryShutdown:SpeechIndex");
            Add("EEPROM_Indicator_LowBatteryWarning:PostCueEnable");
            Add("EEPROM_Indicator_LowBatteryWarning:RepeatCount");
            Add("EEPROM_Indicator_LowBatteryWarning:RepeatDelay");
            Add("EEPROM_Indicator_LowBatteryWarning:SpeechIndex");
            Add("EEPROM_Indicator_MemoryChangeTo1:PostCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo1:RepeatCount");
            Add("EEPROM_Indicator_MemoryChangeTo1:RepeatDelay");
            Add("EEPROM_Indicator_MemoryChangeTo1:SpeechIndex");
            Add("EEPROM_Indicator_MemoryChangeTo2:PostCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo2:RepeatCount");
            Add("EEPROM_Indicator_MemoryChangeTo2:RepeatDelay");
            Add("EEPROM_Indicator_MemoryChangeTo2:SpeechIndex");
            Add("EEPROM_Indicator_MemoryChangeTo3:PostCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo3:RepeatCount");
            Add("EEPROM_Indicator_MemoryChangeTo3:RepeatDelay");
            Add("EEPROM_Indicator_MemoryChangeTo3:SpeechIndex");
            Add("EEPROM_Indicator_MemoryChangeTo4:PostCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo4:RepeatCount");
            Add("EEPROM_Indicator_MemoryChangeTo4:RepeatDelay");
            Add("EEPROM_Indicator_MemoryChangeTo4:SpeechIndex");
            // MemoryChangeTo5 and MemoryChangeTo6 pass all seven common fields, three more each
            // than MemoryChangeTo1 to MemoryChangeTo4. The digit in these names is part of the
            // string and is not passed as the integer index.
            Add("EEPROM_Indicator_MemoryChangeTo5:CueLevelTone");
            Add("EEPROM_Indicator_MemoryChangeTo5:PostCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo5:PreCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo5:RepeatCount");
            Add("EEPROM_Indicator_MemoryChangeTo5:RepeatDelay");
            Add("EEPROM_Indicator_MemoryChangeTo5:SpeechIndex");
            Add("EEPROM_Indicator_MemoryChangeTo5:SpeechLevel");
            Add("EEPROM_Indicator_MemoryChangeTo6:CueLevelTone");
            Add("EEPROM_Indicator_MemoryChangeTo6:PostCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo6:PreCueEnable");
            Add("EEPROM_Indicator_MemoryChangeTo6:RepeatCount");
            Add("EEPROM_Indicator_MemoryChangeTo6:RepeatDelay");
            Add("EEPROM_Indicator_MemoryChangeTo6:SpeechIndex");
            Add("EEPROM_Indicator_MemoryChangeTo6:SpeechLevel");
            // Mute passes the seven common fields.
            Add("EEPROM_Indicator_Mute:CueLevelTone");
            Add("EEPROM_Indicator_Mute:PostCueEnable");
            Add("EEPROM_Indicator_Mute:PreCueEnable");
            Add("EEPROM_Indicator_Mute:RepeatCount");
            Add("EEPROM_Indicator_Mute:RepeatDelay");
            Add("EEPROM_Indicator_Mute:SpeechIndex");
            Add("EEPROM_Indicator_Mute:SpeechLevel");
            // PostCue and PreCue have the largest field sets, twelve each. They use CueLevel
            // instead of CueLevelTone, add IndicatorEnable, PlayAsTone, ToneCount, ToneIndex and
            // ToneLevel, and have no IndicatorTone.
            Add("EEPROM_Indicator_PostCue:CueLevel");
            Add("EEPROM_Indicator_PostCue:IndicatorEnable");
            Add("EEPROM_Indicator_PostCue:PlayAsTone");
            Add("EEPROM_Indicator_PostCue:PostCueEnable");
            Add("EEPROM_Indicator_PostCue:PreCueEnable");
            Add("EEPROM_Indicator_PostCue:RepeatCount");
            Add("EEPROM_Indicator_PostCue:RepeatDelay");
            Add("EEPROM_Indicator_PostCue:SpeechIndex");
            Add("EEPROM_Indicator_PostCue:SpeechLevel");
            Add("EEPROM_Indicator_PostCue:ToneCount");
            Add("EEPROM_Indicator_PostCue:ToneIndex");
            Add("EEPROM_Indicator_PostCue:ToneLevel");
            // PowerOn passes the seven common fields.
            Add("EEPROM_Indicator_PowerOn:CueLevelTone");
            Add("EEPROM_Indicator_PowerOn:PostCueEnable");
            Add("EEPROM_Indicator_PowerOn:PreCueEnable");
            Add("EEPROM_Indicator_PowerOn:RepeatCount");
            Add("EEPROM_Indicator_PowerOn:RepeatDelay");
            Add("EEPROM_Indicator_PowerOn:SpeechIndex");
            Add("EEPROM_Indicator_PowerOn:SpeechLevel");
            // PreCue mirrors PostCue field for field, so an edit to one of these two usually needs
            // the same edit to the other to keep them alike.
            Add("EEPROM_Indicator_PreCue:CueLevel");
            Add("EEPROM_Indicator_PreCue:IndicatorEnable");
            Add("EEPROM_Indicator_PreCue:PlayAsTone");
            Add("EEPROM_Indicator_PreCue:PostCueEnable");
            Add("EEPROM_Indicator_PreCue:PreCueEnable");
            Add("EEPROM_Indicator_PreCue:RepeatCount");
            Add("EEPROM_Indicator_PreCue:RepeatDelay");
            Add("EEPROM_Indicator_PreCue:SpeechIndex");
            Add("EEPROM_Indicator_PreCue:SpeechLevel");
            Add("EEPROM_Indicator_PreCue:ToneCount");
            Add("EEPROM_Indicator_PreCue:ToneIndex");
            Add("EEPROM_Indicator_PreCue:ToneLevel");
            // RemoteControlPair passes the same ten fields as DtmfLock, including IndicatorEnable,
            // IndicatorTone and PlayAsTone.
            Add("EEPROM_Indicator_RemoteControlPair:CueLevelTone");
            Add("EEPROM_Indicator_RemoteControlPair:IndicatorEnable");
            Add("EEPROM_Indicator_RemoteControlPair:IndicatorTone");
            Add("EEPROM_Indicator_RemoteControlPair:PlayAsTone");
            Add("EEPROM_Indicator_RemoteControlPair:PostCueEnable");
            Add("EEPROM_Indicator_RemoteControlPair:PreCueEnable");
            Add("EEPROM_Indicator_RemoteControlPair:RepeatCount");
            Add("EEPROM_Indicator_RemoteControlPair:RepeatDelay");
            Add("EEPROM_Indicator_RemoteControlPair:SpeechIndex");
            Add("EEPROM_Indicator_RemoteControlPair:SpeechLevel");
            // TinnitusVCDefault, TinnitusVCIntermediate, TinnitusVCMax and TinnitusVCMin each pass
            // the seven common fields, 4 × 7 = 28 calls. The plain VC indicators that follow use
            // the same four suffixes and fields without the Tinnitus prefix, another 28 calls.
            Add("EEPROM_Indicator_TinnitusVCDefault:CueLevelTone");
            Add("EEPROM_Indicator_TinnitusVCDefault:PostCueEnable");
            Add("EEPROM_Indicator_TinnitusVCDefault:PreCueEnable");
            Add("EEPROM_Indicator_TinnitusVCDefault:RepeatCount");
            Add("EEPROM_Indicator_TinnitusVCDefault:RepeatDelay");
            Add("EEPROM_Indicator_TinnitusVCDefault:SpeechIndex");
            Add("EEPROM_Indicator_TinnitusVCDefault:SpeechLevel");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:CueLevelTone");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:PostCueEnable");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:PreCueEnable");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:RepeatCount");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:RepeatDelay");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:SpeechIndex");
            Add("EEPROM_Indicator_TinnitusVCIntermediate:SpeechLevel");
            Add("EEPROM_Indicator_TinnitusVCMax:CueLevelTone");
            Add("EEPROM_Indicator_TinnitusVCMax:PostCueEnable");
            Add("EEPROM_Indicator_TinnitusVCMax:PreCueEnable");
            Add("EEPROM_Indicator_TinnitusVCMax:RepeatCount");
            Add("EEPROM_Indicator_TinnitusVCMax:RepeatDelay");
            Add("EEPROM_Indicator_TinnitusVCMax:SpeechIndex");
            Add("EEPROM_Indicator_TinnitusVCMax:SpeechLevel");
            Add("EEPROM_Indicator_TinnitusVCMin:CueLevelTone");
            Add("EEPROM_Indicator_TinnitusVCMin:PostCueEnable");
            Add("EEPROM_Indicator_TinnitusVCMin:PreCueEnable");
            Add("EEPROM_Indicator_TinnitusVCMin:RepeatCount");
            Add("EEPROM_Indicator_TinnitusVCMin:RepeatDelay");
            Add("EEPROM_Indicator_TinnitusVCMin:SpeechIndex");
            Add("EEPROM_Indicator_TinnitusVCMin:SpeechLevel");
            Add("EEPROM_Indicator_VCDefault:CueLevelTone");
            Add("EEPROM_Indicator_VCDefault:PostCueEnable");
            Add("EEPROM_Indicator_VCDefault:PreCueEnable");
            Add("EEPROM_Indicator_VCDefault:RepeatCount");
            Add("EEPROM_Indicator_VCDefault:RepeatDelay");
            Add("EEPROM_Indicator_VCDefault:SpeechIndex");
            Add("EEPROM_Indicator_VCDefault:SpeechLevel");
            Add("EEPROM_Indicator_VCIntermediate:CueLevelTone");
            Add("EEPROM_Indicator_VCIntermediate:PostCueEnable");
            Add("EEPROM_Indicator_VCIntermediate:PreCueEnable");
            Add("EEPROM_Indicator_VCIntermediate:RepeatCount");
            Add("EEPROM_Indicator_VCIntermediate:RepeatDelay");
            Add("EEPROM_Indicator_VCIntermediate:SpeechIndex");
            Add("EEPROM_Indicator_VCIntermediate:SpeechLevel");
            Add("EEPROM_Indicator_VCMax:CueLevelTone");
            Add("EEPROM_Indicator_VCMax:PostCueEnable");
            Add("EEPROM_Indicator_VCMax:PreCueEnable");
            Add("EEPROM_Indicator_VCMax:RepeatCount");
            Add("EEPROM_Indicator_VCMax:RepeatDelay");
            Add("EEPROM_Indicator_VCMax:SpeechIndex");
            Add("EEPROM_Indicator_VCMax:SpeechLevel");
            Add("EEPROM_Indicator_VCMin:CueLevelTone");
            Add("EEPROM_Indicator_VCMin:PostCueEnable");
            Add("EEPROM_Indicator_VCMin:PreCueEnable");
            Add("EEPROM_Indicator_VCMin:RepeatCount");
            Add("EEPROM_Indicator_VCMin:RepeatDelay");
            Add("EEPROM_Indicator_VCMin:SpeechIndex");
            Add("EEPROM_Indicator_VCMin:SpeechLevel");
            // After the indicator strings, the list goes back to bare names. The EnvAdapt count
            // names are passed once each with no index.
            Add("EngineeringIdentityMDADevelopmentVersion");
            Add("EngineeringIdentityMDAReleaseVersion");
            Add("EnvAdaptIntoWindClassCount");
            Add("EnvAdaptMachineClassCount");
            Add("EnvAdaptMachineClassCountInMusic");
            Add("EnvAdaptMusicClassCount");
            Add("EnvAdaptNoiseClassCount");
            Add("EnvAdaptNoiseClassCountInMusic");
            Add("EnvAdaptOutofWindClassCount");
            Add("EnvAdaptQueitClassCount");
            Add("EnvAdaptQueitClassCountInMusic");
            Add("EnvAdaptSpeechClassCount");
            Add("EnvAdaptSpeechClassCountInMusic");
            Add("EnvAdaptSpeechNoiseClassCount");
            Add("EnvAdaptSpeechNoiseClassCountInMusic");
            // The EnvDet thresholds, EnvDetectionEnabledFlag and EnvDetNoisePriorProbability each
            // get a complete 0-to-5 run, in a different order each time.
            Add("EnvDetDirWindNoiseHighThreshold", 4);
            Add("EnvDetDirWindNoiseHighThreshold", 0);
            Add("EnvDetDirWindNoiseHighThreshold", 2);
            Add("EnvDetDirWindNoiseHighThreshold", 1);
            Add("EnvDetDirWindNoiseHighThreshold", 5);
            Add("EnvDetDirWindNoiseHighThreshold", 3);
            Add("EnvDetDirWindNoiseLowThreshhold", 5);
            Add("EnvDetDirWindNoiseLowThreshhold", 0);
            Add("EnvDetDirWindNoiseLowThreshhold", 1);
            Add("EnvDetDirWindNoiseLowThreshhold", 4);
            Add("EnvDetDirWindNoiseLowThreshhold", 2);
            Add("EnvDetDirWindNoiseLowThreshhold", 3);
            Add("EnvDetectionEnabledFlag", 0);
            Add("EnvDetectionEnabledFlag", 3);
            Add("EnvDetectionEnabledFlag", 1);
            Add("EnvDetectionEnabledFlag", 5);
            Add("EnvDetectionEnabledFlag", 2);
            Add("EnvDetectionEnabledFlag", 4);
            Add("EnvDetNoisePriorProbability", 0);
            Add("EnvDetNoisePriorProbability", 2);
            Add("EnvDetNoisePriorProbability", 1);
            Add("EnvDetNoisePriorProbability", 4);
            Add("EnvDetNoisePriorProbability", 3);
            Add("EnvDetNoisePriorProbability", 5);
            // EnvDetOverallPowerTC and EnvDetOverallPowerTCCap, and EnvDetProbFrames after the
            // next run, sit among indexed EnvDet names but take no index.
            Add("EnvDetOverallPowerTC");
            Add("EnvDetOverallPowerTCCap");
            // EnvDetPriorProbabilitySelection runs 2, 4, 0, 5, 1, 3.
            Add("EnvDetPriorProbabilitySelection", 2);
            Add("EnvDetPriorProbabilitySelection", 4);
            Add("EnvDetPriorProbabilitySelection", 0);
            Add("EnvDetPriorProbabilitySelection", 5);
            Add("EnvDetPriorProbabilitySelection", 1);
            Add("EnvDetPriorProbabilitySelection", 3);
            Add("EnvDetProbFrames");
            // The FBC names from here to FBCUserGainTestModeEnable take no index, except the three
            // FBCOPMAR runs.
            Add("FBCInFieldBulkDelayComplete");
            Add("FBCInitSecondAttempt");
            Add("TalnoMexStimulusDurationInBlock");
            Add("TALNOMEXStimulusScalar");
            // These four FBCMSG names are passed again at the end of the method with the same
            // single argument. Each of them therefore reaches Add twice every time this method
            // runs.
            Add("FBCMSGDirOff");
            Add("FBCMSGDirOn");
            Add("FBCMSGOmniOff");
            Add("FBCMSGOmniOn");
            // The six FBCNLMSAdaptation names differ only in the frequency written inside the
            // literal. That number is part of the string and is not passed as the integer index.
            Add("FBCNLMSAdaptation1000HzAECMusic");
            Add("FBCNLMSAdaptation1500HzAECMusic");
            Add("FBCNLMSAdaptation2000HzAECMusic");
            Add("FBCNLMSAdaptation2500HzAECMusic");
            Add("FBCNLMSAdaptation3000HzAECMusic");
            Add("FBCNLMSAdaptationAbove3250HzAECMusic");
            Add("FBCOPMAdaptationRateAECMusic");
            // FBCOPMARModeAdjustThresh, FBCOPMARModeFineTune and FBCOPMARQuietThresh each get a
            // full six-index run, 18 calls. FBCOPMArtifactReduction, which follows them, takes no
            // index.
            Add("FBCOPMARModeAdjustThresh", 3);
            Add("FBCOPMARModeAdjustThresh", 2);
            Add("FBCOPMARModeAdjustThresh", 5);
            Add("FBCOPMARModeAdjustThresh", 0);
            Add("FBCOPMARModeAdjustThresh", 1);
            Add("FBCOPMARModeAdjustThresh", 4);
            Add("FBCOPMARModeFineTune", 1);
            Add("FBCOPMARModeFineTune", 4);
            Add("FBCOPMARModeFineTune", 3);
            Add("FBCOPMARModeFineTune", 5);
            Add("FBCOPMARModeFineTune", 2);
            Add("FBCOPMARModeFineTune", 0);
            Add("FBCOPMARQuietThresh", 0);
            Add("FBCOPMARQuietThresh", 3);
            Add("FBCOPMARQuietThresh", 5);
            Add("FBCOPMARQuietThresh", 2);
            Add("FBCOPMARQuietThresh", 4);
            Add("FBCOPMARQuietThresh", 1);
            Add("FBCOPMArtifactReduction");
            Add("FBCOutputPhaseModEnable");
            Add("FBCUserGainTestModeEnable");
            Add("FeedbackCancellerAutoDelayEnable");
            Add("FittingMDADevelopmentVersion");
            Add("FittingMDAReleaseVersion");
            Add("FitType");
            // FTLevelThreshold is indexed 1, 4, 3, 5, 0, 2.
            Add("FTLevelThreshold", 1);
            Add("FTLevelThreshold", 4);
            Add("FTLevelThreshold", 3);
            Add("FTLevelThreshold", 5);
            Add("FTLevelThreshold", 0);
            Add("FTLevelThreshold", 2);
            // From HA_ID to IndicatorAddress, each name is passed once with no index.
            Add("HA_ID");
            Add("Hearing_Aid_Side");
            Add("Indicator_Global");
            Add("Indicator_MemChange");
            Add("Indicator_StopAudioStream");
            Add("Indicator_StopNoiseControl");
            Add("Indicator_UnMute");
            Add("IndicatorAddress");
            // Memory_Name and MemoryEnable are passed only for indices 4 and 5.
            // MemoryInWirelessBitmaskEnable is passed only for 5, 3 and 4. The lower indices are
            // not passed for any of these three names, which sets them apart from the complete
            // 0-to-5 runs.
            Add("Memory_Name", 4);
            Add("Memory_Name", 5);
            Add("MemoryEnable", 4);
            Add("MemoryEnable", 5);
            Add("MemoryInWirelessBitmaskEnable", 5);
            Add("MemoryInWirelessBitmaskEnable", 3);
            Add("MemoryInWirelessBitmaskEnable", 4);
            // The MNR_ block covers seven names, each with a full run, so it makes 7 × 6 = 42
            // calls. Its suffixes match seven of the nine BNR_ names.
            Add("MNR_AHL_MaxAttnAboveTk", 0);
            Add("MNR_AHL_MaxAttnAboveTk", 3);
            Add("MNR_AHL_MaxAttnAboveTk", 4);
            Add("MNR_AHL_MaxAttnAboveTk", 2);
            Add("MNR_AHL_MaxAttnAboveTk", 5);
            Add("MNR_AHL_MaxAttnAboveTk", 1);
            Add("MNR_AHL_MaxAttnBelowTk", 2);
            Add("MNR_AHL_MaxAttnBelowTk", 1);
            Add("MNR_AHL_MaxAttnBelowTk", 3);
            Add("MNR_AHL_MaxAttnBelowTk", 4);
            Add("MNR_AHL_MaxAttnBelowTk", 0);
            Add("MNR_AHL_MaxAttnBelowTk", 5);
            Add("MNR_AHL_SlopeAboveTk", 5);
            Add("MNR_AHL_SlopeAboveTk", 1);
            Add("MNR_AHL_SlopeAboveTk", 4);
            Add("MNR_AHL_SlopeAboveTk", 3);
            Add("MNR_AHL_SlopeAboveTk", 0);
            Add("MNR_AHL_SlopeAboveTk", 2);
            Add("MNR_AHL_SlopeBelowTk", 3);
            Add("MNR_AHL_SlopeBelowTk", 2);
            Add("MNR_AHL_SlopeBelowTk", 5);
            Add("MNR_AHL_SlopeBelowTk", 1);
            Add("MNR_AHL_SlopeBelowTk", 0);
            Add("MNR_AHL_SlopeBelowTk", 4);
            Add("MNR_GainRuleMaxAttendB", 0);
            Add("MNR_GainRuleMaxAttendB", 2);
            Add("MNR_GainRuleMaxAttendB", 3);
            Add("MNR_GainRuleMaxAttendB", 1);
            Add("MNR_GainRuleMaxAttendB", 5);
            Add("MNR_GainRuleMaxAttendB", 4);
            Add("MNR_GainTaylorSlope", 4);
            Add("MNR_GainTaylorSlope", 2);
            Add("MNR_GainTaylorSlope", 0);
            Add("MNR_GainTaylorSlope", 1);
            Add("MNR_GainTaylorSlope", 5);
            Add("MNR_GainTaylorSlope", 3);
            Add("MNR_SNROffsetdB", 5);
            Add("MNR_SNROffsetdB", 2);
            Add("MNR_SNROffsetdB", 3);
            Add("MNR_SNROffsetdB", 4);
            Add("MNR_SNROffsetdB", 0);
            Add("MNR_SNROffsetdB", 1);
            // The NC_BNR_ and NC_MNR_ names use the same five suffixes as the ADP_ block near the
            // top, again without an index.
            Add("NC_BNR_AHL_MaxAttnAboveTk");
            Add("NC_BNR_AHL_SlopeAboveTk");
            Add("NC_BNR_GainRuleMaxAttendB");
            Add("NC_BNR_GainTaylorSlope");
            Add("NC_BNR_SNROffsetdB");
            Add("NC_MNR_AHL_MaxAttnAboveTk");
            Add("NC_MNR_AHL_SlopeAboveTk");
            Add("NC_MNR_GainRuleMaxAttendB");
            Add("NC_MNR_GainTaylorSlope");
            Add("NC_MNR_SNROffsetdB");
            // NR_AHL_TkBase is passed once with no index. NR_AHL_TkOffset and NR_AHL_TkSlope,
            // which follow it, each get a full six-index run.
            Add("NR_AHL_TkBase");
            Add("NR_AHL_TkOffset", 4);
            Add("NR_AHL_TkOffset", 2);
            Add("NR_AHL_TkOffset", 3);
            Add("NR_AHL_TkOffset", 5);
            Add("NR_AHL_TkOffset", 0);
            Add("NR_AHL_TkOffset", 1);
            Add("NR_AHL_TkSlope", 1);
            Add("NR_AHL_TkSlope", 0);
            Add("NR_AHL_TkSlope", 2);
            Add("NR_AHL_TkSlope", 4);
            Add("NR_AHL_TkSlope", 5);
            Add("NR_AHL_TkSlope", 3);
            // NR_LowLevelCutOffBand takes no index. NR_MaxAttenuation, NR_MinAttenuation and
            // NR_Mode each get a complete run.
            Add("NR_LowLevelCutOffBand");
            Add("NR_MaxAttenuation", 0);
            Add("NR_MaxAttenuation", 3);
            Add("NR_MaxAttenuation", 2);
            Add("NR_MaxAttenuation", 1);
            Add("NR_MaxAttenuation", 5);
            Add("NR_MaxAttenuation", 4);
            Add("NR_MinAttenuation", 1);
            Add("NR_MinAttenuation", 5);
            Add("NR_MinAttenuation", 4);
            Add("NR_MinAttenuation", 2);
            Add("NR_MinAttenuation", 0);
            Add("NR_MinAttenuation", 3);
            Add("NR_Mode", 3);
            Add("NR_Mode", 2);
            Add("NR_Mode", 0);
            Add("NR_Mode", 4);
            Add("NR_Mode", 1);
            Add("NR_Mode", 5);
            // Both count names are passed once with no index.
            Add("NumberOfMECOChannels");
            Add("NumberOfMemories");
            // OCLGainReleaseTC is indexed, but OCLLevelAttackTC and OCLLevelReleaseTC right after
            // it are not, so the three OCL time constants are not passed the same way.
            Add("OCLGainReleaseTC", 4);
            Add("OCLGainReleaseTC", 0);
            Add("OCLGainReleaseTC", 2);
            Add("OCLGainReleaseTC", 3);
            Add("OCLGainReleaseTC", 1);
            Add("OCLGainReleaseTC", 5);
            Add("OCLLevelAttackTC");
            Add("OCLLevelReleaseTC");
            // ProductionGainAdjust takes no index. ProgramCategory then runs 1, 0, 4, 3, 5, 2.
            Add("ProductionGainAdjust");
            Add("ProgramCategory", 1);
            Add("ProgramCategory", 0);
            Add("ProgramCategory", 4);
            Add("ProgramCategory", 3);
            Add("ProgramCategory", 5);
            Add("ProgramCategory", 2);
            // Side is passed once with no index, separately from Hearing_Aid_Side passed earlier.
            Add("Side");
            // The three SpeechMECGain time-constant names each get a full run, 18 calls in all.
            Add("SpeechMECGainCompressionAttackTC", 0);
            Add("SpeechMECGainCompressionAttackTC", 5);
            Add("SpeechMECGainCompressionAttackTC", 3);
            Add("SpeechMECGainCompressionAttackTC", 4);
            Add("SpeechMECGainCompressionAttackTC", 2);
            Add("SpeechMECGainCompressionAttackTC", 1);
            Add("SpeechMECGainCompressionReleaseTC", 2);
            Add("SpeechMECGainCompressionReleaseTC", 5);
            Add("SpeechMECGainCompressionReleaseTC", 0);
            Add("SpeechMECGainCompressionReleaseTC", 3);
            Add("SpeechMECGainCompressionReleaseTC", 4);
            Add("SpeechMECGainCompressionReleaseTC", 1);
            Add("SpeechMECGainExpansionTC", 2);
            Add("SpeechMECGainExpansionTC", 3);
            Add("SpeechMECGainExpansionTC", 5);
            Add("SpeechMECGainExpansionTC", 4);
            Add("SpeechMECGainExpansionTC", 1);
            Add("SpeechMECGainExpansionTC", 0);
            // StreamingAutoSwitchEnable and StreamingLEAVolumeControlMaxIndex take no index.
            // StrmTVVolumeControlPosition then runs 1, 2, 5, 4, 3, 0.
            Add("StreamingAutoSwitchEnable");
            Add("StreamingLEAVolumeControlMaxIndex");
            Add("StrmTVVolumeControlPosition", 1);
            Add("StrmTVVolumeControlPosition", 2);
            Add("StrmTVVolumeControlPosition", 5);
            Add("StrmTVVolumeControlPosition", 4);
            Add("StrmTVVolumeControlPosition", 3);
            Add("StrmTVVolumeControlPosition", 0);
            // TCL_FENGEnable and TCL_GainLimit take no index.
            Add("TCL_FENGEnable");
            Add("TCL_GainLimit");
            // TCL_MicAttenuationLevel is the only run in the method written in ascending order, 0
            // to 5. The other runs are in mixed order, so nothing here depends on that order.
            Add("TCL_MicAttenuationLevel", 0);
            Add("TCL_MicAttenuationLevel", 1);
            Add("TCL_MicAttenuationLevel", 2);
            Add("TCL_MicAttenuationLevel", 3);
            Add("TCL_MicAttenuationLevel", 4);
            Add("TCL_MicAttenuationLevel", 5);
            // TelecoilEnable gets a full run. TelecoilNoiseConcealment_Enable after it takes no
            // index.
            Add("TelecoilEnable", 2);
            Add("TelecoilEnable", 3);
            Add("TelecoilEnable", 4);
            Add("TelecoilEnable", 0);
            Add("TelecoilEnable", 1);
            Add("TelecoilEnable", 5);
            Add("TelecoilNoiseConcealment_Enable");
            // The three Tinnitus level names each get a complete six-index run, 18 calls in all.
            Add("TinnitusDefaultLevelIndex", 4);
            Add("TinnitusDefaultLevelIndex", 0);
            Add("TinnitusDefaultLevelIndex", 5);
            Add("TinnitusDefaultLevelIndex", 3);
            Add("TinnitusDefaultLevelIndex", 1);
            Add("TinnitusDefaultLevelIndex", 2);
            Add("TinnitusTherapyFluctuationCarrierLevel", 3);
            Add("TinnitusTherapyFluctuationCarrierLevel", 5);
            Add("TinnitusTherapyFluctuationCarrierLevel", 1);
            Add("TinnitusTherapyFluctuationCarrierLevel", 4);
            Add("TinnitusTherapyFluctuationCarrierLevel", 0);
            Add("TinnitusTherapyFluctuationCarrierLevel", 2);
            Add("TinnitusTherapyMinEnvelopeLevel", 4);
            Add("TinnitusTherapyMinEnvelopeLevel", 2);
            Add("TinnitusTherapyMinEnvelopeLevel", 3);
            Add("TinnitusTherapyMinEnvelopeLevel", 0);
            Add("TinnitusTherapyMinEnvelopeLevel", 5);
            Add("TinnitusTherapyMinEnvelopeLevel", 1);
            // The five Tone names and TVCCNMSNROffset are passed once each with no index.
            Add("ToneChannelIndex");
            Add("ToneEnvelopeIndex");
            Add("ToneFrequency");
            Add("ToneLevelOffset");
            Add("ToneStartTime");
            Add("TVCCNMSNROffset");
            // All the UI_ names take no index. Each switch, push-button and tap entry is its own
            // literal rather than one name with an index.
            Add("UI_AnalogRotarySwitch_FeatureIDRotate");
            Add("UI_DigitalRotarySwitch1_FeatureIDRotate");
            Add("UI_DigitalRotarySwitch2_FeatureIDRotate");
            Add("UI_DRSEventDelay");
            Add("UI_ExtendedPressThreshold");
            Add("UI_GMR_FeatureIDExtendedGMR");
            Add("UI_GMRDelayTimeout");
            Add("UI_Pushbutton3_FeatureIDExtendedPress");
            Add("UI_Pushbutton3_FeatureIDExtendedPressHold");
            Add("UI_Pushbutton3_FeatureIDExtendedPressRelease");
            Add("UI_Pushbutton3_FeatureIDShortPressRelease");
            Add("UI_ShortPressThreshold");
            Add("UI_Tap_FeatureIDDoubleTap");
            // WidebandOCLPlusEnable is the last single name before the closing group of FBCMSG
            // calls.
            Add("WidebandOCLPlusEnable");
            // FBCMSGHFDirOn and FBCMSGHFDirOff appear nowhere else in the method. The four FBCMSG
            // direction and omni names before them repeat calls made earlier with the same single
            // argument, so each run of this method passes them to Add twice.
            Add("FBCMSGDirOn");
            Add("FBCMSGDirOff");
            Add("FBCMSGOmniOn");
            Add("FBCMSGOmniOff");
            Add("FBCMSGHFDirOn");
            Add("FBCMSGHFDirOff");
        }
    }
}
