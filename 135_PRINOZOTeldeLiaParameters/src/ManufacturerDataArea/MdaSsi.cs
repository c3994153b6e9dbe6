/*
 * Defines the string keys under which manufacturer data area parameters are looked up, and sorts
 * them into three fixed name lists: fitting, engineering identity and audiology identity. Each
 * constant except the obsolete subscription key appears in exactly one of those lists. The three
 * extension methods take any IContainsParameterName and pass the matching list through one shared
 * filter. They return only the names the container reports it holds, in list order. No state is
 * kept between calls, and each list property builds a fresh array on every read, so the filter
 * always sees the full declared set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    /// <summary>
    /// The keys are const strings, so another assembly that references one embeds its text at build
    /// time; changing a key's text here takes effect there only after those callers are rebuilt.
    /// The regions and inline headings are informal groupings. Whether a key counts as fitting,
    /// engineering or audiology depends only on its membership in one of the three list properties
    /// below, and two separate regions both carry the Fitting Parameters label.
    /// </summary>
    public static class MdaSsi
    {
        #region MDO Specific Parameters

        /// <summary>
        /// The two keys with Old in their names and the manufacturable flag are in the engineering
        /// list next to the newer version keys. A container holding either form of version key
        /// therefore gets a non-empty engineering result.
        /// </summary>
        public const string EngineeringIdentityOldReleaseVersion = "MDA_EngineeringIdentityOldReleaseVersion";
        public const string EngineeringIdentityOldDevelopmentVersion = "MDA_EngineeringIdentityOldDevelopmentVersion";
        /// <summary>
        /// The key text here, MDA_EngineeringIdentityIsManufacturable, is longer than the field
        /// name, and lookups match on that text.
        /// </summary>
        public const string IsManufacturable = "MDA_EngineeringIdentityIsManufacturable";

        #endregion

        #region Engineering Identity Parameters

        // Material Information Table
        public const string EngineeringIdentityReleaseVersion = "EngineeringIdentityMDAReleaseVersion";
        /// <summary>
        /// Unlike most keys here, the identity and fitting version keys do not start with MDA_; the
        /// letters sit mid-string instead. Code that picks out these keys by prefix would miss
        /// them, which is why the lists below name them explicitly.
        /// </summary>
        public const string EngineeringIdentityDevelopmentVersion = "EngineeringIdentityMDADevelopmentVersion";
        public const string ManufacturerId = "MDA_ManufacturerId";
        public const string ShellCode = "MDA_ShellCode";
        public const string EngineeringInstrumentId = "MDA_EngineeringInstrumentId";
        public const string HardwareConfiguration = "MDA_HardwareConfiguration";

        // Manufacturing Trace Ability Table
        public const string HybridIdPartA = "MDA_HybridIdPartA";
        public const string HybridIdPartB = "MDA_HybridIdPartB";
        public const string HybridIdPartC = "MDA_HybridIdPartC";

        // Manufacturing Info
        public const string Pfs32CompatibleVersion = "MDA_PFS32CompatibleVersion";
        public const string ModelRevision = "MDA_ModelRevision";
        public const string ModelPartPackageId = "MDA_ModelPartPackageId";

        #endregion

        #region Audiology Identity Parameters

        // Material Information Table
        public const string AudiologyIdentityReleaseVersion = "AudiologyIdentityMDAReleaseVersion";
        public const string AudiologyIdentityDevelopmentVersion = "AudiologyIdentityMDADevelopmentVersion";
        public const string ProductFamilyId = "MDA_ProductFamilyId";
        public const string ProductLineId = "MDA_ProductLineId";
        public const string MatrixPeakOutput = "MDA_MatrixPeakOutput";
        public const string MatrixGain = "MDA_MatrixGain";
        public const string MatrixSlope = "MDA_MatrixSlope";
        /// <summary>
        /// Several keys come in pairs, a stem plus the same stem with an Unsafe suffix:
        /// MatrixSlope, BrandTime, SerialNumber, DataLogClearedTime, FittingTime, PatientName and
        /// MobileModificationTime. Both members of each pair sit in the same list, so filtering a
        /// container that holds both returns both.
        /// </summary>
        public const string MatrixSlopeUnsafe = "MDA_MatrixSlopeUnsafe";
        public const string BrandingSoftwareCode = "MDA_BrandingSoftwareCode";
        public const string DesignGroupId = "MDA_DesignGroupId";
        public const string StyleId = "MDA_StyleId";
        public const string CircuitFeaturePackageId = "MDA_CircuitFeaturePackageId";
        public const string CircuitFeaturePackageId2 = "MDA_CircuitFeaturePackageId2";
        public const string FitDepth = "MDA_FitDepth";

        // Fit/Aid State
        public const string BrandTime = "MDA_BrandTime";
        public const string BrandTimeUnsafe = "MDA_BrandTimeUnsafe";
        public const string AidState = "MDA_AidState";

        // Serial Number
        public const string SerialNumberLength = "MDA_SerialNumberLength";
        public const string SerialNumberUnsafe = "MDA_SerialNumberUnsafe";
        public const string SerialNumber = "MDA_SerialNumber";

        // Brand by Suite
        public const string IsBrandedBySuite = "MDA_IsBrandedBySuite";

        #endregion

        #region Fitting Parameters

        // Version
        public const string FittingMdaReleaseVersion = "FittingMDAReleaseVersion";
        public const string FittingMdaDevelopmentVersion = "FittingMDADevelopmentVersion";

        // Group S
        public const string MemoryEnvironment = "MDA_MemoryEnvironment";

        // Memory Environment
        public const string MemoryEnvironmentPreset0 = "MDA_MemoryEnvironment[0]";
        public const string MemoryEnvironmentPreset1 = "MDA_MemoryEnvironment[1]";
        public const string MemoryEnvironmentPreset2 = "MDA_MemoryEnvironment[2]";
        public const string MemoryEnvironmentPreset3 = "MDA_MemoryEnvironment[3]";
        public const string MemoryEnvironmentPreset4 = "MDA_MemoryEnvironment[4]";
        public const string MemoryEnvironmentPreset5 = "MDA_MemoryEnvironment[5]";
        public const string MemoryEnvironmentPreset6 = "MDA_MemoryEnvironment[6]";
        public const string MemoryEnvironmentPreset7 = "MDA_MemoryEnvironment[7]";

        // Reserve Control
        public const string UserInterfaceReserveGainControlSetting = "MDA_UIReserveGainControlSetting";

        // Gain Performance
        public const string FittingFormula = "MDA_FittingFormula";

        // Thresholds
        public const string AudiogramThresholdSource = "MDA_AudiogramThresholdSource";
        public const string UncomfortableLoudnessLevelSource = "MDA_UncomfortableLoudnessLevelSource";
        public const string IsRightSideAid = "MDA_IsRightSideAid";
        public const string IsFittedAsBinaural = "MDA_IsFittedAsBinaural";
        public const string AirConductionThresholds = "MDA_AirConductionThresholds";
        public const string UncomfortableLoudnessLevels = "MDA_UncomfortableLoudnessLevels";
        public const string ThresholdSpectrumType = "MDA_ThresholdSpectrumType";
        /// <summary>
        /// ThresholdSpectrumType, ExpansionMode and TieGSoftAndGAverageTogether each have a base
        /// key plus six slots, 0 to 5. MemoryEnvironment, MusicAdaptationLevel and
        /// TinnitusStimulusShape run to slot 7, while Crossover and the extended memory keys stop
        /// at 3. Crossover, MusicAdaptationLevel and TinnitusStimulusShape have no base key at all,
        /// so code that builds these names in a loop needs each family's own slot count and base
        /// rule.
        /// </summary>
        public const string ThresholdSpectrumTypePreset0 = "MDA_ThresholdSpectrumType[0]";
        public const string ThresholdSpectrumTypePreset1 = "MDA_ThresholdSpectrumType[1]";
        public const string ThresholdSpectrumTypePreset2 = "MDA_ThresholdSpectrumType[2]";
        public const string ThresholdSpectrumTypePreset3 = "MDA_ThresholdSpectrumType[3]";
        public const string ThresholdSpectrumTypePreset4 = "MDA_ThresholdSpectrumType[4]";
        public const string ThresholdSpectrumTypePreset5 = "MDA_ThresholdSpectrumType[5]";

        // Expansion
        public const string ExpansionMode = "MDA_ExpansionMode";
        public const string ExpansionModePreset0 = "MDA_ExpansionMode[0]";
        public const string ExpansionModePreset1 = "MDA_ExpansionMode[1]";
        public const string ExpansionModePreset2 = "MDA_ExpansionMode[2]";
        public const string ExpansionModePreset3 = "MDA_ExpansionMode[3]";
        public const string ExpansionModePreset4 = "MDA_ExpansionMode[4]";
        public const string ExpansionModePreset5 = "MDA_ExpansionMode[5]";

        // Crossover
        public const string CrossoverPreset0 = "MDA_Crossover[0]";
        public const string CrossoverPreset1 = "MDA_Crossover[1]";
        public const string CrossoverPreset2 = "MDA_Crossover[2]";
        public const string CrossoverPreset3 = "MDA_Crossover[3]";

        /// <summary>
        /// The key text for SessionId ends in uppercase ID, as it does for AcousticPlumbingItemId,
        /// VentId, ReceiverModelId, EarpieceId and EarbudId. The other Id keys, such as
        /// ManufacturerId, keep mixed case. The container is asked about the key text, not the
        /// field name.
        /// </summary>
        public const string SessionId = "MDA_SessionID";
        public const string DataLogClearedTime = "MDA_DataLogClearedTime";
        public const string DataLogClearedTimeUnsafe = "MDA_DataLogClearedTimeUnsafe";
        public const string AcousticPlumbingItemId = "MDA_AcousticPlumbingItemID";
        public const string IsActiveFeedbackInterceptStateValid = "MDA_IsActiveFeedbackInterceptStateValid";
        public const string BestFitParameterSetVersion = "MDA_BestFitParameterSetVersion";
        public const string UseMeasuredRealEarToCouplerDifference = "MDA_UseMeasuredRealEarToCouplerDifference";
        public const string AutoPathHasRun = "MDA_AutoPathHasRun";
        public const string ReminderDateInterval = "MDA_ReminderDateInterval";
        public const string InUserTestMode = "MDA_InUserTestMode";

        /// <summary>
        /// This constant is marked obsolete with the error flag set, so any reference to it fails
        /// to compile. That is why it appears in none of the three lists, and it cannot be added to
        /// one while the attribute stays.
        /// </summary>
        [Obsolete("IsSubscriptionEnabled was never turned on for any aid and no code should be referencing this MDA parameter. See Alex if you have questions.", true)]
        public const string IsSubscriptionEnabled = "MDA_IsSubscriptionEnabled";

        public const string IsChangedByBestFitPro = "MDA_IsChangedByBestFitPro";

        #endregion

        #region Impressions Parameters

        public const string VentId = "MDA_VentID";
        public const string GaltetoTelephoneBeepTonesLevelOffsetFrom60dB = "MDA_GaltetoTelephoneBeepTonesLevelOffsetFrom60dB";

        public const string IsVentSetByInspire = "MDA_IsVentSetByInspire";

        public const string GaltetoTelephoneBackCompatHasBeenRun = "MDA_GaltetoTelephoneBackCompatHasBeenRun";

        public const string TieGSoftAndGAverageTogether = "MDA_TieGSoftAndGAverageTogether";
        public const string TieGSoftAndGAverageTogetherPreset0 = "MDA_TieGSoftAndGAverageTogether[0]";
        public const string TieGSoftAndGAverageTogetherPreset1 = "MDA_TieGSoftAndGAverageTogether[1]";
        public const string TieGSoftAndGAverageTogetherPreset2 = "MDA_TieGSoftAndGAverageTogether[2]";
        public const string TieGSoftAndGAverageTogetherPreset3 = "MDA_TieGSoftAndGAverageTogether[3]";
        public const string TieGSoftAndGAverageTogetherPreset4 = "MDA_TieGSoftAndGAverageTogether[4]";
        public const string TieGSoftAndGAverageTogetherPreset5 = "MDA_TieGSoftAndGAverageTogether[5]";

        public const string HearingAidLockCode = "MDA_HearingAidLockCode";

        #endregion

        #region Fitting Parameters

        /// <summary>
        /// This second Fitting Parameters region feeds the same fitting list as the first; the
        /// region label has no effect on which list a key joins.
        /// </summary>
        public const string RicReceiverType = "MDA_RICReceiverType";
        public const string FittingTime = "MDA_FittingTime";
        public const string FittingTimeUnsafe = "MDA_FittingTimeUnsafe";
        public const string IsAidInTestMode = "MDA_IsAidInTestMode";
        public const string AllowedToBeReadByAnyZenrovioInspire = "MDA_AllowedToBeReadByAnyZenrovioInspire";
        public const string CheckForFittingFormulaConflict = "MDA_CheckForFittingFormulaConflict";

        // Matching
        public const string MusicAdaptationLevelPreset0 = "MDA_MusicAdaptationLevel[0]";
        public const string MusicAdaptationLevelPreset1 = "MDA_MusicAdaptationLevel[1]";
        public const string MusicAdaptationLevelPreset2 = "MDA_MusicAdaptationLevel[2]";
        public const string MusicAdaptationLevelPreset3 = "MDA_MusicAdaptationLevel[3]";
        public const string MusicAdaptationLevelPreset4 = "MDA_MusicAdaptationLevel[4]";
        public const string MusicAdaptationLevelPreset5 = "MDA_MusicAdaptationLevel[5]";
        public const string MusicAdaptationLevelPreset6 = "MDA_MusicAdaptationLevel[6]";
        public const string MusicAdaptationLevelPreset7 = "MDA_MusicAdaptationLevel[7]";
        public const string AdaptiveExpansionApplied = "MDA_AdaptiveExpansionApplied";

        // Paired Information
        public const string PatientName = "MDA_PatientName";
        public const string PatientNameUnsafe = "MDA_PatientNameUnsafe";
        public const string PairedAidAddress = "MDA_PairedAidAddress";

        // Wireless Remote Accessory Information
        public const string FunctionsLikeDigitalRotaryVolumeControl = "MDA_FunctionsLikeDigitalRotaryVolumeControl";
        public const string WirelessRemoteType = "MDA_WirelessRemoteType";
        public const string WirelessRemoteStyle = "MDA_WirelessRemoteStyle";
        public const string IsPushButtonMixed = "MDA_IsPushButtonMixed";

        public const string AutoAcclimatizationStartLevel = "MDA_AutoAcclimatizationStartLevel";

        // Did a First Target Match occur in (what was then) memory 6 of a user test unit?
        public const string FirstTargetMatchAppliedToMemorySix = "MDA_FirstTargetMatchAppliedToMemorySix";

        public const string RemoteMicrophoneEnabled = "MDA_RemoteMicrophoneEnabled";
        public const string MiniMobileEnabled = "MDA_MiniMobileEnabled";
        public const string ReceiverModelId = "MDA_ReceiverModelID";
        /// <summary>
        /// The key text contains a slash, MDA_CROS/BiCROSDeviceType, so any code that splits or
        /// escapes keys on that character must treat the slash as part of the name.
        /// </summary>
        public const string CrosBiCrosDeviceType = "MDA_CROS/BiCROSDeviceType";
        /// <summary>
        /// This key is separate from AudiogramThresholdSource and from AirConductionThresholds; all
        /// three are distinct entries in the fitting list.
        /// </summary>
        public const string AirConductionThresholdSource = "MDA_AirConductionThresholdSource";
        public const string IsEarToEarTinnitusEnabled = "MDA_IsEarToEarTinnitusEnabled";
        public const string IsEarToEarMuteEnabled = "MDA_IsEarToEarMuteEnabled";
        public const string IsEarToEarVolumeControlEnabled = "MDA_IsEarToEarVolumeControlEnabled";
        public const string IsEarToEarMemoryEnabled = "MDA_IsEarToEarMemoryEnabled";
        public const string IsEarToEarAccessoryStreamEnabled = "MDA_IsEarToEarAccessoryStreamEnabled";
        public const string EarpieceId = "MDA_EarpieceID";

        public const string EarbudId = "MDA_EarbudID";

        public const string IsResetSettingsInProgress = "MDA_IsResetSettingsInProgress";
        public const string IsTinnitusEnabledInAnyMemory = "MDA_IsTinnitusEnabledInAnyMemory";
        public const string ExperienceLevelGeneration2 = "MDA_ExperienceLevelGeneration2";
        public const string InitialFitExperienceLevel = "MDA_InitialFitExperienceLevel";

        public const string FunctionsLikeDigitalRotaryTinnitus = "MDA_FunctionsLikeDigitalRotaryTinnitus";

        public const string HaveLanguageParametersBeenCustomized = "MDA_HaveLanguageParametersBeenCustomized";

        public const string CloudProgrammingEnabled = "MDA_CloudProgrammingEnabled";
        public const string LastCatalogRead = "MDA_LastCatalogRead";

        public const string IsDemoUnit = "MDA_IsDemoUnit";

        #endregion

        #region IEA Support Parameters

        /// <summary>
        /// These keys also belong to the fitting list. That list places
        /// IsSuiteFirmwareDownloadInProgress after MobileModificationTimeUnsafe, the reverse of
        /// their declaration order here, which matters only to callers that rely on result order.
        /// </summary>
        public const string IsHeartRateReceiver = "MDA_IsHeartRateReceiver";
        public const string MobileModificationTime = "MDA_MobileModificationTime";
        public const string IsSuiteFirmwareDownloadInProgress = "MDA_IsSuiteFirmwareDownloadInProgress";
        public const string MobileModificationTimeUnsafe = "MDA_MobileModificationTimeUnsafe";
        public const string TinnitusStimulusShapePreset0 = "MDA_TinnitusStimulusShape[0]";
        public const string TinnitusStimulusShapePreset1 = "MDA_TinnitusStimulusShape[1]";
        public const string TinnitusStimulusShapePreset2 = "MDA_TinnitusStimulusShape[2]";
        public const string TinnitusStimulusShapePreset3 = "MDA_TinnitusStimulusShape[3]";
        public const string TinnitusStimulusShapePreset4 = "MDA_TinnitusStimulusShape[4]";
        public const string TinnitusStimulusShapePreset5 = "MDA_TinnitusStimulusShape[5]";
        public const string TinnitusStimulusShapePreset6 = "MDA_TinnitusStimulusShape[6]";
        public const string TinnitusStimulusShapePreset7 = "MDA_TinnitusStimulusShape[7]";

        #endregion

        #region Fit 4.5

        public const string MeasuredRealEarUnaidedGain = "MDA_MeasuredRealEarUnaidedGain";
        public const string MeasuredModelError = "MDA_MeasuredModelError";
        public const string UseAutoRemModelError = "MDA_UseAutoRemModelError";
        public const string IsEnvironmentChangeInProgress = "MDA_IsEnvironmentChangeInProgress";
        public const string HasBinauralNoiseReductionBeenModifiedInAFittingSession = "MDA_HasBinauralNoiseReductionBeenModifiedInAFittingSession";

        #endregion

        #region Fit5.0

        public const string ExperienceManagerLevel = "MDA_ExperienceManagerLevel";
        public const string UseAdvancedRealEarModelError = "MDA_UseAdvancedRealEarModelError";
        public const string AdvancedRealEarSoftInputLevel = "MDA_AdvancedRealEarSoftInputLevel";
        public const string AdvancedRealEarAverageInputLevel = "MDA_AdvancedRealEarAverageInputLevel";

        public const string GaltetoTelephoneBeepTonesEnabled = "MDA_GaltetoTelephoneBeepTonesEnabled";
        public const string GaltetoTelephoneBeepTonesLevel = "MDA_GaltetoTelephoneBeepTonesLevel";

        public const string AirConductionThresholdPointTypes = "MDA_AirConductionThresholdPointTypes";
        public const string BoneConductionThresholdPointTypes = "MDA_BoneConductionThresholdPointTypes";
        #endregion

        #region Fit5.2

        public const string TouchMemoryAndVolumeControlConfigurationPromptOccurred = "MDA_TouchMemoryAndVolumeControlConfigurationPromptOccurred";

        public const string PediatricGroup = "MDA_PediatricGroup";
        #endregion

        #region Fit6.0 - Tx SS

        public const string BoneConductionThresholds = "MDA_BoneConductionThresholds";
        public const string BoneConductionThresholdSource = "MDA_BoneConductionThresholdSource";
        /// <summary>
        /// The field name and key text differ: the container is asked about
        /// MDA_FirmwareUpdateStatus, so searching for the text IsFirmwareUpdateInProgress finds no
        /// key.
        /// </summary>
        public const string IsFirmwareUpdateInProgress = "MDA_FirmwareUpdateStatus";

        public const string ProcessedAutoPathCondition = "MDA_ProcessedAutoPathCondition";

        // Receiver Changes
        public const string ReceiverChangePromptOccurred = "MDA_ReceiverChangePromptOccurred";
        public const string ReceiverChangeInProgress = "MDA_ReceiverChangeInProgress";

        public const string IsRealEarCapable = "MDA_IsRealEarCapable";
        public const string IsRealEarMeasurementTestToneLevelSetToPediatric = "MDA_IsRealEarMeasurementTestToneLevelSetToPediatric";

        /// <summary>
        /// The Extended names use a different base, MDA_MemoryEnvironment2, rather than extending
        /// the MemoryEnvironment slots. There are four of them, 0 to 3, and all are in the fitting
        /// list beside the original eight.
        /// </summary>
        public const string MemoryEnvironmentPreset0Extended = "MDA_MemoryEnvironment2[0]";
        public const string MemoryEnvironmentPreset1Extended = "MDA_MemoryEnvironment2[1]";
        public const string MemoryEnvironmentPreset2Extended = "MDA_MemoryEnvironment2[2]";
        public const string MemoryEnvironmentPreset3Extended = "MDA_MemoryEnvironment2[3]";

        #endregion

        #region Non PSAP Product Paramters

        // Inspire MDA access control for NPSAP device
        public const string ReadByInspire = "MDA_ReadByInspire";

        #endregion

        /// <summary>
        /// The fitting key set is an expression-bodied property, so each read allocates a new
        /// array; callers get their own copy and cannot change what later reads return. The order
        /// here, not declaration order, is the order GetFittingMdaParameters returns, and the
        /// Fit6.0 and Fit5.x keys come before the Impressions and second Fitting region keys. No
        /// key appears twice.
        /// </summary>
        public static IReadOnlyCollection<string> FittingMdaParameterNames => new []
        {
            FittingMdaReleaseVersion,
            FittingMdaDevelopmentVersion,
            MemoryEnvironment,
            MemoryEnvironmentPreset0,
            MemoryEnvironmentPreset1,
            MemoryEnvironmentPreset2,
            MemoryEnvironmentPreset3,
            MemoryEnvironmentPreset4,
            MemoryEnvironmentPreset5,
            MemoryEnvironmentPreset6,
            MemoryEnvironmentPreset7,
            UserInterfaceReserveGainControlSetting,
            FittingFormula,
            AudiogramThresholdSource,
            UncomfortableLoudnessLevelSource,
            IsRightSideAid,
            IsFittedAsBinaural,
            AirConductionThresholds,
            UncomfortableLoudnessLevels,
            ThresholdSpectrumType,
            ThresholdSpectrumTypePreset0,
            ThresholdSpectrumTypePreset1,
            ThresholdSpectrumTypePreset2,
            ThresholdSpectrumTypePreset3,
            ThresholdSpectrumTypePreset4,
            ThresholdSpectrumTypePreset5,
            ExpansionMode,
            ExpansionModePreset0,
            ExpansionModePreset1,
            ExpansionModePreset2,
            ExpansionModePreset3,
            ExpansionModePreset4,
            ExpansionModePreset5,
            CrossoverPreset0,
            CrossoverPreset1,
            CrossoverPreset2,
            CrossoverPreset3,
            SessionId,
            DataLogClearedTime,
            DataLogClearedTimeUnsafe,
            AcousticPlumbingItemId,
            IsActiveFeedbackInterceptStateValid,
            BestFitParameterSetVersion,
            UseMeasuredRealEarToCouplerDifference,
            AutoPathHasRun,
            ReminderDateInterval,
            InUserTestMode,
            BoneConductionThresholds,
            BoneConductionThresholdSource,
            IsFirmwareUpdateInProgress,
            ProcessedAutoPathCondition,
            ReceiverChangePromptOccurred,
            ReceiverChangeInProgress,
            IsRealEarCapable,
            IsRealEarMeasurementTestToneLevelSetToPediatric,
            MemoryEnvironmentPreset0Extended,
            MemoryEnvironmentPreset1Extended,
            MemoryEnvironmentPreset2Extended,
            MemoryEnvironmentPreset3Extended,
            ExperienceManagerLevel,
            UseAdvancedRealEarModelError,
            AdvancedRealEarSoftInputLevel,
            AdvancedRealEarAverageInputLevel,
            GaltetoTelephoneBeepTonesEnabled,
            GaltetoTelephoneBeepTonesLevel,
            AirConductionThresholdPointTypes,
            BoneConductionThresholdPointTypes,
            TouchMemoryAndVolumeControlConfigurationPromptOccurred,
            PediatricGroup,
            IsChangedByBestFitPro,
            VentId,
            GaltetoTelephoneBeepTonesLevelOffsetFrom60dB,
            IsVentSetByInspire,
            GaltetoTelephoneBackCompatHasBeenRun,
            TieGSoftAndGAverageTogether,
            TieGSoftAndGAverageTogetherPreset0,
            TieGSoftAndGAverageTogetherPreset1,
            TieGSoftAndGAverageTogetherPreset2,
            TieGSoftAndGAverageTogetherPreset3,
            TieGSoftAndGAverageTogetherPreset4,
            TieGSoftAndGAverageTogetherPreset5,
            HearingAidLockCode,
            RicReceiverType,
            FittingTime,
            FittingTimeUnsafe,
            IsAidInTestMode,
            AllowedToBeReadByAnyZenrovioInspire,
            CheckForFittingFormulaConflict,
            MusicAdaptationLevelPreset0,
            MusicAdaptationLevelPreset1,
            MusicAdaptationLevelPreset2,
            MusicAdaptationLevelPreset3,
            MusicAdaptationLevelPreset4,
            MusicAdaptationLevelPreset5,
            MusicAdaptationLevelPreset6,
            MusicAdaptationLevelPreset7,
            AdaptiveExpansionApplied,
            PatientName,
            PatientNameUnsafe,
            PairedAidAddress,
            FunctionsLikeDigitalRotaryVolumeControl,
            WirelessRemoteType,
            WirelessRemoteStyle,
            IsPushButtonMixed,
            AutoAcclimatizationStartLevel,
            FirstTargetMatchAppliedToMemorySix,
            RemoteMicrophoneEnabled,
            MiniMobileEnabled,
            ReceiverModelId,
            CrosBiCrosDeviceType,
            AirConductionThresholdSource,
            IsEarToEarTinnitusEnabled,
            IsEarToEarMuteEnabled,
            IsEarToEarVolumeControlEnabled,
            IsEarToEarMemoryEnabled,
            IsEarToEarAccessoryStreamEnabled,
            EarpieceId,
            EarbudId,
            IsResetSettingsInProgress,
            IsTinnitusEnabledInAnyMemory,
            ExperienceLevelGeneration2,
            InitialFitExperienceLevel,
            FunctionsLikeDigitalRotaryTinnitus,
            HaveLanguageParametersBeenCustomized,
            CloudProgrammingEnabled,
            LastCatalogRead,
            IsDemoUnit,
            IsHeartRateReceiver,
            MobileModificationTime,
            MobileModificationTimeUnsafe,
            IsSuiteFirmwareDownloadInProgress,
            TinnitusStimulusShapePreset0,
            TinnitusStimulusShapePreset1,
            TinnitusStimulusShapePreset2,
            TinnitusStimulusShapePreset3,
            TinnitusStimulusShapePreset4,
            TinnitusStimulusShapePreset5,
            TinnitusStimulusShapePreset6,
            TinnitusStimulusShapePreset7,
            MeasuredRealEarUnaidedGain,
            MeasuredModelError,
            UseAutoRemModelError,
            IsEnvironmentChangeInProgress,
            HasBinauralNoiseReductionBeenModifiedInAFittingSession,
            ReadByInspire
        };

        /// <summary>
        /// Holds the 15 engineering identity keys in declaration order, starting with the keys with
        /// Old in their names; like the other lists, it is rebuilt on every read.
        /// </summary>
        public static IReadOnlyCollection<string> EngineeringIdentityMdaParameterNames => new []
        {
            EngineeringIdentityOldReleaseVersion,
            EngineeringIdentityOldDevelopmentVersion,
            IsManufacturable,
            EngineeringIdentityReleaseVersion,
            EngineeringIdentityDevelopmentVersion,
            ManufacturerId,
            ShellCode,
            EngineeringInstrumentId,
            HardwareConfiguration,
            HybridIdPartA,
            HybridIdPartB,
            HybridIdPartC,
            Pfs32CompatibleVersion,
            ModelRevision,
            ModelPartPackageId
        };

        /// <summary>
        /// Holds the 21 audiology identity keys in declaration order. None of these keys appears in
        /// the fitting or engineering list, so the three filtered results for one container never
        /// overlap.
        /// </summary>
        public static IReadOnlyCollection<string> AudiologyIdentityMdaParameterNames => new []
        {
            AudiologyIdentityReleaseVersion,
            AudiologyIdentityDevelopmentVersion,
            ProductFamilyId,
            ProductLineId,
            MatrixPeakOutput,
            MatrixGain,
            MatrixSlope,
            MatrixSlopeUnsafe,
            BrandingSoftwareCode,
            DesignGroupId,
            StyleId,
            CircuitFeaturePackageId,
            CircuitFeaturePackageId2,
            FitDepth,
            BrandTime,
            BrandTimeUnsafe,
            AidState,
            SerialNumberLength,
            SerialNumberUnsafe,
            SerialNumber,
            IsBrandedBySuite
        };

        /// <summary>
        /// For example, a container holding only MDA_SessionID and MDA_ShellCode gets back a
        /// one-item list with MDA_SessionID here. GetEngineeringIdentityMdaParameters on the same
        /// container returns MDA_ShellCode instead.
        /// </summary>
        public static IReadOnlyCollection<string> GetFittingMdaParameters(this IContainsParameterName parameterContainer) => GetParameters(FittingMdaParameterNames, parameterContainer);

        /// <summary>
        /// Filters the audiology list the same way; a container holding none of those keys gets an
        /// empty list back, not null.
        /// </summary>
        public static IReadOnlyCollection<string> GetAudiologyIdentityMdaParameters(this IContainsParameterName parameterContainer) => GetParameters(AudiologyIdentityMdaParameterNames, parameterContainer);

        /// <summary>
        /// Filters the engineering list the same way; the old and new version keys are each tested,
        /// so the result may contain either, both or neither.
        /// </summary>
        public static IReadOnlyCollection<string> GetEngineeringIdentityMdaParameters(this IContainsParameterName parameterContainer) => GetParameters(EngineeringIdentityMdaParameterNames, parameterContainer);

        /// <summary>
        /// Walks the given list once, asks the container about each name, and copies the matches
        /// out with ToList, so later changes to the container do not show up in the result. The
        /// result keeps list order and is never longer than the list. The container must not be
        /// null: the lambda calls Contains on it for the first name, which throws
        /// NullReferenceException, and every list here is non-empty.
        /// </summary>
        private static IReadOnlyCollection<string> GetParameters(IReadOnlyCollection<string> parameterCollection, IContainsParameterName parameterContainer) => parameterCollection.Where(m => parameterContainer.Contains(m)).ToList();
    }
}
