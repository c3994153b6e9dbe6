/*
 * Registers a fixed collection of firmware parameter identifiers with MobileCatchAllFeatureBase,
 * but only when the firmware configuration version given at construction is at least 10.1.7.6.0.
 * The constructor passes the provider factory to the base class and keeps the version, and it
 * registers nothing itself. The work happens in OnDependenciesResolved, the
 * IDependencyResolutionListener callback. That callback checks the stored version, hands the
 * shared static identifier list to AddAllParameters, and then adds seven more identifiers one at a
 * time through Add. For lower versions the callback returns without adding anything, so this class
 * contributes no parameters.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation;

/// <summary>
/// Combines the inherited registration helpers, AddAllParameters and Add, with the
/// dependency-resolution callback, so the parameter set is chosen in the callback and not in the
/// constructor. The only state each instance holds is the firmware configuration version. The
/// identifier list is static and is therefore the same for every instance. Two instances built with
/// different versions can end up with different sets. One at or above the threshold gets the full
/// list plus the seven StrmE2EX entries, and one below it gets nothing from this class.
/// </summary>
public class MobileCatchAllFeatureForRomeFaradayDevices : MobileCatchAllFeatureBase, IDependencyResolutionListener
{
    /// <summary>
    /// The collection initializer calls List.Add once per element in the order written, so the list
    /// keeps the source order. The 800 passed to the constructor only sizes the first backing
    /// array; it neither caps nor pads the count. Each entry is either a name alone or a name with
    /// an integer second argument. Many names appear six times, with integers 0 through 5. A few
    /// appear only with 4, or only with 4 and 5. Each name-and-integer pairing is a separate
    /// ParameterIdentifier. Static field initializers run before the type is first used, so the
    /// list exists before any instance is built.
    /// </summary>
    public static List<ParameterIdentifier> CommonParametersInRomeFaradayAndHopperIp7Firmware = new List<ParameterIdentifier>(800)
    {new ParameterIdentifier("MDA_AdaptiveExpansionApplied"), new ParameterIdentifier("MDA_BestFitParameterSetVersion"), new ParameterIdentifier("MDA_BrandTime"), 
    new ParameterIdentifier("MDA_CircuitFeaturePackageId"), new ParameterIdentifier("MDA_CROS/BiCROSDeviceType"), new ParameterIdentifier("MDA_DesignGroupId"), 
    new ParameterIdentifier("MDA_FitDepth"), new ParameterIdentifier("MDA_HardwareConfiguration"), new ParameterIdentifier("MDA_IsFittedAsBinaural"), new ParameterIdentifier("MDA_IsPushButtonMixed"), 
    new ParameterIdentifier("MDA_IsRealEarCapable"), new ParameterIdentifier("MDA_IsRealEarMeasurementTestToneLevelSetToPediatric"), new ParameterIdentifier("MDA_ManufacturerId"), 
    new ParameterIdentifier("MDA_MatrixGain"), new ParameterIdentifier("MDA_MatrixPeakOutput"), new ParameterIdentifier("MDA_MiniMobileEnabled"), new ParameterIdentifier("MDA_PairedAidAddress"), 
    new ParameterIdentifier("MDA_ProcessedAutoPathCondition"), new ParameterIdentifier("MDA_ProductFamilyId"), new ParameterIdentifier("MDA_RemoteMicrophoneEnabled"), 
    new ParameterIdentifier("MDA_ShellCode"), new ParameterIdentifier("MDA_StyleId"), new ParameterIdentifier("MDA_GaltetoTelephoneBackCompatHasBeenRun"), 
    new ParameterIdentifier("MDA_GaltetoTelephoneBeepTonesEnabled"), new ParameterIdentifier("MDA_GaltetoTelephoneBeepTonesLevelOffsetFrom60dB"), 
    new ParameterIdentifier("MDA_UseAdvancedRealEarModelError"), new ParameterIdentifier("MDA_UseMeasuredRealEarToCouplerDifference"), new ParameterIdentifier("MDA_WirelessRemoteStyle"), 
    new ParameterIdentifier("MDA_WirelessRemoteType"), new ParameterIdentifier("MDA_ProductLineId"), new ParameterIdentifier("MDA_AidState"), new ParameterIdentifier("MDA_IsBrandedBySuite"), 
    new ParameterIdentifier("MDA_MeasuredRealEarUnaidedGain"), new ParameterIdentifier("MDA_MeasuredModelError"), new ParameterIdentifier("MDA_UseAutoRemModelError"), 
    new ParameterIdentifier("ADCInputSource", 0), new ParameterIdentifier("ADCInputSource", 1), new ParameterIdentifier("ADCInputSource", 2), new ParameterIdentifier("ADCInputSource", 3), 
    new ParameterIdentifier("ADCInputSource", 4), new ParameterIdentifier("ADCInputSource", 5), new ParameterIdentifier("ADCMute", 0), new ParameterIdentifier("ADCMute", 1), 
    new ParameterIdentifier("ADCMute", 2), new ParameterIdentifier("ADCMute", 3), new ParameterIdentifier("ADCMute", 4), new ParameterIdentifier("ADCMute", 5), 
    new ParameterIdentifier("ADP_BNR_AHL_MaxAttnAboveTk"), new ParameterIdentifier("ADP_BNR_AHL_SlopeAboveTk"), new ParameterIdentifier("ADP_BNR_GainRuleMaxAttendB"), 
    new ParameterIdentifier("ADP_BNR_GainTaylorSlope"), new ParameterIdentifier("ADP_BNR_SNROffsetdB"), new ParameterIdentifier("ADP_MNR_AHL_MaxAttnAboveTk"), 
    new ParameterIdentifier("ADP_MNR_AHL_SlopeAboveTk"), new ParameterIdentifier("ADP_MNR_GainRuleMaxAttendB"), new ParameterIdentifier("ADP_MNR_GainTaylorSlope"), 
    new ParameterIdentifier("ADP_MNR_SNROffsetdB"), new ParameterIdentifier("AidStyle"), new ParameterIdentifier("AidType"), new ParameterIdentifier("AlertCategoryImportantEnable"), 
    new ParameterIdentifier("AlertCategoryIndicatorIndex"), new ParameterIdentifier("AlertCategorySilentEnable"), new ParameterIdentifier("AudiologyIdentityMDADevelopmentVersion"), 
    new ParameterIdentifier("AudiologyIdentityMDAReleaseVersion"), new ParameterIdentifier("AutoAcclimatizationEnable", 4), new ParameterIdentifier("AutoOff_Timer"), 
    new ParameterIdentifier("BLE_In_Use_Image"), new ParameterIdentifier("BLE_In_Use_Parameters"), new ParameterIdentifier("BLE_LPSDP_Wedge_Present"), 
    new ParameterIdentifier("BNR_MaxLateralAttenuation", 0), new ParameterIdentifier("BNR_MaxLateralAttenuation", 1), new ParameterIdentifier("BNR_MaxLateralAttenuation", 2), 
    new ParameterIdentifier("BNR_MaxLateralAttenuation", 3), new ParameterIdentifier("BNR_MaxLateralAttenuation", 4), new ParameterIdentifier("BNR_MaxLateralAttenuation", 5), 
    new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 0), new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 1), 
    new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 2), new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 3), 
    new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 4), new ParameterIdentifier("BNR_PowerDifferencePenalizationCoeff", 5), 
    new ParameterIdentifier("BalanceControlPosition", 0), new ParameterIdentifier("BalanceControlPosition", 1), new ParameterIdentifier("BalanceControlPosition", 2), 
    new ParameterIdentifier("BalanceControlPosition", 3), new ParameterIdentifier("BalanceControlPosition", 4), new ParameterIdentifier("BalanceControlPosition", 5), 
    new ParameterIdentifier("BalanceControlStepSize"), new ParameterIdentifier("BalanceControlTable"), new ParameterIdentifier("BalanceControlTableMaxIndex"), 
    new ParameterIdentifier("BalanceControlTableMinIndex"), new ParameterIdentifier("DAIMode", 0), new ParameterIdentifier("DAIMode", 1), new ParameterIdentifier("DAIMode", 2), 
    new ParameterIdentifier("DAIMode", 3), new ParameterIdentifier("DAIMode", 4), new ParameterIdentifier("DAIMode", 5), new ParameterIdentifier("DHFRevision"), new ParameterIdentifier("Device_Name"), 
    new ParameterIdentifier("E2E_DD_ODD_FrontRearThreshold"), new ParameterIdentifier("E2E_EDA_AttenuationThreshold"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Email:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Schedule:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_ANCS_Social:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:IndicatorEnable"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:IndicatorTone"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:PlayAsTone"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_BalanceDefault:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMax:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_BalanceMax:IndicatorEnable"), new ParameterIdentifier("EEPROM_Indicator_BalanceMax:IndicatorTone"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMax:PlayAsTone"), new ParameterIdentifier("EEPROM_Indicator_BalanceMax:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_BalanceMax:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMax:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_BalanceMax:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_BalanceMax:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMax:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:IndicatorEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMin:IndicatorTone"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:PlayAsTone"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMin:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_BalanceMin:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_BalanceMin:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_EnableNoiseControl:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_LowBatteryShutdown:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_LowBatteryWarning:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo1:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo2:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo3:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo4:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo5:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_MemoryChangeTo6:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_Mute:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_Mute:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_Mute:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_Mute:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_Mute:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_Mute:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_Mute:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_PostCue:CueLevel"), new ParameterIdentifier("EEPROM_Indicator_PostCue:IndicatorEnable"), new ParameterIdentifier("EEPROM_Indicator_PostCue:PlayAsTone"), 
    new ParameterIdentifier("EEPROM_Indicator_PostCue:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_PostCue:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_PostCue:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_PostCue:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_PostCue:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_PostCue:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_PostCue:ToneCount"), new ParameterIdentifier("EEPROM_Indicator_PostCue:ToneIndex"), new ParameterIdentifier("EEPROM_Indicator_PostCue:ToneLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_PowerOff:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_PowerOff:IndicatorEnable"), new ParameterIdentifier("EEPROM_Indicator_PowerOff:IndicatorTone"), 
    new ParameterIdentifier("EEPROM_Indicator_PowerOff:PlayAsTone"), new ParameterIdentifier("EEPROM_Indicator_PowerOff:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_PowerOff:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_PowerOff:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_PowerOff:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_PowerOff:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_PowerOff:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_PowerOn:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_PowerOn:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_PowerOn:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_PowerOn:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_PowerOn:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_PowerOn:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_PreCue:CueLevel"), new ParameterIdentifier("EEPROM_Indicator_PreCue:IndicatorEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_PreCue:PlayAsTone"), new ParameterIdentifier("EEPROM_Indicator_PreCue:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_PreCue:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_PreCue:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_PreCue:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_PreCue:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_PreCue:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_PreCue:ToneCount"), new ParameterIdentifier("EEPROM_Indicator_PreCue:ToneIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_PreCue:ToneLevel"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:IndicatorEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:IndicatorTone"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:PlayAsTone"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_RemoteControlPair:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_StartXStrm:IndicatorEnable"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:IndicatorTone"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:PlayAsTone"), 
    new ParameterIdentifier("EEPROM_Indicator_StartXStrm:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_StartXStrm:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_StartXStrm:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_StopXStrm:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_StopXStrm:IndicatorEnable"), new ParameterIdentifier("EEPROM_Indicator_StopXStrm:IndicatorTone"), 
    new ParameterIdentifier("EEPROM_Indicator_StopXStrm:PlayAsTone"), new ParameterIdentifier("EEPROM_Indicator_StopXStrm:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_StopXStrm:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_StopXStrm:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_StopXStrm:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_StopXStrm:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_StopXStrm:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCDefault:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCIntermediate:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMax:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_TinnitusVCMin:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_VCDefault:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_VCDefault:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_VCDefault:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_VCDefault:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_VCDefault:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_VCDefault:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_VCDefault:SpeechLevel"), 
    new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:PreCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:SpeechIndex"), 
    new ParameterIdentifier("EEPROM_Indicator_VCIntermediate:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_VCMax:CueLevelTone"), new ParameterIdentifier("EEPROM_Indicator_VCMax:PostCueEnable"), 
    new ParameterIdentifier("EEPROM_Indicator_VCMax:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_VCMax:RepeatCount"), new ParameterIdentifier("EEPROM_Indicator_VCMax:RepeatDelay"), 
    new ParameterIdentifier("EEPROM_Indicator_VCMax:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_VCMax:SpeechLevel"), new ParameterIdentifier("EEPROM_Indicator_VCMin:CueLevelTone"), 
    new ParameterIdentifier("EEPROM_Indicator_VCMin:PostCueEnable"), new ParameterIdentifier("EEPROM_Indicator_VCMin:PreCueEnable"), new ParameterIdentifier("EEPROM_Indicator_VCMin:RepeatCount"), 
    new ParameterIdentifier("EEPROM_Indicator_VCMin:RepeatDelay"), new ParameterIdentifier("EEPROM_Indicator_VCMin:SpeechIndex"), new ParameterIdentifier("EEPROM_Indicator_VCMin:SpeechLevel"), 
    new ParameterIdentifier("EngineeringIdentityMDADevelopmentVersion"), new ParameterIdentifier("EngineeringIdentityMDAReleaseVersion"), new ParameterIdentifier("EnvAdaptIntoWindClassCount"), 
    new ParameterIdentifier("EnvAdaptMachineClassCount"), new ParameterIdentifier("EnvAdaptMachineClassCountInMusic"), new ParameterIdentifier("EnvAdaptMusicClassCount"), new ParameterIdentifier("EnvAdaptNoiseClassCount"), 
    new ParameterIdentifier("EnvAdaptNoiseClassCountInMusic"), new ParameterIdentifier("EnvAdaptOutofWindClassCount"), new ParameterIdentifier("EnvAdaptQueitClassCount"), 
    new ParameterIdentifier("EnvAdaptQueitClassCountInMusic"), new ParameterIdentifier("EnvAdaptSpeechClassCount"), new ParameterIdentifier("EnvAdaptSpeechClassCountInMusic"), 
    new ParameterIdentifier("EnvAdaptSpeechNoiseClassCount"), new ParameterIdentifier("EnvAdaptSpeechNoiseClassCountInMusic"), new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 0), 
    new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 1), new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 2), new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 3), 
    new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 4), new ParameterIdentifier("EnvDetDirWindNoiseHighThreshold", 5), new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 0), 
    new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 1), new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 2), new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 3), 
    new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 4), new ParameterIdentifier("EnvDetDirWindNoiseLowThreshhold", 5), new ParameterIdentifier("EnvDetNoisePriorProbability", 0), 
    new ParameterIdentifier("EnvDetNoisePriorProbability", 1), new ParameterIdentifier("EnvDetNoisePriorProbability", 2), new ParameterIdentifier("EnvDetNoisePriorProbability", 3), 
    new ParameterIdentifier("EnvDetNoisePriorProbability", 4), new ParameterIdentifier("EnvDetNoisePriorProbability", 5), new ParameterIdentifier("EnvDetOverallPowerTC"), 
    new ParameterIdentifier("EnvDetOverallPowerTCCap"), new ParameterIdentifier("EnvDetPriorProbabilitySelection", 0), new ParameterIdentifier("EnvDetPriorProbabilitySelection", 1), 
    new ParameterIdentifier("EnvDetPriorProbabilitySelection", 2), new ParameterIdentifier("EnvDetPriorProbabilitySelection", 3), new ParameterIdentifier("EnvDetPriorProbabilitySelection", 4), 
    new ParameterIdentifier("EnvDetPriorProbabilitySelection", 5), new ParameterIdentifier("EnvDetProbFrames"), new ParameterIdentifier("EnvDetectionEnabledFlag", 0), new ParameterIdentifier("EnvDetectionEnabledFlag", 1), 
    new ParameterIdentifier("EnvDetectionEnabledFlag", 2), new ParameterIdentifier("EnvDetectionEnabledFlag", 3), new ParameterIdentifier("EnvDetectionEnabledFlag", 4), 
    new ParameterIdentifier("EnvDetectionEnabledFlag", 5), new ParameterIdentifier("TALNOMEXStimulusScalar"), new ParameterIdentifier("FBCInFieldBulkDelayComplete"), 
    new ParameterIdentifier("FBCInitSecondAttempt"), new ParameterIdentifier("FBCNLMSAdaptation1000HzAECMusic"), new ParameterIdentifier("FBCNLMSAdaptation1500HzAECMusic"), 
    new ParameterIdentifier("FBCNLMSAdaptation2000HzAECMusic"), new ParameterIdentifier("FBCNLMSAdaptation2500HzAECMusic"), new ParameterIdentifier("FBCNLMSAdaptation3000HzAECMusic"), 
    new ParameterIdentifier("FBCNLMSAdaptationAbove3250HzAECMusic"), new ParameterIdentifier("FBCOPMARModeAdjustThresh", 0), new ParameterIdentifier("FBCOPMARModeAdjustThresh", 1), 
    new ParameterIdentifier("FBCOPMARModeAdjustThresh", 2), new ParameterIdentifier("FBCOPMARModeAdjustThresh", 3), new ParameterIdentifier("FBCOPMARModeAdjustThresh", 4), 
    new ParameterIdentifier("FBCOPMARModeAdjustThresh", 5), new ParameterIdentifier("FBCOPMARModeFineTune", 0), new ParameterIdentifier("FBCOPMARModeFineTune", 1), 
    new ParameterIdentifier("FBCOPMARModeFineTune", 2), new ParameterIdentifier("FBCOPMARModeFineTune", 3), new ParameterIdentifier("FBCOPMARModeFineTune", 4), 
    new ParameterIdentifier("FBCOPMARModeFineTune", 5), new ParameterIdentifier("FBCOPMARPlusEnable", 0), new ParameterIdentifier("FBCOPMARPlusEnable", 1), new ParameterIdentifier("FBCOPMARPlusEnable", 2), 
    new ParameterIdentifier("FBCOPMARPlusEnable", 3), new ParameterIdentifier("FBCOPMARPlusEnable", 4), new ParameterIdentifier("FBCOPMARPlusEnable", 5), new ParameterIdentifier("FBCOPMARQuietThresh", 0), 
    new ParameterIdentifier("FBCOPMARQuietThresh", 1), new ParameterIdentifier("FBCOPMARQuietThresh", 2), new ParameterIdentifier("FBCOPMARQuietThresh", 3), new ParameterIdentifier("FBCOPMARQuietThresh", 4), 
    new ParameterIdentifier("FBCOPMARQuietThresh", 5), new ParameterIdentifier("FBCOPMAdaptationRateAECMusic"), new ParameterIdentifier("FBCOPMArtifactReduction", 0), new ParameterIdentifier("FBCOPMArtifactReduction", 1), 
    new ParameterIdentifier("FBCOPMArtifactReduction", 2), new ParameterIdentifier("FBCOPMArtifactReduction", 3), new ParameterIdentifier("FBCOPMArtifactReduction", 4), 
    new ParameterIdentifier("FBCOPMArtifactReduction", 5), new ParameterIdentifier("FBCOutputPhaseModEnable"), new ParameterIdentifier("FBCUserGainTestModeEnable"), new ParameterIdentifier("TalnoMexStimulusDurationInBlock"), 
    new ParameterIdentifier("FTLevelThreshold", 0), new ParameterIdentifier("FTLevelThreshold", 1), new ParameterIdentifier("FTLevelThreshold", 2), new ParameterIdentifier("FTLevelThreshold", 3), 
    new ParameterIdentifier("FTLevelThreshold", 4), new ParameterIdentifier("FTLevelThreshold", 5), new ParameterIdentifier("FeedbackCancellerAutoDelayEnable"), 
    new ParameterIdentifier("FittingMDADevelopmentVersion"), new ParameterIdentifier("FittingMDAReleaseVersion"), new ParameterIdentifier("HA_ID"), 
    new ParameterIdentifier("Hearing_Aid_Side"), new ParameterIdentifier("IndicatorAddress"), new ParameterIdentifier("Indicator_Global"), new ParameterIdentifier("Indicator_MemChange"), 
    new ParameterIdentifier("Indicator_StopAudioStream"), new ParameterIdentifier("Indicator_StopNoiseControl"), new ParameterIdentifier("Indicator_UnMute"), new ParameterIdentifier("MemoryEnable", 4), 
    new ParameterIdentifier("MemoryInWirelessBitmaskEnable", 4), new ParameterIdentifier("Memory_Name", 4), new ParameterIdentifier("Memory_Name", 5), new ParameterIdentifier("NC_BNR_AHL_MaxAttnAboveTk"), 
    new ParameterIdentifier("NC_BNR_AHL_SlopeAboveTk"), new ParameterIdentifier("NC_BNR_GainRuleMaxAttendB"), new ParameterIdentifier("NC_BNR_GainTaylorSlope"), new ParameterIdentifier("NC_BNR_SNROffsetdB"), 
    new ParameterIdentifier("NC_MNR_AHL_MaxAttnAboveTk"), new ParameterIdentifier("NC_MNR_AHL_SlopeAboveTk"), new ParameterIdentifier("NC_MNR_GainRuleMaxAttendB"), new ParameterIdentifier("NC_MNR_GainTaylorSlope"), 
    new ParameterIdentifier("NC_MNR_SNROffsetdB"), new ParameterIdentifier("NR_AHL_TkBase"), new ParameterIdentifier("NR_LowLevelCutOffBand"), new ParameterIdentifier("NR_MaxAttenuation", 0), 
    new ParameterIdentifier("NR_MaxAttenuation", 1), new ParameterIdentifier("NR_MaxAttenuation", 2), new ParameterIdentifier("NR_MaxAttenuation", 3), new ParameterIdentifier("NR_MaxAttenuation", 4), 
    new ParameterIdentifier("NR_MaxAttenuation", 5), new ParameterIdentifier("NR_MinAttenuation", 0), new ParameterIdentifier("NR_MinAttenuation", 1), new ParameterIdentifier("NR_MinAttenuation", 2), 
    new ParameterIdentifier("NR_MinAttenuation", 3), new ParameterIdentifier("NR_MinAttenuation", 4), new ParameterIdentifier("NR_MinAttenuation", 5), new ParameterIdentifier("NumberOfMECOChannels"), 
    new ParameterIdentifier("NumberOfMemories"), new ParameterIdentifier("OCLGainAttackTC_Ch1", 0), new ParameterIdentifier("OCLGainAttackTC_Ch1", 1), new ParameterIdentifier("OCLGainAttackTC_Ch1", 2), 
    new ParameterIdentifier("OCLGainAttackTC_Ch1", 3), new ParameterIdentifier("OCLGainAttackTC_Ch1", 4), new ParameterIdentifier("OCLGainAttackTC_Ch1", 5), new ParameterIdentifier("OCLGainAttackTC_Ch2", 0), 
    new ParameterIdentifier("OCLGainAttackTC_Ch2", 1), new ParameterIdentifier("OCLGainAttackTC_Ch2", 2), new ParameterIdentifier("OCLGainAttackTC_Ch2", 3), new ParameterIdentifier("OCLGainAttackTC_Ch2", 4), 
    new ParameterIdentifier("OCLGainAttackTC_Ch2", 5), new ParameterIdentifier("OCLGainAttackTC_Ch3", 0), new ParameterIdentifier("OCLGainAttackTC_Ch3", 1), new ParameterIdentifier("OCLGainAttackTC_Ch3", 2), 
    new ParameterIdentifier("OCLGainAttackTC_Ch3", 3), new ParameterIdentifier("OCLGainAttackTC_Ch3", 4), new ParameterIdentifier("OCLGainAttackTC_Ch3", 5), new ParameterIdentifier("OCLGainReleaseTC_Ch1", 0), 
    new ParameterIdentifier("OCLGainReleaseTC_Ch1", 1), new ParameterIdentifier("OCLGainReleaseTC_Ch1", 2), new ParameterIdentifier("OCLGainReleaseTC_Ch1", 3), new ParameterIdentifier("OCLGainReleaseTC_Ch1", 4), 
    new ParameterIdentifier("OCLGainReleaseTC_Ch1", 5), new ParameterIdentifier("OCLGainReleaseTC_Ch2", 0), new ParameterIdentifier("OCLGainReleaseTC_Ch2", 1), new ParameterIdentifier("OCLGainReleaseTC_Ch2", 2), 
    new ParameterIdentifier("OCLGainReleaseTC_Ch2", 3), new ParameterIdentifier("OCLGainReleaseTC_Ch2", 4), new ParameterIdentifier("OCLGainReleaseTC_Ch2", 5), new ParameterIdentifier("OCLGainReleaseTC_Ch3", 0), 
    new ParameterIdentifier("OCLGainReleaseTC_Ch3", 1), new ParameterIdentifier("OCLGainReleaseTC_Ch3", 2), new ParameterIdentifier("OCLGainReleaseTC_Ch3", 3), new ParameterIdentifier("OCLGainReleaseTC_Ch3", 4), 
    new ParameterIdentifier("OCLGainReleaseTC_Ch3", 5), new ParameterIdentifier("OCLGainReleaseTC_Ch4to24", 0), new ParameterIdentifier("OCLGainReleaseTC_Ch4to24", 1), new ParameterIdentifier("OCLGainReleaseTC_Ch4to24", 2), 
    new ParameterIdentifier("OCLGainReleaseTC_Ch4to24", 3), new ParameterIdentifier("OCLGainReleaseTC_Ch4to24", 4), new ParameterIdentifier("OCLGainReleaseTC_Ch4to24", 5), 
    new ParameterIdentifier("OCLLevelAttackTC"), new ParameterIdentifier("OCLLevelReleaseTC"), new ParameterIdentifier("OROCLEnable", 0), new ParameterIdentifier("OROCLEnable", 1), new ParameterIdentifier("OROCLEnable", 2), 
    new ParameterIdentifier("OROCLEnable", 3), new ParameterIdentifier("OROCLEnable", 4), new ParameterIdentifier("OROCLEnable", 5), new ParameterIdentifier("ProductionGainAdjust"), new ParameterIdentifier("ProgramCategory", 0), 
    new ParameterIdentifier("ProgramCategory", 1), new ParameterIdentifier("ProgramCategory", 2), new ParameterIdentifier("ProgramCategory", 3), new ParameterIdentifier("ProgramCategory", 4), 
    new ParameterIdentifier("ProgramCategory", 5), new ParameterIdentifier("SelfCheckEnable"), new ParameterIdentifier("SelfCheckStimulusLevel"), new ParameterIdentifier("SelfCheck_MobileDiag_Enable"), 
    new ParameterIdentifier("Side"), new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 0), new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 1), 
    new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 2), new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 3), new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 4), 
    new ParameterIdentifier("SpeechMECGainCompressionAttackTC", 5), new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 0), new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 1), 
    new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 2), new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 3), new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 4), 
    new ParameterIdentifier("SpeechMECGainCompressionReleaseTC", 5), new ParameterIdentifier("SpeechMECGainExpansionTC", 0), new ParameterIdentifier("SpeechMECGainExpansionTC", 1), 
    new ParameterIdentifier("SpeechMECGainExpansionTC", 2), new ParameterIdentifier("SpeechMECGainExpansionTC", 3), new ParameterIdentifier("SpeechMECGainExpansionTC", 4), new ParameterIdentifier("SpeechMECGainExpansionTC", 5), 
    new ParameterIdentifier("StreamingLEAVolumeControlMaxIndex"), new ParameterIdentifier("StrmTVVolumeControlPosition", 0), new ParameterIdentifier("StrmTVVolumeControlPosition", 1), 
    new ParameterIdentifier("StrmTVVolumeControlPosition", 2), new ParameterIdentifier("StrmTVVolumeControlPosition", 3), new ParameterIdentifier("StrmTVVolumeControlPosition", 4), 
    new ParameterIdentifier("StrmTVVolumeControlPosition", 5), new ParameterIdentifier("Strm_MicFrequencyShaping"), new ParameterIdentifier("TCL_FENGEnable"), new ParameterIdentifier("TCL_GainLimit"), 
    new ParameterIdentifier("TCL_MicAttenuationLevel", 0), new ParameterIdentifier("TCL_MicAttenuationLevel", 1), new ParameterIdentifier("TCL_MicAttenuationLevel", 2), new ParameterIdentifier("TCL_MicAttenuationLevel", 3), 
    new ParameterIdentifier("TCL_MicAttenuationLevel", 4), new ParameterIdentifier("TCL_MicAttenuationLevel", 5), new ParameterIdentifier("TDOCLGainAttackTC", 0), new ParameterIdentifier("TDOCLGainAttackTC", 1), 
    new ParameterIdentifier("TDOCLGainAttackTC", 2), new ParameterIdentifier("TDOCLGainAttackTC", 3), new ParameterIdentifier("TDOCLGainAttackTC", 4), new ParameterIdentifier("TDOCLGainAttackTC", 5), 
    new ParameterIdentifier("TDOCLGainReleaseTC", 0), new ParameterIdentifier("TDOCLGainReleaseTC", 1), new ParameterIdentifier("TDOCLGainReleaseTC", 2), new ParameterIdentifier("TDOCLGainReleaseTC", 3), 
    new ParameterIdentifier("TDOCLGainReleaseTC", 4), new ParameterIdentifier("TDOCLGainReleaseTC", 5), new ParameterIdentifier("TDOCLTK", 0), new ParameterIdentifier("TDOCLTK", 1), 
    new ParameterIdentifier("TDOCLTK", 2), new ParameterIdentifier("TDOCLTK", 3), new ParameterIdentifier("TDOCLTK", 4), new ParameterIdentifier("TDOCLTK", 5), new ParameterIdentifier("TNRGainFallRate", 0), 
    new ParameterIdentifier("TNRGainFallRate", 1), new ParameterIdentifier("TNRGainFallRate", 2), new ParameterIdentifier("TNRGainFallRate", 3), new ParameterIdentifier("TNRGainFallRate", 4), 
    new ParameterIdentifier("TNRGainFallRate", 5), new ParameterIdentifier("TNRGainGate", 0), new ParameterIdentifier("TNRGainGate", 1), new ParameterIdentifier("TNRGainGate", 2), new ParameterIdentifier("TNRGainGate", 3), 
    new ParameterIdentifier("TNRGainGate", 4), new ParameterIdentifier("TNRGainGate", 5), new ParameterIdentifier("TNRGainRiseRate", 0), new ParameterIdentifier("TNRGainRiseRate", 1), 
    new ParameterIdentifier("TNRGainRiseRate", 2), new ParameterIdentifier("TNRGainRiseRate", 3), new ParameterIdentifier("TNRGainRiseRate", 4), new ParameterIdentifier("TNRGainRiseRate", 5), 
    new ParameterIdentifier("TNRGainTargetShift", 0), new ParameterIdentifier("TNRGainTargetShift", 1), new ParameterIdentifier("TNRGainTargetShift", 2), new ParameterIdentifier("TNRGainTargetShift", 3), 
    new ParameterIdentifier("TNRGainTargetShift", 4), new ParameterIdentifier("TNRGainTargetShift", 5), new ParameterIdentifier("TNRHpfA1", 0), new ParameterIdentifier("TNRHpfA1", 1), 
    new ParameterIdentifier("TNRHpfA1", 2), new ParameterIdentifier("TNRHpfA1", 3), new ParameterIdentifier("TNRHpfA1", 4), new ParameterIdentifier("TNRHpfA1", 5), 
    new ParameterIdentifier("TNRHpfB0", 0), new ParameterIdentifier("TNRHpfB0", 1), new ParameterIdentifier("TNRHpfB0", 2), new ParameterIdentifier("TNRHpfB0", 3), new ParameterIdentifier("TNRHpfB0", 4), 
    new ParameterIdentifier("TNRHpfB0", 5), new ParameterIdentifier("TNRIreFallRate", 0), new ParameterIdentifier("TNRIreFallRate", 1), new ParameterIdentifier("TNRIreFallRate", 2), 
    new ParameterIdentifier("TNRIreFallRate", 3), new ParameterIdentifier("TNRIreFallRate", 4), new ParameterIdentifier("TNRIreFallRate", 5), new ParameterIdentifier("TNRIreOffset", 0), 
    new ParameterIdentifier("TNRIreOffset", 1), new ParameterIdentifier("TNRIreOffset", 2), new ParameterIdentifier("TNRIreOffset", 3), new ParameterIdentifier("TNRIreOffset", 4), new ParameterIdentifier("TNRIreOffset", 5), 
    new ParameterIdentifier("TNRIreRiseRate", 0), new ParameterIdentifier("TNRIreRiseRate", 1), new ParameterIdentifier("TNRIreRiseRate", 2), new ParameterIdentifier("TNRIreRiseRate", 3), 
    new ParameterIdentifier("TNRIreRiseRate", 4), new ParameterIdentifier("TNRIreRiseRate", 5), new ParameterIdentifier("TNRIreScale", 0), new ParameterIdentifier("TNRIreScale", 1), 
    new ParameterIdentifier("TNRIreScale", 2), new ParameterIdentifier("TNRIreScale", 3), new ParameterIdentifier("TNRIreScale", 4), new ParameterIdentifier("TNRIreScale", 5), 
    new ParameterIdentifier("TNRThresholdEnvelopeAttack", 0), new ParameterIdentifier("TNRThresholdEnvelopeAttack", 1), new ParameterIdentifier("TNRThresholdEnvelopeAttack", 2), 
    new ParameterIdentifier("TNRThresholdEnvelopeAttack", 3), new ParameterIdentifier("TNRThresholdEnvelopeAttack", 4), new ParameterIdentifier("TNRThresholdEnvelopeAttack", 5), 
    new ParameterIdentifier("TNRThresholdEnvelopeRelease", 0), new ParameterIdentifier("TNRThresholdEnvelopeRelease", 1), new ParameterIdentifier("TNRThresholdEnvelopeRelease", 2), 
    new ParameterIdentifier("TNRThresholdEnvelopeRelease", 3), new ParameterIdentifier("TNRThresholdEnvelopeRelease", 4), new ParameterIdentifier("TNRThresholdEnvelopeRelease", 5), 
    new ParameterIdentifier("TNRThresholdEnvelopeShift", 0), new ParameterIdentifier("TNRThresholdEnvelopeShift", 1), new ParameterIdentifier("TNRThresholdEnvelopeShift", 2), 
    new ParameterIdentifier("TNRThresholdEnvelopeShift", 3), new ParameterIdentifier("TNRThresholdEnvelopeShift", 4), new ParameterIdentifier("TNRThresholdEnvelopeShift", 5), 
    new ParameterIdentifier("TNRTransientDetectorMax", 0), new ParameterIdentifier("TNRTransientDetectorMax", 1), new ParameterIdentifier("TNRTransientDetectorMax", 2), new ParameterIdentifier("TNRTransientDetectorMax", 3), 
    new ParameterIdentifier("TNRTransientDetectorMax", 4), new ParameterIdentifier("TNRTransientDetectorMax", 5), new ParameterIdentifier("TNRTransientDetectorMin", 0), new ParameterIdentifier("TNRTransientDetectorMin", 1), 
    new ParameterIdentifier("TNRTransientDetectorMin", 2), new ParameterIdentifier("TNRTransientDetectorMin", 3), new ParameterIdentifier("TNRTransientDetectorMin", 4), new ParameterIdentifier("TNRTransientDetectorMin", 5), 
    new ParameterIdentifier("TVCCNMSNROffset"), new ParameterIdentifier("TelecoilEnable", 0), new ParameterIdentifier("TelecoilEnable", 1), new ParameterIdentifier("TelecoilEnable", 2), 
    new ParameterIdentifier("TelecoilEnable", 3), new ParameterIdentifier("TelecoilEnable", 4), new ParameterIdentifier("TelecoilEnable", 5), new ParameterIdentifier("TelecoilNoiseConcealment_Enable"), 
    new ParameterIdentifier("TinnitusDefaultLevelIndex", 0), new ParameterIdentifier("TinnitusDefaultLevelIndex", 1), new ParameterIdentifier("TinnitusDefaultLevelIndex", 2), 
    new ParameterIdentifier("TinnitusDefaultLevelIndex", 3), new ParameterIdentifier("TinnitusDefaultLevelIndex", 4), new ParameterIdentifier("TinnitusDefaultLevelIndex", 5), 
    new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 0), new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 1), new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 2), 
    new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 3), new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 4), new ParameterIdentifier("TinnitusTherapyFluctuationCarrierLevel", 5), 
    new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 0), new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 1), new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 2), 
    new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 3), new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 4), new ParameterIdentifier("TinnitusTherapyMinEnvelopeLevel", 5), 
    new ParameterIdentifier("ToneChannelIndex"), new ParameterIdentifier("ToneEnvelopeIndex"), new ParameterIdentifier("ToneFrequency"), new ParameterIdentifier("ToneLevelOffset"), new ParameterIdentifier("ToneStartTime"), 
    new ParameterIdentifier("UI_AnalogRotarySwitch_FeatureIDRotate"), new ParameterIdentifier("UI_DRSEventDelay"), new ParameterIdentifier("UI_DigitalRotarySwitch1_FeatureIDRotate"), 
    new ParameterIdentifier("UI_DigitalRotarySwitch2_FeatureIDRotate"), new ParameterIdentifier("UI_ExtendedPressThreshold"), new ParameterIdentifier("UI_GMR_FeatureIDExtendedGMR"), 
    new ParameterIdentifier("UI_Pushbutton3_FeatureIDExtendedPress"), new ParameterIdentifier("UI_Pushbutton3_FeatureIDExtendedPressHold"), new ParameterIdentifier("UI_Pushbutton3_FeatureIDExtendedPressRelease"), 
    new ParameterIdentifier("UI_Pushbutton3_FeatureIDShortPressRelease"), new ParameterIdentifier("UI_ShortPressThreshold"), new ParameterIdentifier("UI_TxAnalogRotarySwitch_FeatureIDRotate"), 
    new ParameterIdentifier("UI_TxDigitalRotarySwitch1_FeatureIDRotate"), new ParameterIdentifier("UI_TxDigitalRotarySwitch2_FeatureIDRotate"), new ParameterIdentifier("UI_TxGMR_FeatureIDExtendedGMR"), 
    new ParameterIdentifier("UI_TxGMR_FeatureIDGMRActive"), new ParameterIdentifier("UI_TxGMR_FeatureIDGMRInactive"), new ParameterIdentifier("UI_TxPushbutton1_FeatureIDExtendedPress"), 
    new ParameterIdentifier("UI_TxPushbutton1_FeatureIDExtendedPressHold"), new ParameterIdentifier("UI_TxPushbutton1_FeatureIDExtendedPressRelease"), new ParameterIdentifier("UI_TxPushbutton1_FeatureIDShortPressRelease"), 
    new ParameterIdentifier("UI_TxPushbutton2_FeatureIDExtendedPress"), new ParameterIdentifier("UI_TxPushbutton2_FeatureIDExtendedPressHold"), new ParameterIdentifier("UI_TxPushbutton2_FeatureIDExtendedPressRelease"), 
    new ParameterIdentifier("UI_TxPushbutton2_FeatureIDShortPressRelease"), new ParameterIdentifier("UI_TxPushbutton3_FeatureIDExtendedPress"), new ParameterIdentifier("UI_TxPushbutton3_FeatureIDExtendedPressHold"), 
    new ParameterIdentifier("UI_TxPushbutton3_FeatureIDExtendedPressRelease"), new ParameterIdentifier("UI_TxPushbutton3_FeatureIDShortPressRelease"), new ParameterIdentifier("UI_TxTap_FeatureIDDoubleTap"), 
    new ParameterIdentifier("WidebandOCLPlusEnable"), new ParameterIdentifier("FBCMSGDirOn"), new ParameterIdentifier("FBCMSGDirOff"), new ParameterIdentifier("FBCMSGOmniOn"), new ParameterIdentifier("FBCMSGOmniOff"), 
    new ParameterIdentifier("FBCMSGHFDirOn"), new ParameterIdentifier("FBCMSGHFDirOff")};
    
    /// <summary>
    /// This field is set once in the constructor and, being readonly, is never reassigned. The
    /// version test in OnDependenciesResolved therefore always sees the value the instance was
    /// built with. It is the only per-instance input that decides whether this class registers any
    /// parameters.
    /// </summary>
    private readonly FirmwareConfigurationVersion _currentFirmwareConfigurationVersion;

    /// <summary>
    /// Passes parameterValueProviderFactory straight to the MobileCatchAllFeatureBase constructor
    /// and keeps firmwareConfigurationVersion for later; no parameter is added here. Neither
    /// argument is checked in this constructor, so each goes on exactly as the caller gave it.
    /// </summary>
    public MobileCatchAllFeatureForRomeFaradayDevices(IParameterValueProviderFactory parameterValueProviderFactory, FirmwareConfigurationVersion firmwareConfigurationVersion) : base(parameterValueProviderFactory)
    {
        // Storing the version is the constructor's only step of its own. Registration waits for
        // OnDependenciesResolved, so an instance that is constructed but never receives that
        // callback has no parameters added by this class, whatever its version.
        _currentFirmwareConfigurationVersion = firmwareConfigurationVersion;    
    }

    /// <summary>
    /// Runs the version-gated registration. It returns nothing and reports no outcome, so whether
    /// parameters were added can only be seen through what the base class exposes. Every call makes
    /// the same AddAllParameters and Add calls with the same arguments, because this method changes
    /// neither the version field nor the static list. What repeated calls do depends on how the
    /// base handles identifiers it has already received.
    /// </summary>
    public void OnDependenciesResolved()
    {
        // The threshold is built from five integers, 10, 1, 7, 6 and 0, and compared with the
        // stored version through FirmwareConfigurationVersion's >= operator. Because the test is
        // >= and not >, a version equal to 10.1.7.6.0 qualifies and receives the whole static list
        // plus the seven StrmE2EX entries. A version that compares lower skips the block entirely.
        // There is no else branch, so older versions get no parameters from this class at all.
        if (_currentFirmwareConfigurationVersion >= new FirmwareConfigurationVersion(10, 1, 7, 6, 0))
        {
            // The whole static list is passed as a single reference argument, in its declared
            // order. Changing the list therefore changes what every qualifying instance registers,
            // and this method needs no edit when an entry is added. That includes the exact
            // spelling of each name string, since underscores, colons and slashes are part of the
            // name.
            AddAllParameters(CommonParametersInRomeFaradayAndHopperIp7Firmware);

            // After the shared list, StrmE2EXStreamingMicMode is added six times, once for each
            // integer from 0 to 5, the same 0-to-5 pattern used by many indexed names in the list.
            // These calls run only on the qualifying branch and always after AddAllParameters, so
            // in call order these entries come after every list entry.
            Add("StrmE2EXStreamingMicMode", 0);
            Add("StrmE2EXStreamingMicMode", 1);
            Add("StrmE2EXStreamingMicMode", 2);
            Add("StrmE2EXStreamingMicMode", 3);
            Add("StrmE2EXStreamingMicMode", 4);
            Add("StrmE2EXStreamingMicMode", 5);
            // This call passes only the name, unlike the six calls above, matching the
            // single-argument entries in the list; it is the seventh and last identifier this
            // method adds. For example, at version 10.1.7.6.0 the list's entries arrive first,
            // then StrmE2EXStreamingMicMode with 0, 1, 2, 3, 4 and 5, and finally this one.
            Add("StrmE2EXStreamingMode");
        }
    }
}
