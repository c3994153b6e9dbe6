/*
 * Builds a digital parameter access object whose values are kept in a per-device cache file on
 * writable storage. Create wires up the range-reading buffer manager, projection provider,
 * expression evaluator and a persistent cache factory, then returns one DigitalParameterAccess
 * that owns them. The device side is resolved first, from an override or over the wireless
 * connection, because the cache file name depends on it. IsParameterCacheable is handed to the
 * cache factory as a predicate and decides, per parameter identifier, whether its value goes into
 * the file. All construction settings are stored once in readonly fields and reused by every
 * Create call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Parameters.BufferManagement;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Parameters.ParameterExpressions;
using PRINOZO.FCP.Parameters.ParameterProjection;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.CalteVo.Parameters
{
	/// <summary>
	/// Factory that adds file-backed caching to digital parameter access; one instance can serve
	/// several Create calls, each opening its own cache file handle for the side it resolves.
	/// </summary>
	public class PersistentlyCachedParameterAccessFactory : IParameterAccessFactory
	{
		/// <summary>
		/// Provides the directory into which cache files are written; it is queried on every Create
		/// call.
		/// </summary>
		private readonly IWritableDataPath _writableDataPath;
		/// <summary>
		/// Parameter identifiers handed unchanged to the persistent cache factory as its
		/// invalidation timestamps; the convenience constructors supply three MDA_ timestamp names.
		/// </summary>
		private readonly IEnumerable<ParameterIdentifier> _cacheInvalidationTimestamps;
		/// <summary>
		/// Handed unchanged to the persistent cache factory alongside the invalidation timestamps.
		/// </summary>
		private readonly ParameterIdentifier _applicationTimestamp;
		/// <summary>
		/// When set, this side is used without reading anything from the device, and it also picks
		/// the default cache file name.
		/// </summary>
		private readonly Side? _sideOverride;
		/// <summary>
		/// When set, this replaces the side-based file name but is still placed under the writable
		/// data path.
		/// </summary>
		private readonly string? _cacheNameOverride;

		/// <summary>
		/// Exact, case-sensitive names of global (non-preset) parameters that may be cached;
		/// IsParameterCacheable consults it only after the prefix and preset checks have not
		/// already decided.
		/// </summary>
		private readonly HashSet<string> _cacheableGlobalParameters = new HashSet<string>
		{
			"AADPlusEnable",
			"AdaptBeam_GammaStep_Down",
			"AdaptBeam_GammaStep_Up",
			"AdaptBeam_SwitchingThreshold_Stg1to2",
			"AdaptBeam_SwitchingThreshold_Stg2to1",
			"AdaptBeam_SwitchingThreshold_Stg2to3",
			"AdaptBeam_SwitchingThreshold_Stg3to2",
			"ADCEnable",
			"ADCInputSource",
			"ADCMute",
			"ADP_BNR_AHL_MaxAttnAboveTk",
			"ADP_BNR_AHL_SlopeAboveTk",
			"ADP_BNR_GainRuleMaxAttendB",
			"ADP_BNR_GainTaylorSlope",
			"ADP_BNR_SNROffsetdB",
			"ADP_MNR_AHL_MaxAttnAboveTk",
			"ADP_MNR_AHL_SlopeAboveTk",
			"ADP_MNR_GainRuleMaxAttendB",
			"ADP_MNR_GainTaylorSlope",
			"ADP_MNR_SNROffsetdB",
			"AECMusicCR3",
			"AECMusicER",
			"AECMusicGTK1",
			"AECMusicGTK2",
			"AECMusicGTK3",
			"AECMusicTK1",
			"AECMusicTK2",
			"AECMusicTK3",
			"AidStyle",
			"AidType",
			"AlertCategoryEnable",
			"AlertCategoryImportantEnable",
			"AlertCategoryIndicatorIndex",
			"AlertCategorySilentEnable",
			"AutoAcclimatizationEnable",
			"AutoAcclimatizationFlagsVectorStep1",
			"AutoAcclimatizationFlagsVectorStep2",
			"AutoAcclimatizationFlagsVectorStep3",
			"AutoAcclimatizationFlagsVectorStep4",
			"AutoAcclimatizationFlagsVectorStep5",
			"AutoAcclimatizationFlagsVectorStep6",
			"AutoAcclimatizationPause",
			"AutoAcclimatizationStepResolution",
			"AutoDirectTransitionTimeConstant",
			"AutoOff_Timer",
			"AutoSleep_Enabled",
			"AutoWake_Enabled",
			"BalanceControlPosition",
			"BalanceControlStepSize",
			"BalanceControlTable",
			"BalanceControlTableMaxIndex",
			"BalanceControlTableMinIndex",
			"BF_BetaAdaptationEnable",
			"BF_OmniChannels",
			"BF_StaticMode",
			"BNR_AHL_MaxAttnAboveTk",
			"BNR_AHL_MaxAttnBelowTk",
			"BNR_AHL_SlopeAboveTk",
			"BNR_AHL_SlopeBelowTk",
			"BNR_GainRuleMaxAttendB",
			"BNR_GainTaylorSlope",
			"BNR_MaxLateralAttenuation",
			"BNR_PowerDifferencePenalizationCoeff",
			"BNR_SNROffsetdB",
			"CR3",
			"DAIMode",
			"DataLogEnable",
			"Device_Name",
			"DHFRevision",
			"DirGainLimit",
			"Double_Tap_Enabled",
			"DtmfEnableFlag",
			"DTMFEnableInFittingSession",
			"DtmfLockFlag",
			"DtmfLockMapping",
			"DtmfMemDecrMapping",
			"DtmfMemIncrMapping",
			"DtmfMuteMapping",
			"DTMFRemoteControlEnableFlag",
			"DtmfRemoteProgInitFirstKeyIndex",
			"DtmfRemoteProgInitSecondKeyIndex",
			"DTMFRemoteProgrammingEnable",
			"DtmfTTDecrMapping",
			"DtmfTTIncrMapping",
			"DtmfVolDecrMapping",
			"DtmfVolIncrMapping",
			"DtmfWirelessToggleKeyIndex",
			"E2E_AD_Enable",
			"E2E_AEC_MusicAdaptEnable",
			"E2E_DD_ODD_FrontRearThreshold",
			"E2E_EDA_AttenuationThreshold",
			"E2E_EDA_MachNoiseAdaptEnable",
			"E2E_EDA_WindNoiseAdaptEnable",
			"Emergency_Msg_Confirm_TimeOut",
			"EnvAdaptationEnabledFlag",
			"EnvAdaptIntoWindClassCount",
			"EnvAdaptMachineClassCount",
			"EnvAdaptMachineClassCountInMusic",
			"EnvAdaptMachNoiseEnabledFlag",
			"EnvAdaptMachNoiseGainReduction",
			"EnvAdaptMusicClassCount",
			"EnvAdaptMusicEnabledFlag",
			"EnvAdaptNoiseClassCount",
			"EnvAdaptNoiseClassCountInMusic",
			"EnvAdaptOutofWindClassCount",
			"EnvAdaptQueitClassCount",
			"EnvAdaptQueitClassCountInMusic",
			"EnvAdaptSpeechClassCount",
			"EnvAdaptSpeechClassCountInMusic",
			"EnvAdaptSpeechNoiseClassCount",
			"EnvAdaptSpeechNoiseClassCountInMusic",
			"EnvAdaptWindNoiseEnabledFlag",
			"EnvAdaptWindNoiseGainReduction",
			"EnvDetDirWindNoiseHighThreshold",
			"EnvDetDirWindNoiseLowThreshhold",
			"EnvDetectionEnabledFlag",
			"EnvDetMachNoiseAttackTC",
			"EnvDetMachNoisePriorProbability",
			"EnvDetMachNoiseReleaseTC",
			"EnvDetMusicPriorProbability",
			"EnvDetNoisePriorProbability",
			"EnvDetOmniWindNoiseAttackTC",
			"EnvDetOmniWindNoiseReleaseTC",
			"EnvDetOverallPowerTC",
			"EnvDetOverallPowerTCCap",
			"EnvDetPriorProbabilitySelection",
			"EnvDetProbFrames",
			"EnvDetSpeechNoisePriorProbability",
			"EnvDetWindNoisePriorProbability",
			"ER",
			"Fall_Detection_Enable",
			"Fall_Detection_Sensitivity",
			"Fall_Distance_Threshold",
			"Fall_SVtot_Imp_LowerThreshold",
			"fallDetectionSetPara1",
			"fallDetectionSetPara2",
			"fallPhaseEndVelThred",
			"FBCInitAttempted",
			"FBCInitializationComplete",
			"FBCInitSecondAttempt",
			"TalnoMexStimulusDurationInBlock",
			"TALNOMEXStimulusScalar",
			"FBCMSGDirOff",
			"FBCMSGDirOn",
			"FBCMSGOmniOff",
			"FBCMSGOmniOn",
			"FBCNLMSAdaptation1000Hz",
			"FBCNLMSAdaptation1000HzAECMusic",
			"FBCNLMSAdaptation1500Hz",
			"FBCNLMSAdaptation1500HzAECMusic",
			"FBCNLMSAdaptation2000Hz",
			"FBCNLMSAdaptation2000HzAECMusic",
			"FBCNLMSAdaptation2500Hz",
			"FBCNLMSAdaptation2500HzAECMusic",
			"FBCNLMSAdaptation3000Hz",
			"FBCNLMSAdaptation3000HzAECMusic",
			"FBCNLMSAdaptationAbove3250Hz",
			"FBCNLMSAdaptationAbove3250HzAECMusic",
			"FBCOPMAdaptationRate",
			"FBCOPMAdaptationRateAECMusic",
			"FBCOPMARModeAdjustThresh",
			"FBCOPMARModeFineTune",
			"FBCOPMARPlusEnable",
			"FBCOPMARQuietThresh",
			"FBCOPMArtifactReduction",
			"FBCOutputPhaseModEnable",
			"FBCUserGainTestModeEnable",
			"FeedbackCancellerAdaptationEnable",
			"FeedbackCancellerEnable",
			"FitType",
			"FOGShaping",
			"FTEnableBit",
			"FTKneeFrequency",
			"FTLevelThreshold",
			"FTSplittingFilterGains",
			"FTWarpGain",
			"FTWarpingRatio",
			"GTK1",
			"GTK2",
			"GTK3",
			"HA_ID",
			"Hearing_Aid_Side",
			"impSVTThredLower",
			"impSVTThredLowerUpRight",
			"IndicatorAddress",
			"IndicatorID",
			"IndicatorLength",
			"LevelDependentIndicatorEnable",
			"Manual_Emergency_Enable",
			"MemoryEnable",
			"MemoryInWirelessBitmaskEnable",
			"MNR_AHL_MaxAttnAboveTk",
			"MNR_AHL_MaxAttnBelowTk",
			"MNR_AHL_SlopeAboveTk",
			"MNR_AHL_SlopeBelowTk",
			"MNR_GainRuleMaxAttendB",
			"MNR_GainTaylorSlope",
			"MNR_SNROffsetdB",
			"MusicMECOEnable",
			"NC_BNR_AHL_MaxAttnAboveTk",
			"NC_BNR_AHL_SlopeAboveTk",
			"NC_BNR_GainRuleMaxAttendB",
			"NC_BNR_GainTaylorSlope",
			"NC_BNR_SNROffsetdB",
			"NC_MNR_AHL_MaxAttnAboveTk",
			"NC_MNR_AHL_SlopeAboveTk",
			"NC_MNR_GainRuleMaxAttendB",
			"NC_MNR_GainTaylorSlope",
			"NC_MNR_SNROffsetdB",
			"Nfmi_Id",
			"Nfmi_PairedDeviceId",
			"NR_AHL_TkBase",
			"NR_AHL_TkOffset",
			"NR_AHL_TkSlope",
			"NR_LowLevelCutOffBand",
			"NR_MaxAttenuation",
			"NR_MinAttenuation",
			"NR_Mode",
			"NumberOfMECOChannels",
			"NumberOfMemories",
			"OCLLevelAttackTC",
			"OCLLevelReleaseTC",
			"OCLThreshold",
			"OROCLEnable",
			"Other_HA_ID",
			"PowerOnDelay",
			"ProductionGainAdjust",
			"RemoteControlPushButton_LongPress_FeatureID",
			"RemoteControlPushButton_ShortPress_FeatureID",
			"SelfCheck_MobileDiag_Enable",
			"SelfCheckBaseline1stOmniMicThresh",
			"SelfCheckBaseline2ndOmniMicThresh",
			"SelfCheckEnable",
			"SelfCheckStimulusLevel",
			"SelfCheckTimed1stOmniMicThresh",
			"SelfCheckTimed2ndOmniMicThresh",
			"Side",
			"SpeechMECGainCompressionAttackTC",
			"SpeechMECGainCompressionReleaseTC",
			"SpeechMECGainExpansionTC",
			"SpeechSetIdentifier",
			"StreamingLEAVolumeControlDefaultndex",
			"StreamingLEAVolumeControlMaxIndex",
			"StreamingLEAVolumeControlMinIndex",
			"Strm_MicAdjustment",
			"Strm_MicFrequencyShaping",
			"StrmE2EPhoneMicAttn",
			"StrmE2EPhoneStreamingMode",
			"StrmE2EXStreamingMicMode",
			"StrmE2EXStreamingMode",
			"StrmTVVolumeControlPosition",
			"Tap_Threshold",
			"TCL_FENGEnable",
			"TCL_GainLimit",
			"TCL_MicAttenuationLevel",
			"TDOCLGainReleaseTC",
			"TDOCLTK",
			"TelecoilEnable",
			"TelecoilNoiseConcealment_Enable",
			"TinnitusDefaultLevelIndex",
			"TinnitusTherapyEnable",
			"TinnitusTherapyFluctuationCarrierLevel",
			"TinnitusTherapyFluctuationControlEnable",
			"TinnitusTherapyMinEnvelopeLevel",
			"TinnitusTherapyPowerFluctuation",
			"TinnitusTherapySubBandShaping",
			"TinnitusVolumeControlTableMaxIndex",
			"TinnitusVolumeControlTableMinIndex",
			"TinnitusVolumeStepSize",
			"TK1",
			"TK2",
			"TK3",
			"TNRAttenMax",
			"TNREnable",
			"TNRFdmalLimitHigh",
			"TNRFdmalLimitLow",
			"TNRGainFallRate",
			"TNRGainGate",
			"TNRGainRiseRate",
			"TNRGainTargetShift",
			"TNRHpfA1",
			"TNRHpfB0",
			"TNRIreFallRate",
			"TNRIreOffset",
			"TNRIreRiseRate",
			"TNRIreScale",
			"TNRThresholdEnvelopeAttack",
			"TNRThresholdEnvelopeRelease",
			"TNRThresholdEnvelopeShift",
			"TNRTransientDetectorMax",
			"TNRTransientDetectorMin",
			"ToneChannelIndex",
			"ToneEnvelopeIndex",
			"ToneFrequency",
			"ToneLevelOffset",
			"ToneStartTime",
			"TVCCNMSNROffset",
			"UI_AnalogRotarySwitch_FeatureIDRotate",
			"UI_ATRMemoryIndex",
			"UI_DigitalRotarySwitch1_FeatureIDRotate",
			"UI_DigitalRotarySwitch2_FeatureIDRotate",
			"UI_DRSEventDelay",
			"UI_ExtendedPressThreshold",
			"UI_GMR_FeatureIDExtendedGMR",
			"UI_GMR_FeatureIDGMRActive",
			"UI_GMR_FeatureIDGMRInactive",
			"UI_GMRDelayTimeout",
			"UI_Pushbutton1_FeatureIDExtendedPress",
			"UI_Pushbutton1_FeatureIDExtendedPressHold",
			"UI_Pushbutton1_FeatureIDExtendedPressRelease",
			"UI_Pushbutton1_FeatureIDShortPressRelease",
			"UI_Pushbutton2_FeatureIDExtendedPress",
			"UI_Pushbutton2_FeatureIDExtendedPressHold",
			"UI_Pushbutton2_FeatureIDExtendedPressRelease",
			"UI_Pushbutton2_FeatureIDShortPressRelease",
			"UI_Pushbutton3_FeatureIDExtendedPress",
			"UI_Pushbutton3_FeatureIDExtendedPressHold",
			"UI_Pushbutton3_FeatureIDExtendedPressRelease",
			"UI_Pushbutton3_FeatureIDShortPressRelease",
			"UI_ShortPressThreshold",
			"UI_Tap_FeatureIDDoubleTap",
			"UI_TxAnalogRotarySwitch_FeatureIDRotate",
			"UI_TxDigitalRotarySwitch1_FeatureIDRotate",
			"UI_TxDigitalRotarySwitch2_FeatureIDRotate",
			"UI_TxGMR_FeatureIDExtendedGMR",
			"UI_TxGMR_FeatureIDGMRActive",
			"UI_TxGMR_FeatureIDGMRInactive",
			"UI_TxPushbutton1_FeatureIDExtendedPress",
			"UI_TxPushbutton1_FeatureIDExtendedPressHold",
			"UI_TxPushbutton1_FeatureIDExtendedPressRelease",
			"UI_TxPushbutton1_FeatureIDShortPressRelease",
			"UI_TxPushbutton2_FeatureIDExtendedPress",
			"UI_TxPushbutton2_FeatureIDExtendedPressHold",
			"UI_TxPushbutton2_FeatureIDExtendedPressRelease",
			"UI_TxPushbutton2_FeatureIDShortPressRelease",
			"UI_TxPushbutton3_FeatureIDExtendedPress",
			"UI_TxPushbutton3_FeatureIDExtendedPressHold",
			"UI_TxPushbutton3_FeatureIDExtendedPressRelease",
			"UI_TxPushbutton3_FeatureIDShortPressRelease",
			"UI_TxTap_FeatureIDDoubleTap",
			"VC_ChnlMaxAppliedVolumeLevel",
			"VC_MasterVolumeStepSize",
			"VC_VolumeResetEnable",
			"VolumeControlPosition",
			"VolumeControlTable",
			"VolumeControlTableMaxIndex",
			"VolumeControlTableMinIndex",
			"VolumeControlTableSet",
			"WidebandOCLPlusEnable"
		};

		/// <summary>
		/// Uses the default MDA_ timestamp set with no side or name override; a call with only the
		/// data path binds here rather than to the next constructor, because C# prefers the
		/// overload that needs no defaulted optional arguments.
		/// </summary>
		public PersistentlyCachedParameterAccessFactory(IWritableDataPath writableDataPath)
			: this(writableDataPath, new ParameterIdentifier[] {
					"MDA_FittingTimeUnsafe",
					"MDA_BrandTimeUnsafe",
					"MDA_MobileModificationTimeUnsafe"
				}, "MDA_MobileModificationTime", null, null)
		{
		}

		/// <summary>
		/// Same default timestamp set as the constructor above, but lets the caller fix the side,
		/// the cache file name, or both.
		/// </summary>
		public PersistentlyCachedParameterAccessFactory(IWritableDataPath writableDataPath, Side? sideOverride = null, string? cacheNameOverride = null)
			: this(writableDataPath, new ParameterIdentifier[] {
					"MDA_FittingTimeUnsafe",
					"MDA_BrandTimeUnsafe",
					"MDA_MobileModificationTimeUnsafe"
				}, "MDA_MobileModificationTime", sideOverride, cacheNameOverride)
		{
		}

		/// <summary>
		/// Only the data path and the timestamp list are null-checked; a null side override means
		/// the side is read from the device in Create, and a null name override means the
		/// side-based file name is used.
		/// </summary>
		public PersistentlyCachedParameterAccessFactory(IWritableDataPath writableDataPath, IEnumerable<ParameterIdentifier> cacheInvalidationTimestamps, ParameterIdentifier applicationTimestamp, Side? sideOverride, string? cacheNameOverride = null)
		{
			_writableDataPath = writableDataPath.ThrowIfNull(nameof(writableDataPath));
			_cacheInvalidationTimestamps = cacheInvalidationTimestamps.ThrowIfNull(nameof(cacheInvalidationTimestamps));
			_applicationTimestamp = applicationTimestamp;
			_sideOverride = sideOverride;
			_cacheNameOverride = cacheNameOverride;
		}

		/// <summary>
		/// Order matters here: the side must be known before the file name, the file before the
		/// cache factory, and the access object before its custom translations and default
		/// quantizer, which both refer back to it.
		/// </summary>
		public IDigitalParameterAccessAndConfiguration Create(IProtocol protocol, IParameterMap parameterMap, IParameterDefinitionStorage definitionStorage, IDigitalParameterAccessConfiguration configuration, FirmwareConfigurationVersion firmwareConfigurationVersion, IDigitalParameterValuesQuantizer? quantizer = null, Logger? logger = null)
		{
			protocol.ThrowIfNull(nameof(protocol));
			parameterMap.ThrowIfNull(nameof(parameterMap));
			configuration.ThrowIfNull(nameof(configuration));
			definitionStorage.ThrowIfNull(nameof(definitionStorage));

			// Falls back to the common logger, so every component below logs under the same
			// "DigitalParameterAccess" category.
			logger ??= Logger.Common();
			var parameterAccessLogger = logger.BindCategory("DigitalParameterAccess");

			var parameterExpressionEvaluator = new ParameterExpressionEvaluator(parameterMap);

			// This single buffer manager is shared by the projection provider, the access object
			// and the custom translations, so all of them read through the same buffers.
			var rangeReadingBufferManager = new RangeReadingBufferManager(definitionStorage, protocol, parameterAccessLogger);

			var parameterProjectionProvider = new ParameterProjectionProvider(rangeReadingBufferManager, parameterMap);

			// This component may be absent for non-wireless connections; GetSideAsync then throws
			// unless a side override exists.
			var wirelessDeviceConnection = protocol.GetComponent<IBleDeviceConnection>();
			var sideTask = GetSideAsync(wirelessDeviceConnection, parameterAccessLogger);

			// Blocks the caller until the side is known. This still happens when a cache name
			// override is set, so a name override alone does not avoid the wireless side read or
			// its NotSupportedException.
			Side side = sideTask.AwaitSynchronously();
			string cacheFileName;
			if (_cacheNameOverride is not null)
			{
				// Example: an override of "custom.gpb" yields that file inside the writable data
				// path, and the resolved side plays no part in the name.
				cacheFileName = Path.Combine(_writableDataPath.GetWritableDataPath(), _cacheNameOverride);
			}
			else
			{
				// One cache file per ear, for example "PRINOZO.FittingStateCache.Left.gpb" when the
				// side reads as Left, so the two aids of a pair never share cached values.
				cacheFileName = Path.Combine(_writableDataPath.GetWritableDataPath(), $"PRINOZO.FittingStateCache.{side.ToString()}.gpb");
			}

			// Serializes with the common GPB strategy; the file name comes from the branch above.
			var cacheFileStream = new ParameterCacheFile(cacheFileName, GpbSerializationStrategy.Common, parameterAccessLogger);

			// IsParameterCacheable is passed as a delegate, so whitelist and prefix rules are
			// applied by the cache factory for each parameter it handles.
			var persistentParameterCacheFactory = new PersistentParameterCacheFactory(cacheFileStream, _cacheInvalidationTimestamps, _applicationTimestamp, IsParameterCacheable, parameterAccessLogger);

			var parameterAccess = new DigitalParameterAccess(configuration, parameterMap, parameterExpressionEvaluator, rangeReadingBufferManager, parameterProjectionProvider, definitionStorage, parameterAccessLogger, persistentParameterCacheFactory);

			// Assigned after construction because building the translations needs the
			// parameterAccess instance itself.
			parameterAccess.CustomTranslations = DigitalParameterAccess.CreateCustomTranslations(protocol, parameterAccessLogger, parameterAccess, rangeReadingBufferManager, configuration.ValueTranslatorFactory, firmwareConfigurationVersion);

			// A supplied quantizer is used as is; otherwise the default one reads current values
			// back through this same access object via the lambda, which captures parameterAccess.
			parameterAccess.Quantizer = quantizer ?? new DigitalParameterValuesQuantizer(parameterMap, parameterAccess.CustomTranslations, definitionStorage, parameterIds =>
			{
				return parameterAccess.ReadValues(parameterIds);
			});

			return parameterAccess;
		}

		/// <summary>
		/// Prefers the override and never touches the connection when one is set; otherwise it
		/// reads the side through a GATT characteristic.
		/// </summary>
		private async Task<Side> GetSideAsync(IBleDeviceConnection? wirelessDeviceConnection, ICategorizedLogger logger)
		{
			if (_sideOverride.HasValue)
			{
				return _sideOverride.Value;
			}

			if (wirelessDeviceConnection is null)
			{
				// Raised only when no side override exists and the protocol has no wireless
				// connection component.
				throw new NotSupportedException("Persistent parameter value caching is only supported for wireless aid connections.");
			}

			// ConfigureAwait(false) keeps the continuations off the caller's synchronization
			// context, which matters because Create waits on this task synchronously.
			var sideGattCharacteristic = await wirelessDeviceConnection.GetGattCharacteristicAsync<ISideGattCharacteristic>().ConfigureAwait(false);
			return await sideGattCharacteristic.ReadSideAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Rules are checked in order and the first match wins: the MDA_, EEPROM_Indicator_ and
		/// EEPROM_StrmSettings_ prefixes, then preset scope with a short exclusion list, then the
		/// global whitelist. Example: "DataLogEnable" without a preset reaches the whitelist and is
		/// cached, but with a preset it hits the DataLog exclusion and is not. "MDA_X" with a
		/// preset returns true at the first check before the exclusions are ever seen. All prefix
		/// tests are ordinal, so letter case must match exactly.
		/// </summary>
		private bool IsParameterCacheable(ParameterIdentifier parameter)
		{
			// Cache any mobile diagnostic parameters
			if (parameter.Name.StartsWith("MDA_", System.StringComparison.Ordinal))
			{
				return true;
			}

			// Cache indicator engine parameters
			if (parameter.Name.StartsWith("EEPROM_Indicator_", System.StringComparison.Ordinal))
			{
				return true;
			}

			// Cache streaming settings parameters
			if (parameter.Name.StartsWith("EEPROM_StrmSettings_", System.StringComparison.Ordinal))
			{
				return true;
			}

			// Preset (program/memory) scoped parameters are cached, except for a few
			if (parameter.Preset.HasValue)
			{
				// Excludes any preset name starting with "DataLog" plus three exact names; every
				// other preset-scoped parameter is cacheable.
				if (parameter.Name.StartsWith("DataLog", System.StringComparison.Ordinal)
					|| parameter.Name == "BNR_ActiveTime"
					|| parameter.Name == "Memory_Name"
					|| parameter.Name == "ProgramCategory")
				{
					return false;
				}
				// Reached for any preset parameter not excluded above, whether or not its name
				// appears in the global whitelist.
				return true;
			}

			// Whether or not a global parameter is cached is handled via the static
			// white-list
			return _cacheableGlobalParameters.Contains(parameter.Name);
		}
	}
}
