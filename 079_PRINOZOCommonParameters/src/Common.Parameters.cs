/*
 * Defines a fixed set of string context keys and converts a zero-based preset index into one of
 * the memory keys. It also defines two immutable holders: one carries the details of an element
 * value found outside its bounds, and the other bundles the two translator discovery contexts with
 * a categorized logger. The static key class keeps no state. Every member of it is a compile-time
 * constant except the index helper, which builds its string on each call. The two holder classes
 * take all their data through their constructors and expose it through get-only properties, so an
 * instance never changes after construction. None of the three types calls or refers to another.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.Translators;

namespace PRINOZO.Common.Parameters
{
    /// <summary>
    /// Static class, so it cannot be instantiated or inherited, and callers reach its members only
    /// as Context.Name. Every string constant here holds exactly its own member name, so
    /// nameof(Context.Memory1) and Context.Memory1 yield the same text, and a new constant has to
    /// follow that pattern to keep the equivalence. Because these are const fields, the compiler
    /// copies each value into every assembly that uses it, so a changed value only reaches
    /// dependents once they are recompiled. Renaming a member without touching its value leaves the
    /// key string itself unchanged.
    /// </summary>
    public static class Context
    {
        /// <summary>
        /// Memory1 to Memory5 are exactly the strings FromPresetIndex returns for indices 0 to 4:
        /// index 0 gives Memory1 and index 4 gives Memory5. The helper builds its text rather than
        /// looking it up here, so a constant added as Memory6 would already match what it returns
        /// for index 5.
        /// </summary>
        public const string Memory1 = "Memory1";

        public const string Memory2 = "Memory2";

        public const string Memory3 = "Memory3";

        public const string Memory4 = "Memory4";

        public const string Memory5 = "Memory5";

        /// <summary>
        /// No index passed to FromPresetIndex produces this key, because the helper always appends
        /// a number; it can only be used by name.
        /// </summary>
        public const string MemoryGlobal = "MemoryGlobal";

        public const string Bootloader = "Bootloader";

        /// <summary>
        /// Inside this class the simple name System resolves to this constant instead of the
        /// namespace, so any code added here that needs a framework type must write global::System
        /// rather than System. FromPresetIndex avoids the clash by naming FormattableString through
        /// the using directive.
        /// </summary>
        public const string System = "System";

        public const string LiveControl = "LiveControl";

        /// <summary>
        /// Seven volume-style indicator families (Vc, TinnitusVc, AsbAccessoryVc, Balance,
        /// LeaStreamingVc, IsoStreamingVc and LeAudioStreamingVc) each have Default, Up, Down,
        /// Minimum and Maximum keys. The members of a family are not always adjacent:
        /// IndicatorAsbAccessoryVcDown is declared here, but its Default and Up partners come much
        /// further down. Search by prefix when adding or renaming one member of a family.
        /// </summary>
        public const string IndicatorAccessoryStartStream = "IndicatorAccessoryStartStream";

        public const string IndicatorAsbAccessoryVcDown = "IndicatorAsbAccessoryVcDown";

        public const string IndicatorAsbAccessoryVcMaximum = "IndicatorAsbAccessoryVcMaximum";

        public const string IndicatorAsbAccessoryVcMinimum = "IndicatorAsbAccessoryVcMinimum";

        public const string IndicatorDtmfWriteFail = "IndicatorDtmfWriteFail";

        public const string IndicatorDtmfLock = "IndicatorDtmfLock";

        public const string IndicatorDtmfSuccess = "IndicatorDtmfSuccess";

        public const string IndicatorDtmfTimeout = "IndicatorDtmfTimeout";

        public const string IndicatorDtmfUnlock = "IndicatorDtmfUnlock";

        public const string IndicatorEnableNoiseControl = "IndicatorEnableNoiseControl";

        public const string IndicatorLowBatteryShutdown = "IndicatorLowBatteryShutdown";

        public const string IndicatorLowBatteryWarning = "IndicatorLowBatteryWarning";

        /// <summary>
        /// These five keys number from 1, like Memory1 to Memory5, not from the zero-based index
        /// that FromPresetIndex accepts.
        /// </summary>
        public const string IndicatorMemoryChangeTo1 = "IndicatorMemoryChangeTo1";

        public const string IndicatorMemoryChangeTo2 = "IndicatorMemoryChangeTo2";

        public const string IndicatorMemoryChangeTo3 = "IndicatorMemoryChangeTo3";

        public const string IndicatorMemoryChangeTo4 = "IndicatorMemoryChangeTo4";

        public const string IndicatorMemoryChangeTo5 = "IndicatorMemoryChangeTo5";

        public const string IndicatorMute = "IndicatorMute";

        public const string IndicatorPowerOn = "IndicatorPowerOn";

        public const string IndicatorRemoteControlPair = "IndicatorRemoteControlPair";

        public const string IndicatorTinnitusVcDefault = "IndicatorTinnitusVcDefault";

        public const string IndicatorTinnitusVcUp = "IndicatorTinnitusVcUp";

        public const string IndicatorTinnitusVcMaximum = "IndicatorTinnitusVcMaximum";

        public const string IndicatorTinnitusVcMinimum = "IndicatorTinnitusVcMinimum";

        public const string IndicatorVcUp = "IndicatorVcUp";

        public const string IndicatorVcDefault = "IndicatorVcDefault";

        public const string IndicatorVcMaximum = "IndicatorVcMaximum";

        public const string IndicatorVcMinimum = "IndicatorVcMinimum";

        public const string IndicatorDemo = "IndicatorDemo";

        /// <summary>
        /// This bare key is a prefix of every IndicatorX key, so a prefix test against it such as
        /// StartsWith would match all of them; compare whole strings to tell it apart.
        /// </summary>
        public const string Indicator = "Indicator";

        public const string Monitor = "Monitor";

        public const string Imu = "Imu";

        public const string DataLogGlobal = "DataLogGlobal";

        public const string DataLogMonitor = "DataLogMonitor";

        /// <summary>
        /// DataLogMemory1 to DataLogMemory5 use the same 1-based numbering as Memory1 to Memory5,
        /// but FromPresetIndex only builds the plain Memory form, so a data-log key for a preset
        /// index has to be chosen separately.
        /// </summary>
        public const string DataLogMemory1 = "DataLogMemory1";

        public const string DataLogMemory2 = "DataLogMemory2";

        public const string DataLogMemory3 = "DataLogMemory3";

        public const string DataLogMemory4 = "DataLogMemory4";

        public const string DataLogMemory5 = "DataLogMemory5";

        public const string AutoAcclimatization = "AutoAcclimatization";

        public const string RealTimeData = "RealTimeData";

        public const string Characterization = "Characterization";

        public const string UserInterface = "UserInterface";

        public const string FbcCalibration = "FbcCalibration";

        public const string FbcCalibrationResults = "FbcCalibrationResults";

        public const string MemoryDemo = "MemoryDemo";

        public const string Manufacturer = "Manufacturer";

        public const string SystemStatistics = "SystemStatistics";

        public const string NfmiGlobal = "NfmiGlobal";

        public const string NfmiSystem = "NfmiSystem";

        /// <summary>
        /// These association-database keys number from 1 to 5, while the BleBond keys further down
        /// run from 0 to 14. One index-to-name conversion cannot serve both series without an
        /// offset.
        /// </summary>
        public const string BleAccessoryAssociationDatabase1 = "BleAccessoryAssociationDatabase1";

        public const string BleAccessoryAssociationDatabase2 = "BleAccessoryAssociationDatabase2";

        public const string BleAccessoryAssociationDatabase3 = "BleAccessoryAssociationDatabase3";

        public const string BleAccessoryAssociationDatabase4 = "BleAccessoryAssociationDatabase4";

        public const string BleAccessoryAssociationDatabase5 = "BleAccessoryAssociationDatabase5";

        public const string BleSystem = "BleSystem";

        public const string BleConfiguration = "BleConfiguration";

        public const string DeviceManufacturing = "DeviceManufacturing";

        /// <summary>
        /// Every UiFeatureMap key in this class has a partner that differs only in Local versus
        /// WiCrosTx, for example this key and NormalLocalUiFeatureMap. Partners are often declared
        /// far apart, as these two are, so check both when adding or renaming a mode.
        /// </summary>
        public const string NormalWiCrosTxUiFeatureMap = "NormalWiCrosTxUiFeatureMap";

        public const string SelfCheck = "SelfCheck";

        public const string BleLeaRssiLog = "BleLeaRssiLog";

        public const string IndicatorBalanceDefault = "IndicatorBalanceDefault";

        public const string IndicatorBalanceMaximum = "IndicatorBalanceMaximum";

        public const string IndicatorBalanceUp = "IndicatorBalanceUp";

        public const string IndicatorBalanceMinimum = "IndicatorBalanceMinimum";

        public const string IndicatorTxPowerOff = "IndicatorTxPowerOff";

        public const string IndicatorTxLowBatteryShutdown = "IndicatorTxLowBatteryShutdown";

        public const string IndicatorTxLowBatteryWarning = "IndicatorTxLowBatteryWarning";

        public const string IndicatorPowerOff = "IndicatorPowerOff";

        /// <summary>
        /// The AdaptiveTuning scene keys form a grid. Eight scenes (DefaultHighLevel through
        /// WindNoise) appear bare here, again with a SpeechClarity suffix and again with a
        /// ListeningComfort suffix, giving 24 keys. A scene added to one list is not added to the
        /// other two automatically.
        /// </summary>
        public const string AdaptiveTuningDefaultHighLevel = "AdaptiveTuningDefaultHighLevel";

        public const string AdaptiveTuningDefaultLowLevel = "AdaptiveTuningDefaultLowLevel";

        public const string AdaptiveTuningLargeRoomSpeech = "AdaptiveTuningLargeRoomSpeech";

        public const string AdaptiveTuningModerateLoudRestaurant = "AdaptiveTuningModerateLoudRestaurant";

        public const string AdaptiveTuningQuietRestaurantSpeech = "AdaptiveTuningQuietRestaurantSpeech";

        public const string AdaptiveTuningTransportationNoise = "AdaptiveTuningTransportationNoise";

        public const string AdaptiveTuningTransportationNoiseWithSpeech = "AdaptiveTuningTransportationNoiseWithSpeech";

        public const string AdaptiveTuningWindNoise = "AdaptiveTuningWindNoise";

        public const string IndicatorTxMute = "IndicatorTxMute";

        public const string IndicatorWiCrosStartStream = "IndicatorWiCrosStartStream";

        public const string IndicatorWiCrosStopStream = "IndicatorWiCrosStopStream";

        public const string IndicatorReadyToAssist = "IndicatorReadyToAssist";

        public const string IndicatorConnectionFailure = "IndicatorConnectionFailure";

        public const string IndicatorEmAlertSendFailed = "IndicatorEmAlertSendFailed";

        public const string IndicatorEmAlertSent = "IndicatorEmAlertSent";

        public const string IndicatorEmAlertCancelled = "IndicatorEmAlertCancelled";

        public const string IndicatorEmAlertDelivered = "IndicatorEmAlertDelivered";

        public const string EmergencyManagement = "EmergencyManagement";

        public const string IndicatorAdaptiveTuningActivated = "IndicatorAdaptiveTuningActivated";

        public const string ActiveMemoryMonitor = "ActiveMemoryMonitor";

        /// <summary>
        /// The suffix is appended to the full scene name, so a scene that already ends in Speech
        /// yields a doubled word: LargeRoomSpeech becomes LargeRoomSpeechSpeechClarity.
        /// </summary>
        public const string AdaptiveTuningDefaultHighLevelSpeechClarity = "AdaptiveTuningDefaultHighLevelSpeechClarity";

        public const string AdaptiveTuningDefaultLowLevelSpeechClarity = "AdaptiveTuningDefaultLowLevelSpeechClarity";

        public const string AdaptiveTuningLargeRoomSpeechSpeechClarity = "AdaptiveTuningLargeRoomSpeechSpeechClarity";

        public const string AdaptiveTuningModerateLoudRestaurantSpeechClarity = "AdaptiveTuningModerateLoudRestaurantSpeechClarity";

        public const string AdaptiveTuningQuietRestaurantSpeechSpeechClarity = "AdaptiveTuningQuietRestaurantSpeechSpeechClarity";

        public const string AdaptiveTuningTransportationNoiseSpeechClarity = "AdaptiveTuningTransportationNoiseSpeechClarity";

        public const string AdaptiveTuningTransportationNoiseWithSpeechSpeechClarity = "AdaptiveTuningTransportationNoiseWithSpeechSpeechClarity";

        public const string AdaptiveTuningWindNoiseSpeechClarity = "AdaptiveTuningWindNoiseSpeechClarity";

        public const string AdaptiveTuningDefaultHighLevelListeningComfort = "AdaptiveTuningDefaultHighLevelListeningComfort";

        public const string AdaptiveTuningDefaultLowLevelListeningComfort = "AdaptiveTuningDefaultLowLevelListeningComfort";

        public const string AdaptiveTuningLargeRoomSpeechListeningComfort = "AdaptiveTuningLargeRoomSpeechListeningComfort";

        public const string AdaptiveTuningModerateLoudRestaurantListeningComfort = "AdaptiveTuningModerateLoudRestaurantListeningComfort";

        public const string AdaptiveTuningQuietRestaurantSpeechListeningComfort = "AdaptiveTuningQuietRestaurantSpeechListeningComfort";

        public const string AdaptiveTuningTransportationNoiseListeningComfort = "AdaptiveTuningTransportationNoiseListeningComfort";

        public const string AdaptiveTuningTransportationNoiseWithSpeechListeningComfort = "AdaptiveTuningTransportationNoiseWithSpeechListeningComfort";

        public const string AdaptiveTuningWindNoiseListeningComfort = "AdaptiveTuningWindNoiseListeningComfort";

        public const string DataLogAdaptiveTuning = "DataLogAdaptiveTuning";

        public const string IndicatorTinnitusMute = "IndicatorTinnitusMute";

        public const string IndicatorAsbAccessoryVcDefault = "IndicatorAsbAccessoryVcDefault";

        public const string IndicatorTinnitusVcDown = "IndicatorTinnitusVcDown";

        public const string IndicatorAsbAccessoryVcUp = "IndicatorAsbAccessoryVcUp";

        public const string IndicatorVcDown = "IndicatorVcDown";

        public const string IndicatorBalanceDown = "IndicatorBalanceDown";

        /// <summary>
        /// Each Streaming key is a distinct string even where names overlap. For example,
        /// StreamingAppleLeaNonPhoneCallOrAsha and StreamingAppleLeaNonPhoneCall are separate keys,
        /// and neither is derived from the other.
        /// </summary>
        public const string StreamingTvStreamer = "StreamingTvStreamer";

        public const string StreamingRemoteMic = "StreamingRemoteMic";

        public const string StreamingMiniRemoteMic = "StreamingMiniRemoteMic";

        public const string StreamingAppleLeaPhoneCall = "StreamingAppleLeaPhoneCall";

        public const string StreamingAppleLeaNonPhoneCallOrAsha = "StreamingAppleLeaNonPhoneCallOrAsha";

        public const string StreamingNuance = "StreamingNuance";

        public const string FallWiCrosTxUiFeatureMap = "FallWiCrosTxUiFeatureMap";

        public const string AsbAccessoryStreamingLocalUiFeatureMap = "AsbAccessoryStreamingLocalUiFeatureMap";

        public const string AsbAccessoryStreamingWiCrosTxUiFeatureMap = "AsbAccessoryStreamingWiCrosTxUiFeatureMap";

        public const string FallLocalUiFeatureMap = "FallLocalUiFeatureMap";

        public const string LeaStreamingLocalUiFeatureMap = "LeaStreamingLocalUiFeatureMap";

        public const string LeaStreamingWiCrosTxUiFeatureMap = "LeaStreamingWiCrosTxUiFeatureMap";

        public const string NormalLocalUiFeatureMap = "NormalLocalUiFeatureMap";

        public const string Ric = "Ric";

        public const string IndicatorLeaStreamingVcDefault = "IndicatorLeaStreamingVcDefault";

        public const string IndicatorLeaStreamingVcUp = "IndicatorLeaStreamingVcUp";

        public const string IndicatorLeaStreamingVcMinimum = "IndicatorLeaStreamingVcMinimum";

        public const string IndicatorLeaStreamingVcDown = "IndicatorLeaStreamingVcDown";

        public const string IndicatorLeaStreamingVcMaximum = "IndicatorLeaStreamingVcMaximum";

        /// <summary>
        /// The strength-setting families start with an Off key followed by levels numbered from 1.
        /// Wind reduction has Off and 1 to 4, MnrBnr noise reduction has Off and 1 to 6, and
        /// DnnSpeechEnhancement has Off and 1 to 2. No key ends in 0, so a numeric level of 0 has
        /// to be mapped to the Off key explicitly if these names are built from numbers.
        /// </summary>
        public const string WindReductionStrengthSettingOff = "WindReductionStrengthSettingOff";

        public const string WindReductionStrengthSetting1 = "WindReductionStrengthSetting1";

        public const string WindReductionStrengthSetting2 = "WindReductionStrengthSetting2";

        public const string WindReductionStrengthSetting3 = "WindReductionStrengthSetting3";

        public const string WindReductionStrengthSetting4 = "WindReductionStrengthSetting4";

        public const string StreamingOrcam = "StreamingOrcam";

        public const string MnrBnrNoiseReductionStrengthSettingOff = "MnrBnrNoiseReductionStrengthSettingOff";

        public const string MnrBnrNoiseReductionStrengthSetting1 = "MnrBnrNoiseReductionStrengthSetting1";

        public const string MnrBnrNoiseReductionStrengthSetting2 = "MnrBnrNoiseReductionStrengthSetting2";

        public const string MnrBnrNoiseReductionStrengthSetting3 = "MnrBnrNoiseReductionStrengthSetting3";

        public const string MnrBnrNoiseReductionStrengthSetting4 = "MnrBnrNoiseReductionStrengthSetting4";

        public const string MnrBnrNoiseReductionStrengthSetting5 = "MnrBnrNoiseReductionStrengthSetting5";

        public const string MnrBnrNoiseReductionStrengthSetting6 = "MnrBnrNoiseReductionStrengthSetting6";

        public const string DnnSpeechEnhancementStrengthSettingOff = "DnnSpeechEnhancementStrengthSettingOff";

        public const string DnnSpeechEnhancementStrengthSetting1 = "DnnSpeechEnhancementStrengthSetting1";

        public const string DnnSpeechEnhancementStrengthSetting2 = "DnnSpeechEnhancementStrengthSetting2";

        public const string LeaPhoneCallRingLocalUiFeatureMap = "LeaPhoneCallRingLocalUiFeatureMap";

        public const string LeaPhoneCallRingWiCrosTxUiFeatureMap = "LeaPhoneCallRingWiCrosTxUiFeatureMap";

        public const string LeaPhoneCallLocalUiFeatureMap = "LeaPhoneCallLocalUiFeatureMap";

        public const string LeaPhoneCallWiCrosTxUiFeatureMap = "LeaPhoneCallWiCrosTxUiFeatureMap";

        public const string AdcCalibrationResults = "AdcCalibrationResults";

        public const string LeftImuProjectionMatrix = "LeftImuProjectionMatrix";

        public const string RightImuProjectionMatrix = "RightImuProjectionMatrix";

        public const string IndicatorEmAlertCancelFailed = "IndicatorEmAlertCancelFailed";

        public const string StreamingGeneral = "StreamingGeneral";

        public const string FittingConfiguration = "FittingConfiguration";

        public const string SystemDataLog = "SystemDataLog";

        /// <summary>
        /// LogRecord keys pair a quantity with ShortPeriod, LongPeriod or UponTrigger, but not
        /// every quantity has all three. Tinnitus, BatteryVoltage, OwnVoiceDetection, System,
        /// AdjustmentsBase, AdvancedEnvironmentClassifications and AdaptiveTuningAccumulated have
        /// only ShortPeriod and LongPeriod, and AdaptiveTuning has only UponTrigger. InputLevels is
        /// split: ShortPeriod is declared here, while LongPeriod and UponTrigger come further down.
        /// </summary>
        public const string LogRecordActiveMemoryShortPeriod = "LogRecordActiveMemoryShortPeriod";

        public const string LogRecordActiveMemoryLongPeriod = "LogRecordActiveMemoryLongPeriod";

        public const string LogRecordActiveMemoryUponTrigger = "LogRecordActiveMemoryUponTrigger";

        public const string LogRecordInputLevelsShortPeriod = "LogRecordInputLevelsShortPeriod";

        public const string LogRecordAdvancedEnvironmentClassificationsShortPeriod = "LogRecordAdvancedEnvironmentClassificationsShortPeriod";

        public const string LogRecordAdvancedEnvironmentClassificationsLongPeriod = "LogRecordAdvancedEnvironmentClassificationsLongPeriod";

        public const string LogRecordNoiseFloorLevelsShortPeriod = "LogRecordNoiseFloorLevelsShortPeriod";

        public const string LogRecordNoiseFloorLevelsLongPeriod = "LogRecordNoiseFloorLevelsLongPeriod";

        public const string LogRecordNoiseFloorLevelsUponTrigger = "LogRecordNoiseFloorLevelsUponTrigger";

        public const string LogRecordEnvelopeDynamicsShortPeriod = "LogRecordEnvelopeDynamicsShortPeriod";

        public const string LogRecordEnvelopeDynamicsLongPeriod = "LogRecordEnvelopeDynamicsLongPeriod";

        public const string LogRecordEnvelopeDynamicsUponTrigger = "LogRecordEnvelopeDynamicsUponTrigger";

        public const string LogRecordAdjustmentsShortPeriod = "LogRecordAdjustmentsShortPeriod";

        public const string LogRecordAdjustmentsLongPeriod = "LogRecordAdjustmentsLongPeriod";

        public const string LogRecordImuShortPeriod = "LogRecordImuShortPeriod";

        public const string LogRecordImuLongPeriod = "LogRecordImuLongPeriod";

        public const string LogRecordImuUponTrigger = "LogRecordImuUponTrigger";

        public const string LogRecordTinnitusShortPeriod = "LogRecordTinnitusShortPeriod";

        public const string LogRecordTinnitusLongPeriod = "LogRecordTinnitusLongPeriod";

        public const string LogRecordFeedbackCancellerShortPeriod = "LogRecordFeedbackCancellerShortPeriod";

        public const string LogRecordFeedbackCancellerLongPeriod = "LogRecordFeedbackCancellerLongPeriod";

        public const string LogRecordFeedbackCancellerUponTrigger = "LogRecordFeedbackCancellerUponTrigger";

        public const string LogRecordNoiseReductionShortPeriod = "LogRecordNoiseReductionShortPeriod";

        public const string LogRecordNoiseReductionLongPeriod = "LogRecordNoiseReductionLongPeriod";

        public const string LogRecordNoiseReductionUponTrigger = "LogRecordNoiseReductionUponTrigger";

        public const string LogRecordMultiChannelExpansionAndCompressionOutputLimitingGainShortPeriod = "LogRecordMultiChannelExpansionAndCompressionOutputLimitingGainShortPeriod";

        public const string LogRecordMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod = "LogRecordMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod";

        public const string LogRecordMultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger = "LogRecordMultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger";

        public const string LogRecordBatteryVoltageShortPeriod = "LogRecordBatteryVoltageShortPeriod";

        public const string LogRecordBatteryVoltageLongPeriod = "LogRecordBatteryVoltageLongPeriod";

        public const string LogRecordAdaptiveTuningUponTrigger = "LogRecordAdaptiveTuningUponTrigger";

        public const string LogRecordInputLevelsLongPeriod = "LogRecordInputLevelsLongPeriod";

        public const string LogRecordInputLevelsUponTrigger = "LogRecordInputLevelsUponTrigger";

        public const string LogRecordAdaptiveTuningAccumulatedShortPeriod = "LogRecordAdaptiveTuningAccumulatedShortPeriod";

        public const string LogRecordAdaptiveTuningAccumulatedLongPeriod = "LogRecordAdaptiveTuningAccumulatedLongPeriod";

        public const string LogRecordOwnVoiceDetectionShortPeriod = "LogRecordOwnVoiceDetectionShortPeriod";

        public const string LogRecordOwnVoiceDetectionLongPeriod = "LogRecordOwnVoiceDetectionLongPeriod";

        public const string LogRecordSystemShortPeriod = "LogRecordSystemShortPeriod";

        public const string LogRecordSystemLongPeriod = "LogRecordSystemLongPeriod";

        public const string MultimodalDataLog = "MultimodalDataLog";

        public const string BlePowerOffLocalUiFeatureMap = "BlePowerOffLocalUiFeatureMap";

        public const string BlePowerOffWiCrosTxUiFeatureMap = "BlePowerOffWiCrosTxUiFeatureMap";

        public const string IndicatorPowerOffRadio = "IndicatorPowerOffRadio";

        public const string BleRfTestLog = "BleRfTestLog";

        public const string SmartReminders = "SmartReminders";

        public const string IndicatorPhoneLeftBehindAlert = "IndicatorPhoneLeftBehindAlert";

        public const string IndicatorIsoStreamingVcDefault = "IndicatorIsoStreamingVcDefault";

        public const string StreamingBroadcast = "StreamingBroadcast";

        public const string StreamingHearingAidUnicastClient = "StreamingHearingAidUnicastClient";

        public const string IndicatorIsoStreamingVcMinimum = "IndicatorIsoStreamingVcMinimum";

        public const string IndicatorIsoStreamingVcUp = "IndicatorIsoStreamingVcUp";

        public const string IndicatorIsoStreamingVcDown = "IndicatorIsoStreamingVcDown";

        public const string IndicatorIsoStreamingVcMaximum = "IndicatorIsoStreamingVcMaximum";

        public const string IndicatorCallWaiting = "IndicatorCallWaiting";

        public const string IndicatorLeAudioStreamingVcDefault = "IndicatorLeAudioStreamingVcDefault";

        public const string IndicatorLeAudioStreamingVcMaximum = "IndicatorLeAudioStreamingVcMaximum";

        public const string IndicatorLeAudioStreamingVcMinimum = "IndicatorLeAudioStreamingVcMinimum";

        public const string IndicatorLeAudioStreamingVcUp = "IndicatorLeAudioStreamingVcUp";

        public const string IndicatorLeAudioStreamingVcDown = "IndicatorLeAudioStreamingVcDown";

        public const string StreamingUnicastPhoneCall = "StreamingUnicastPhoneCall";

        public const string StreamingUnicastNonPhoneCall = "StreamingUnicastNonPhoneCall";

        public const string LeAudioPhoneCallLocalUiFeatureMap = "LeAudioPhoneCallLocalUiFeatureMap";

        public const string LeAudioPhoneCallWiCrosTxUiFeatureMap = "LeAudioPhoneCallWiCrosTxUiFeatureMap";

        public const string LeAudioPhoneCallRingLocalUiFeatureMap = "LeAudioPhoneCallRingLocalUiFeatureMap";

        public const string LeAudioPhoneCallRingWiCrosTxUiFeatureMap = "LeAudioPhoneCallRingWiCrosTxUiFeatureMap";

        public const string LeAudioStreamingLocalUiFeatureMap = "LeAudioStreamingLocalUiFeatureMap";

        public const string LeAudioStreamingWiCrosTxUiFeatureMap = "LeAudioStreamingWiCrosTxUiFeatureMap";

        public const string StreamingMicUpstream = "StreamingMicUpstream";

        public const string Power = "Power";

        public const string Proximity = "Proximity";

        /// <summary>
        /// BleBond keys cover 0 to 14 with no gaps. Keys 2 to 14 are declared here, and 0 and 1
        /// come further down; BleBondOtherHa is a separate key with no number. Because this series
        /// starts at 0, an index maps to it without the plus-one shift that FromPresetIndex
        /// applies.
        /// </summary>
        public const string BleBond2 = "BleBond2";

        public const string BleBond3 = "BleBond3";

        public const string BleBond4 = "BleBond4";

        public const string BleBond5 = "BleBond5";

        public const string BleBond6 = "BleBond6";

        public const string BleBond7 = "BleBond7";

        public const string BleBond8 = "BleBond8";

        public const string BleBond9 = "BleBond9";

        public const string BleBond10 = "BleBond10";

        public const string BleBond11 = "BleBond11";

        public const string BleBond12 = "BleBond12";

        public const string BleBond13 = "BleBond13";

        public const string BleBond14 = "BleBond14";

        /// <summary>
        /// The intent keys cross Music, Comfort or Speech with LowLevel, HighLevel,
        /// TransportationNoise or WindNoise, each in a plain and an Enhanced form. That makes 24
        /// keys, all present, but scattered through the rest of the class in no fixed order.
        /// </summary>
        public const string AdaptiveTuningMusicIntentLowLevelEnhanced = "AdaptiveTuningMusicIntentLowLevelEnhanced";

        public const string AdaptiveTuningComfortIntentHighLevel = "AdaptiveTuningComfortIntentHighLevel";

        public const string AdaptiveTuningComfortIntentLowLevel = "AdaptiveTuningComfortIntentLowLevel";

        public const string AdaptiveTuningComfortIntentTransportationNoise = "AdaptiveTuningComfortIntentTransportationNoise";

        public const string AdaptiveTuningComfortIntentWindNoise = "AdaptiveTuningComfortIntentWindNoise";

        public const string AdaptiveTuningSpeechIntentHighLevel = "AdaptiveTuningSpeechIntentHighLevel";

        public const string AdaptiveTuningSpeechIntentLowLevelEnhanced = "AdaptiveTuningSpeechIntentLowLevelEnhanced";

        public const string AdaptiveTuningSpeechIntentTransportationNoise = "AdaptiveTuningSpeechIntentTransportationNoise";

        public const string AdaptiveTuningSpeechIntentWindNoise = "AdaptiveTuningSpeechIntentWindNoise";

        public const string BleBond0 = "BleBond0";

        public const string BleBond1 = "BleBond1";

        public const string StreamingAshaNonPhoneCall = "StreamingAshaNonPhoneCall";

        public const string BleGoogleFastPair = "BleGoogleFastPair";

        public const string SleepMonitor = "SleepMonitor";

        public const string LeftSleepMonitorPosture = "LeftSleepMonitorPosture";

        public const string RightSleepMonitorPosture = "RightSleepMonitorPosture";

        public const string StreamingAshaPhoneCall = "StreamingAshaPhoneCall";

        public const string AdaptiveTuningMusicIntentLowLevel = "AdaptiveTuningMusicIntentLowLevel";

        public const string BleBondOtherHa = "BleBondOtherHa";

        public const string AdaptiveTuningMusicIntentTransportationNoiseEnhanced = "AdaptiveTuningMusicIntentTransportationNoiseEnhanced";

        public const string AdaptiveTuningMusicIntentWindNoise = "AdaptiveTuningMusicIntentWindNoise";

        public const string AdaptiveTuningMusicIntentWindNoiseEnhanced = "AdaptiveTuningMusicIntentWindNoiseEnhanced";

        public const string AdaptiveTuningSpeechIntentHighLevelEnhanced = "AdaptiveTuningSpeechIntentHighLevelEnhanced";

        public const string StreamingAppleLeaNonPhoneCall = "StreamingAppleLeaNonPhoneCall";

        public const string UserControlDisabledLocalUiFeatureMap = "UserControlDisabledLocalUiFeatureMap";

        public const string UserControlDisabledWiCrosTxUiFeatureMap = "UserControlDisabledWiCrosTxUiFeatureMap";

        public const string AdaptiveTuningComfortIntentLowLevelEnhanced = "AdaptiveTuningComfortIntentLowLevelEnhanced";

        public const string AdaptiveTuningComfortIntentHighLevelEnhanced = "AdaptiveTuningComfortIntentHighLevelEnhanced";

        public const string AdaptiveTuningComfortIntentTransportationNoiseEnhanced = "AdaptiveTuningComfortIntentTransportationNoiseEnhanced";

        public const string AdaptiveTuningComfortIntentWindNoiseEnhanced = "AdaptiveTuningComfortIntentWindNoiseEnhanced";

        public const string AdaptiveTuningMusicIntentHighLevel = "AdaptiveTuningMusicIntentHighLevel";

        public const string AdaptiveTuningMusicIntentHighLevelEnhanced = "AdaptiveTuningMusicIntentHighLevelEnhanced";

        public const string AdaptiveTuningMusicIntentTransportationNoise = "AdaptiveTuningMusicIntentTransportationNoise";

        public const string AdaptiveTuningSpeechIntentLowLevel = "AdaptiveTuningSpeechIntentLowLevel";

        public const string AdaptiveTuningSpeechIntentTransportationNoiseEnhanced = "AdaptiveTuningSpeechIntentTransportationNoiseEnhanced";

        public const string AdaptiveTuningSpeechIntentWindNoiseEnhanced = "AdaptiveTuningSpeechIntentWindNoiseEnhanced";

        /// <summary>
        /// Adds one to the zero-based index and appends the result to Memory. Index 0 gives Memory1
        /// and index 4 gives Memory5, matching the constants above, while 5 gives Memory6 and -1
        /// gives Memory0, which match no constant here. FormattableString.Invariant formats the
        /// number with the invariant culture, so the digits do not depend on the current thread
        /// culture.
        /// </summary>
        public static string FromPresetIndex(int presetIndex) => FormattableString.Invariant($"Memory{(presetIndex + 1)}");
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ElementValueIsOutOfRangeEventArgs : EventArgs
    {
        /// <summary>
        /// Names the element the report concerns; the constructor stores it without any check.
        /// </summary>
        public ElementKey ElementKey { get; }

        /// <summary>
        /// Holds the flag exactly as the caller passed it; nothing in this class ties it to the
        /// other values.
        /// </summary>
        public bool IsSetOperation { get; }

        /// <summary>
        /// Value, MinValue and MaxValue are typed object? so one event type can report elements of
        /// any value type. Value types arrive boxed, so a handler must cast them to the element's
        /// real type before comparing, and any of the three may be null.
        /// </summary>
        public object? Value { get; }

        public object? MinValue { get; }

        public object? MaxValue { get; }

        /// <summary>
        /// Stores each argument as given, with no null check and no comparison of the value against
        /// the bounds. Whoever raises the event is the one who decides that the value is out of
        /// range.
        /// </summary>
        public ElementValueIsOutOfRangeEventArgs(ElementKey elementKey, bool isSetOperation, object? value, object? minValue, object? maxValue)
        {
            ElementKey = elementKey;
            IsSetOperation = isSetOperation;
            Value = value;
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    /// <summary>
    /// Bundles the inputs for creating value translators so they travel as one object. All three
    /// properties are get-only and are set once in the constructor.
    /// </summary>
    public class InstrumentValueTranslatorCreationContext
    {
        /// <summary>
        /// The constructor always assigns this, either to the supplied logger or to the fallback
        /// built from Logger.Common().
        /// </summary>
        public ICategorizedLogger CategorizedLogger { get; }

        public ICustomTranslatorDiscoveryContext CustomTranslatorContext { get; }

        public IParameterRenamingTranslatorDiscoveryContext RenamingTranslatorContext { get; }

        /// <summary>
        /// Only the logger is optional. The two discovery contexts are required parameters, but
        /// they are stored without null checks.
        /// </summary>
        public InstrumentValueTranslatorCreationContext(ICustomTranslatorDiscoveryContext customTranslatorContext, IParameterRenamingTranslatorDiscoveryContext renamingTranslatorContext, ICategorizedLogger? logger = null)
        {
            CustomTranslatorContext = customTranslatorContext;
            RenamingTranslatorContext = renamingTranslatorContext;

            // The null-coalescing operator evaluates its right side only when logger is null, so
            // Logger.Common() is not called when a logger is supplied. The cast to Logger throws
            // InvalidCastException if Logger.Common() returns an object of another type.
            // BindCategory receives this after both context properties are assigned, while
            // CategorizedLogger itself is still unset at that moment.
            CategorizedLogger = logger ?? ((Logger)Logger.Common()).BindCategory(this);
        }
    }
}
