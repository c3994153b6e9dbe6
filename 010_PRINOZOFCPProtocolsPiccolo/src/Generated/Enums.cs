/*
 * Declares the integer codes used for memory targets, error results, modality and trace object
 * ids, paired-device categories, and sensor and power settings; each enum only maps names to
 * numbers and holds no logic. Members without an explicit value count on from the one before, so
 * inserting or reordering such a member renumbers every later one. Several enums repeat another's
 * numbers (the two strength sets, the modality lists, the two category lists, the two group event
 * codes), so a cast between them keeps the meaning. Others reuse a name with a different number,
 * so a cast between those changes the meaning.
 */
using System;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Memory region ids. The four regions also named in NvmErrorTargetIdsV1 carry the same numbers
	/// there, so a cast between the two keeps the region.
	/// </summary>
	public enum MemoryTargetIdsV1
	{
		EzairoCfxXRam = 0,
		EzairoCfxYRam = 1,
		EzairoCfxPRam = 2,
		EzairoEeprom = 3,
		EzairoFlash = 4,
		EzairoCm3Ram = 5,
		/// <summary>
		/// RadioFlashFirmware below has this same value 6, so Enum.GetName or ToString on 6 may
		/// return either name, and a switch cannot list both as separate case labels.
		/// </summary>
		BleNvm = 6,
		BleRam = 7,
		NfmiNvm = 8,
		/// <summary>
		/// The explicit 10 leaves 9 without a name, so Enum.IsDefined returns false for 9 and a
		/// cast from 9 yields an unnamed value.
		/// </summary>
		RicNvm = 10,
		WearLevel = 11,

		// The radio's firmware flash that the differential DFU (022) names: the BLE radio's nonvolatile memory.
		RadioFlashFirmware = BleNvm,

		// 065: the memory a firmware update reads an NVM write error of
		InstructionMemoryMainImageUpper = 12,
	}

	/// <summary>
	/// No explicit values, so Success is 0 and InvalidModalityIdentifier is 1. Success is therefore
	/// also what an unset field of this type holds.
	/// </summary>
	public enum MmErrorCodes
	{
		Success,
		InvalidModalityIdentifier,
	}

	/// <summary>
	/// Same names and numbers as MnrBnrNoiseReductionStrengthSettings below, but a separate type.
	/// An explicit cast such as (MnrBnrNoiseReductionStrengthSettings)x moves a value across and
	/// keeps its number.
	/// </summary>
	public enum MnrBnrNoiseReductionStrengthSettingDefaultSet
	{
		MnrBnrNoiseReductionStrengthOff = 0,
		/// <summary>
		/// Strength1 to Strength6 take 1 to 6 by counting on from Off, so each value equals its
		/// step number; e.g. Strength4 is 4.
		/// </summary>
		MnrBnrNoiseReductionStrength1,
		MnrBnrNoiseReductionStrength2,
		MnrBnrNoiseReductionStrength3,
		MnrBnrNoiseReductionStrength4,
		MnrBnrNoiseReductionStrength5,
		MnrBnrNoiseReductionStrength6,
	}

	public enum MnrBnrNoiseReductionStrengthSettings
	{
		MnrBnrNoiseReductionStrengthOff = 0,
		MnrBnrNoiseReductionStrength1,
		MnrBnrNoiseReductionStrength2,
		MnrBnrNoiseReductionStrength3,
		MnrBnrNoiseReductionStrength4,
		MnrBnrNoiseReductionStrength5,
		MnrBnrNoiseReductionStrength6,
	}

	/// <summary>
	/// Three bands: 0 to 14, 204 to 244 with 208 and 209 unused, and Test at 255. Every value fits
	/// in a byte, though the underlying type is int.
	/// </summary>
	public enum ModalityIdentifiers
	{
		/// <summary>
		/// Base is the only member with no counterpart in OperableModalityIdentifiers. Every other
		/// name has the same number there, so a cast keeps the name for all values but 0.
		/// </summary>
		Base = 0,
		ActivitySteps = 1,
		ActivityClassification = 2,
		ContinuousHeartRate = 3,
		OnDemandHeartRate = 4,
		PeriodicHeartRate = 5,
		OnDemandSpO2 = 6,
		PeriodicSpO2 = 7,
		OnDemandTemperature = 8,
		PeriodicTemperature = 9,
		FallAccelerometer = 10,
		OnDemandRespiratoryRate = 11,
		PeriodicRespiratoryRate = 12,
		BleStreamStatistics = 13,
		SleepMonitor = 14,
		ActiveMemoryShortPeriod = 204,
		ActiveMemoryLongPeriod = 205,
		ActiveMemoryUponTrigger = 206,
		/// <summary>
		/// Input levels are split: ShortPeriod is 207 here, while LongPeriod and UponTrigger sit at
		/// 237 and 238 further down. Numeric order therefore does not group a measure's variants.
		/// </summary>
		InputLevelsShortPeriod = 207,
		AdvancedEnvironmentClassificationsShortPeriod = 210,
		AdvancedEnvironmentClassificationsLongPeriod = 211,
		NoiseFloorLevelsShortPeriod = 212,
		NoiseFloorLevelsLongPeriod = 213,
		NoiseFloorLevelsUponTrigger = 214,
		EnvelopeDynamicsShortPeriod = 215,
		EnvelopeDynamicsLongPeriod = 216,
		EnvelopeDynamicsUponTrigger = 217,
		AdjustmentsShortPeriod = 218,
		AdjustmentsLongPeriod = 219,
		ImuShortPeriod = 220,
		ImuLongPeriod = 221,
		ImuUponTrigger = 222,
		TinnitusShortPeriod = 223,
		TinnitusLongPeriod = 224,
		FeedbackCancellerShortPeriod = 225,
		FeedbackCancellerLongPeriod = 226,
		FeedbackCancellerUponTrigger = 227,
		NoiseReductionShortPeriod = 228,
		NoiseReductionLongPeriod = 229,
		NoiseReductionUponTrigger = 230,
		MultiChannelExpansionAndCompressionOutputLimitingGainShortPeriod = 231,
		MultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod = 232,
		MultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger = 233,
		BatteryVoltageShortPeriod = 234,
		BatteryVoltageLongPeriod = 235,
		AdaptiveTuningUponTrigger = 236,
		InputLevelsLongPeriod = 237,
		InputLevelsUponTrigger = 238,
		AdaptiveTuningAccumulatedShortPeriod = 239,
		AdaptiveTuningAccumulatedLongPeriod = 240,
		OwnVoiceDetectionShortPeriod = 241,
		OwnVoiceDetectionLongPeriod = 242,
		SystemShortPeriod = 243,
		SystemLongPeriod = 244,
		Test = 255,
	}

	public enum MultimodalDataLogAdaptiveTuningCurrentStateIndexDefaultSet
	{
		NoAdaptiveTuning = 0,
		StaticAdaptiveTuning = 1,
		DynamicAdaptiveTuning = 2,
	}

	/// <summary>
	/// VolumeChange (1) is a separate code from VolumeIncrement (5) and VolumeDecrement (6).
	/// </summary>
	public enum MultimodalDataLogTriggerTypeIndexDefaultSet
	{
		PowerUp = 0,
		VolumeChange = 1,
		MemoryChange = 2,
		FallEvent = 3,
		PersonalVoiceAssistantRequest = 4,
		VolumeIncrement = 5,
		VolumeDecrement = 6,
	}

	/// <summary>
	/// Backed by byte, so a one-byte value casts straight in and out. Bytes above 2 still cast
	/// without error but have no name.
	/// </summary>
	public enum MultimodalGroupEventCode : byte
	{
		Invalid = 0,
		StatusChanged = 1,
		ControlsChanged = 2,	
	}

	/// <summary>
	/// Same three codes and numbers as MultimodalGroupEventCode, also byte-backed.
	/// </summary>
	public enum NFMIGroupEventCode : byte
	{
		Invalid = 0,
		StatusChanged = 1,
		ControlsChanged = 2,	
	}

	/// <summary>
	/// Only NoError has an explicit number. The rest count on from it, so FailedGetEvent is 1 and
	/// SwProtectedPageClearFailed is 33.
	/// </summary>
	public enum NfmiErrors
	{
		NoError = 0,
		FailedGetEvent,
		EventOverflow,
		NoEventFound,
		UnexpectedFs,
		CalibrationFailed,
		UnexpectedEvent,
		USwPPFailed,
		UnableToCalibrate,
		NoExternalClock,
		InvalidFrequency,
		EepromUnlockError,
		EepromWriteError,
		EepromReadFail,
		EepromWriteFailed,
		EepromSignatureNotWritten,
		BerNxhNoMatch,
		NotValidTxRxConfig,
		NxhImageOnExitNotMatch,
		/// <summary>
		/// The calibration failures are four distinct codes: CalibrationFailed 5, UnableToCalibrate
		/// 8, NotAbleToCalibrate 19 and ErrorInCalibration 20. The same holds for EepromWriteError
		/// 12 and EepromWriteFailed 14.
		/// </summary>
		NotAbleToCalibrate,
		ErrorInCalibration,
		EepromWriteVerificationFailed,
		NoBootableImage,
		NotAbleToReconfigureSwm,
		BerAppNotBootable,
		TemplateInstallFailed,
		SetDevParamsFailed,
		SetCdModeFailed,
		NetworkCreationFailed,
		JoinNetworkFailed,
		SendDataFailed,
		ConnectRequestFailed,
		SetAccessScheduleFailed,
		SwProtectedPageClearFailed,
	}

	/// <summary>
	/// [Flags] makes ToString list the set bits: ForceReset | InhibitWireless is 0x101 (257) and
	/// prints as "ForceReset, InhibitWireless". A value with any of bits 2 to 7 set has no name for
	/// those bits and prints as a plain number.
	/// </summary>
	[Flags]
	public enum NfmiSetControlFlagsV1ControlFlags
	{
		/// <summary>
		/// HasFlag(None) is true for every value, so test for no flags with == None.
		/// </summary>
		None = 0,
		ForceReset = 1 << 0, // 0x00000001
		ForceStayAlive = 1 << 1, // 0x00000002
		/// <summary>
		/// Bit 8 lies outside the low byte, so these flags need at least two bytes.
		/// </summary>
		InhibitWireless = 1 << 8, // 0x00000100
	}

	/// <summary>
	/// Creator is 0, so an unset role field reads as Creator.
	/// </summary>
	public enum NfmiStartAudioStreamTestRolesV1
	{
		Creator = 0,
		Joiner = 1,
	}

	public enum NfmiStartAudioStreamTestStreamTypesV1
	{
		OneWay = 0,
		Bidi = 1,
	}

	/// <summary>
	/// Off is 0, the value an unset field holds. Binaural (2) and Monaural (3) are separate modes,
	/// not combinable bits.
	/// </summary>
	public enum NoiseReductionModeDefaultSet
	{
		Off = 0,
		Auto = 1,
		Binaural = 2,
		Monaural = 3,
	}

	/// <summary>
	/// Each member reuses the number of the same-named member in MemoryTargetIdsV1. A
	/// MemoryTargetIdsV1 value without a match here, such as 12, becomes an unnamed value after a
	/// cast.
	/// </summary>
	public enum NvmErrorTargetIdsV1
	{
		EzairoEeprom = 3,
		EzairoFlash = 4,
		BleNvm = 6,
		NfmiNvm = 8,
	}

	/// <summary>
	/// WriteFailure is 0 and the rest count up to DeviceUnresponsive at 11. As 0, WriteFailure is
	/// also what an unset field holds; no member means no error.
	/// </summary>
	public enum NvmErrors
	{
		WriteFailure = 0,
		WriteCommitTimeout,
		Unspecified,
		EccFailed,
		Inhibited,
		BadAddress,
		BadRequest,
		ReadbackFailed,
		ProgramFailed,
		EraseFailed,
		LowVoltage,
		DeviceUnresponsive,
	}

	/// <summary>
	/// Same members and numbers as ModalityIdentifiers minus Base, so (ModalityIdentifiers)op
	/// always keeps the name. Casting ModalityIdentifiers.Base here gives 0, which has no name.
	/// </summary>
	public enum OperableModalityIdentifiers
	{
		ActivitySteps = 1,
		ActivityClassification = 2,
		ContinuousHeartRate = 3,
		OnDemandHeartRate = 4,
		PeriodicHeartRate = 5,
		OnDemandSpO2 = 6,
		PeriodicSpO2 = 7,
		OnDemandTemperature = 8,
		PeriodicTemperature = 9,
		FallAccelerometer = 10,
		OnDemandRespiratoryRate = 11,
		PeriodicRespiratoryRate = 12,
		BleStreamStatistics = 13,
		SleepMonitor = 14,
		ActiveMemoryShortPeriod = 204,
		ActiveMemoryLongPeriod = 205,
		ActiveMemoryUponTrigger = 206,
		InputLevelsShortPeriod = 207,
		AdvancedEnvironmentClassificationsShortPeriod = 210,
		AdvancedEnvironmentClassificationsLongPeriod = 211,
		NoiseFloorLevelsShortPeriod = 212,
		NoiseFloorLevelsLongPeriod = 213,
		NoiseFloorLevelsUponTrigger = 214,
		EnvelopeDynamicsShortPeriod = 215,
		EnvelopeDynamicsLongPeriod = 216,
		EnvelopeDynamicsUponTrigger = 217,
		AdjustmentsShortPeriod = 218,
		AdjustmentsLongPeriod = 219,
		ImuShortPeriod = 220,
		ImuLongPeriod = 221,
		ImuUponTrigger = 222,
		TinnitusShortPeriod = 223,
		TinnitusLongPeriod = 224,
		FeedbackCancellerShortPeriod = 225,
		FeedbackCancellerLongPeriod = 226,
		FeedbackCancellerUponTrigger = 227,
		NoiseReductionShortPeriod = 228,
		NoiseReductionLongPeriod = 229,
		NoiseReductionUponTrigger = 230,
		MultiChannelExpansionAndCompressionOutputLimitingGainShortPeriod = 231,
		MultiChannelExpansionAndCompressionOutputLimitingGainLongPeriod = 232,
		MultiChannelExpansionAndCompressionOutputLimitingGainUponTrigger = 233,
		BatteryVoltageShortPeriod = 234,
		BatteryVoltageLongPeriod = 235,
		AdaptiveTuningUponTrigger = 236,
		InputLevelsLongPeriod = 237,
		InputLevelsUponTrigger = 238,
		AdaptiveTuningAccumulatedShortPeriod = 239,
		AdaptiveTuningAccumulatedLongPeriod = 240,
		OwnVoiceDetectionShortPeriod = 241,
		OwnVoiceDetectionLongPeriod = 242,
		SystemShortPeriod = 243,
		SystemLongPeriod = 244,
		Test = 255,
	}

	public enum OperatingModeDefaultSet
	{
		Normal = 0,
		Factory = 1,
	}

	/// <summary>
	/// The value is not the factor: X4 is stored as 3 and 2 has no name. Map each member to its
	/// multiplier by name rather than computing it from the number.
	/// </summary>
	public enum OscillatorMultiplierDefaultSet
	{
		X1 = 0,
		X2 = 1,
		X4 = 3,
	}

	/// <summary>
	/// The aliases below share 2, 3, 8 and 9 with earlier members. Enum.GetName on those values may
	/// return either name, and a switch may list only one name per value.
	/// </summary>
	public enum PairedDeviceCategories
	{
		Unclassified		= 0,
		HearingAid			= 1,
		Ios					= 2,
		Android				= 3,
		Programmer			= 4,
		Empty				= 5,
		RemoteControl		= 6,
		TvStreamer			= 7,
		RemoteMicrophone	= 8,
		MicrophonePod		= 9,

		// 054 (LE audio device service): the names it gives the same categories.
		AndroidDevice = Android,
		IosDevice = Ios,
		RemoteMic = RemoteMicrophone,
		MicPod = MicrophonePod
	}

	/// <summary>
	/// Same ten names and numbers as PairedDeviceCategories without its aliases, so a cast between
	/// the two keeps the category.
	/// </summary>
	public enum PairedDeviceCategoryDefaultSet
	{
		Unclassified = 0,
		HearingAid = 1,
		Ios = 2,
		Android = 3,
		Programmer = 4,
		Empty = 5,
		RemoteControl = 6,
		TvStreamer = 7,
		RemoteMicrophone = 8,
		MicrophonePod = 9,
	}

	/// <summary>
	/// Numbers do not line up with the category enums: RemoteControl is 1 here but 6 there, and 1
	/// there is HearingAid. Of the shared names only Ios (2) and Programmer (4) keep their number,
	/// so a cast between them mislabels most values.
	/// </summary>
	public enum PairedDeviceTypeDefaultSet
	{
		Unknown = 0,
		RemoteControl = 1,
		Ios = 2,
		/// <summary>
		/// Value 3 stands for either of two device kinds, while Programmer also has 4 of its own.
		/// </summary>
		AndroidOrProgrammer = 3,
		Programmer = 4,
		None = 5,
		GalaxyRemoteControl = 6,
	}

	/// <summary>
	/// Explicit, contiguous numbers from 0 to 66 with no gaps or repeats. A new style needs a
	/// number above 66, because reusing one would make two names equal.
	/// </summary>
	public enum ParameterSetStyleDefaultSet
	{
		Unknown = 0,
		Generic = 1,
		Np5eE095 = 2,
		D01R02E095 = 3,
		D01R02 = 4,
		D04R02 = 5,
		R04R01 = 6,
		R05R01 = 7,
		Paris = 8,
		R01R01 = 9,
		D01R03 = 10,
		D01R03E095 = 11,
		R04R02 = 12,
		R05R02 = 13,
		R04R03 = 14,
		R05R03 = 15,
		D01R03E095L32 = 16,
		R04R04 = 17,
		R05R04 = 18,
		D01R03E095D20 = 19,
		C12R01 = 20,
		C14R01 = 21,
		D01R03E095DRS = 22,
		C19R01 = 23,
		R08R01 = 24,
		GalaxyCicIicZnAir = 25,
		D01R03M35P32 = 26,
		GalaxyItcIteBleZnAir = 27,
		GalaxyRicBleNfmiLiIon = 28,
		GalaxyRicBleLiIon = 29,
		GalaxyCicBleLiIon = 30,
		OrionDevBleLpdspJtagLiIon = 31,
		OrionDevBleNfmiLiIon = 32,
		OrionDevLpdspJtagZnAir = 33,
		OrionRicBleLiIon = 34,
		OrionRicBleNfmiLiIon = 35,
		HerculesRicBleNfmiLiIon = 36,
		OrionDevBleDrsLiIon = 37,
		OrionRicBleNfmiLiIonV2 = 38,
		OrionRicBleNfmiZnAir = 39,
		OrionRicBleLiIonV2 = 40,
		OrionItcIteBleLiIon = 41,
		OrionCicBleZnAir = 42,
		OrionRicBleNfmiLiIonV3 = 43,
		OrionCicBleZnAirV2 = 44,
		OrionDevBleNfmiLedLiIon = 45,
		OrionItcIteBleLiIonV2 = 46,
		OrionRicBleNfmiLiIonV4 = 47,
		OrionRicBleLiIonV3 = 48,
		GalaxyDevBleMax77659LiIon = 49,
		GalaxyRicBleLiIonV2 = 50,
		GalaxyRicBleZnAir = 51,
		HerculesRicBleLiIon = 52,
		HerculesRicBleNfmiLiIonV2 = 53,
		HerculesDevBleNfmiLedLiIon = 54,
		HerculesDevBleDrsZnAir = 55,
		HerculesDevBleLpdspJtagZnAir = 56,
		HerculesDevBleNfmiLedZnAir = 57,
		HerculesDevLpdspJtagZnAir = 58,
		GalaxyBteBleZnAir = 59,
		GalaxyRicBleLiIonV3 = 60,
		HerculesCicBleLiIon = 61,
		HerculesRicBleLiIonV2 = 62,
		HerculesRicBleNfmiLiIonV3 = 63,
		HerculesRicBleNfmiZnAir = 64,
		HerculesDevBleNfmiZnAir = 65,
		OrionCicBleZnAirV3 = 66,
	}

	public enum PowerManagementIntegratedCircuitOutputOperationModeDefaultSet
	{
		BuckBoost = 0,
		Buck = 1,
	}

	/// <summary>
	/// Each value indexes a voltage. Steps are 25 mV from 500 mV at 0 up to 1700 mV at 48, then 50
	/// mV up to 5500 mV at 124. For example, 20 gives 500 + 25*20 = 1000 mV and 60 gives 1700 +
	/// 50*(60-48) = 2300 mV.
	/// </summary>
	public enum PowerManagementIntegratedCircuitOutputVoltageDefaultSet
	{
		/// <summary>
		/// Names start with e because a C# identifier cannot begin with a digit; the other
		/// e-prefixed members in this file follow the same rule.
		/// </summary>
		e500mV = 0,
		e525mV = 1,
		e550mV = 2,
		e575mV = 3,
		e600mV = 4,
		e625mV = 5,
		e650mV = 6,
		e675mV = 7,
		e700mV = 8,
		e725mV = 9,
		e750mV = 10,
		e775mV = 11,
		e800mV = 12,
		e825mV = 13,
		e850mV = 14,
		e875mV = 15,
		e900mV = 16,
		e925mV = 17,
		e950mV = 18,
		e975mV = 19,
		e1000mV = 20,
		e1025mV = 21,
		e1050mV = 22,
		e1075mV = 23,
		e1100mV = 24,
		e1125mV = 25,
		e1150mV = 26,
		e1175mV = 27,
		e1200mV = 28,
		e1225mV = 29,
		e1250mV = 30,
		e1275mV = 31,
		e1300mV = 32,
		e1325mV = 33,
		e1350mV = 34,
		e1375mV = 35,
		e1400mV = 36,
		e1425mV = 37,
		e1450mV = 38,
		e1475mV = 39,
		e1500mV = 40,
		e1525mV = 41,
		e1550mV = 42,
		e1575mV = 43,
		e1600mV = 44,
		e1625mV = 45,
		e1650mV = 46,
		e1675mV = 47,
		e1700mV = 48,
		/// <summary>
		/// The step widens here: 48 is 1700 mV but 49 is 1750 mV, so multiplying from 500 mV is
		/// wrong for any value above 48.
		/// </summary>
		e1750mV = 49,
		e1800mV = 50,
		e1850mV = 51,
		e1900mV = 52,
		e1950mV = 53,
		e2000mV = 54,
		e2050mV = 55,
		e2100mV = 56,
		e2150mV = 57,
		e2200mV = 58,
		e2250mV = 59,
		e2300mV = 60,
		e2350mV = 61,
		e2400mV = 62,
		e2450mV = 63,
		e2500mV = 64,
		e2550mV = 65,
		e2600mV = 66,
		e2650mV = 67,
		e2700mV = 68,
		e2750mV = 69,
		e2800mV = 70,
		e2850mV = 71,
		e2900mV = 72,
		e2950mV = 73,
		e3000mV = 74,
		e3050mV = 75,
		e3100mV = 76,
		e3150mV = 77,
		e3200mV = 78,
		e3250mV = 79,
		e3300mV = 80,
		e3350mV = 81,
		e3400mV = 82,
		e3450mV = 83,
		e3500mV = 84,
		e3550mV = 85,
		e3600mV = 86,
		e3650mV = 87,
		e3700mV = 88,
		e3750mV = 89,
		e3800mV = 90,
		e3850mV = 91,
		e3900mV = 92,
		e3950mV = 93,
		e4000mV = 94,
		e4050mV = 95,
		e4100mV = 96,
		e4150mV = 97,
		e4200mV = 98,
		e4250mV = 99,
		e4300mV = 100,
		e4350mV = 101,
		e4400mV = 102,
		e4450mV = 103,
		e4500mV = 104,
		e4550mV = 105,
		e4600mV = 106,
		e4650mV = 107,
		e4700mV = 108,
		e4750mV = 109,
		e4800mV = 110,
		e4850mV = 111,
		e4900mV = 112,
		e4950mV = 113,
		e5000mV = 114,
		e5050mV = 115,
		e5100mV = 116,
		e5150mV = 117,
		e5200mV = 118,
		e5250mV = 119,
		e5300mV = 120,
		e5350mV = 121,
		e5400mV = 122,
		e5450mV = 123,
		e5500mV = 124,
	}

	/// <summary>
	/// No member is 0, so default(PrimaryLedTypes) or a zero-filled field holds a value with no
	/// name, and Enum.IsDefined returns false for it.
	/// </summary>
	public enum PrimaryLedTypes
	{
		Green		= 1,
		Red			= 2,
		Blinky		= 3,
	}

	/// <summary>
	/// The value is the power of two of the gain: e8X is 3 and 2^3 = 8.
	/// </summary>
	public enum ProximitySensorGainDefaultSet
	{
		e1X = 0,
		e2X = 1,
		e4X = 2,
		e8X = 3,
	}

	/// <summary>
	/// From 2 up, the value equals the count in the name (e5Consecutive is 5). 0 and 1 name two
	/// modes without a count, and 15 is the largest value.
	/// </summary>
	public enum ProximitySensorPersistenceFilterDefaultSet
	{
		EveryCycle = 0,
		AnyValueOutsideThresholds = 1,
		e2Consecutive = 2,
		e3Consecutive = 3,
		e4Consecutive = 4,
		e5Consecutive = 5,
		e6Consecutive = 6,
		e7Consecutive = 7,
		e8Consecutive = 8,
		e9Consecutive = 9,
		e10Consecutive = 10,
		e11Consecutive = 11,
		e12Consecutive = 12,
		e13Consecutive = 13,
		e14Consecutive = 14,
		e15Consecutive = 15,
	}

	/// <summary>
	/// Without [Flags] these are plain values, yet FarPhotodiode | NearPhotodiode (1 | 2) equals
	/// BothPhotodiodes (3) numerically.
	/// </summary>
	public enum ProximitySensorPhotodiodeDefaultSet
	{
		NoPhotodiode = 0,
		FarPhotodiode = 1,
		NearPhotodiode = 2,
		BothPhotodiodes = 3,
	}

	/// <summary>
	/// Values are indices, not microseconds. 0 to 3 double from 1 us to 8 us, but 4 is 12 us and 6
	/// is 24 us, so no single formula gives the length.
	/// </summary>
	public enum ProximitySensorPulseLengthDefaultSet
	{
		e1us = 0,
		e2us = 1,
		e4us = 2,
		e8us = 3,
		e12us = 4,
		e16us = 5,
		e24us = 6,
		e32us = 7,
	}

	/// <summary>
	/// Unknown is 0, the value an unset field holds.
	/// </summary>
	public enum ProximityStateDefaultSet
	{
		Unknown = 0,
		OffEar = 1,
		OnEar = 2,
	}

	public enum QSpyFilterObjectTypes
	{
		StateMachine = 0,
		ActiveObject = 1,
		MemoryPool = 2,
		EventQueue = 3,
		TimerEvent = 4,
		User = 5,
	}

	/// <summary>
	/// All is 0, the default of an unset field. From AfsFileAdaptiveTuningUponTriggerModalityLog at
	/// 256 on, ids exceed 255 and no longer fit in a byte.
	/// </summary>
	public enum QSpyObjectIds
	{
		All = 0,
		Apm = 1,
		BleRadio = 2,
		Icc = 3,
		Imu = 4,
		Ipc = 5,
		NfmiRadio = 6,
		NvmIf = 7,
		Pam = 8,
		PdlCentral = 9,
		Piccolo = 10,
		PiccoloEns = 11,
		Pti = 12,
		Ric = 13,
		StreamingManager = 14,
		SystemControl = 15,
		UiCentral = 16,
		LocalUi = 17,
		Blinky = 18,
		WiCros = 19,
		VUart = 20,
		Afs = 21,
		EmergencyManagement = 22,
		DfuAgent = 23,
		E2eSigProc = 24,
		/// <summary>
		/// These two ids take 25 and 26 while RespiratoryRate is 28, leaving 27 without a name.
		/// </summary>
		MultimodalHsmOnDemandRespiratoryRateModality = 25,
		MultimodalHsmPeriodicRespiratoryRateModality = 26,
		RespiratoryRate = 28,
		Sociability = 29,
		Led = 30,
		LoadableDnn = 31,
		SystemPower = 32,
		ProximitySensor = 33,
		DnnManager = 34,
		/// <summary>
		/// Numbering jumps from DnnManager at 34 to 127, so 35 to 126 have no name; 163 is also
		/// skipped further down.
		/// </summary>
		SmartReminders = 127,
		AfsFailsafe = 128,
		AfsLog = 129,
		AfsFileInternalSource = 130,
		AfsFileInternalTarget = 131,
		AfsFileProgrammingService = 132,
		AfsFilePam = 133,
		AfsFileVoiceData = 134,
		AfsFileMda = 135,
		AfsFileBatteryLog = 136,
		BatteryMonitor = 137,
		SystemMonitor = 138,
		SystemData = 139,
		AutoAcclimatization = 140,
		MemoryChange = 141,
		RealTimeData = 142,
		IpcRequest = 143,
		MemoryControl = 144,
		PowerControl = 145,
		StreamingControl = 146,
		MicVolumeControl = 147,
		TinnitusVolumeControl = 148,
		StreamingVolumeControl = 149,
		AccessoryVolumeControl = 150,
		BalanceControl = 151,
		ButtonClassifier1 = 152,
		ButtonClassifier2 = 153,
		ButtonClassifier3 = 154,
		GmrClassifier = 155,
		TapClassifier = 156,
		NfmiApplication = 157,
		NfmiCalibration = 158,
		NfmiChainData = 159,
		NfmiChainAudioRx = 160,
		NfmiChainAudioTx = 161,
		NfmiStreaming = 162,
		SelfCheckAudio = 164,
		SelfCheckControl = 165,
		FallDetect = 166,
		AutoSleep = 167,
		AdaptiveTuningControl = 168,
		E2eSigProcBnr = 169,
		E2eSigProcAdaptTuning = 170,
		EqualizerBassControl = 171,
		EqualizerMiddleControl = 172,
		EqualizerTrebleControl = 173,
		DfuSequencer = 174,
		AfsFileTestModalityLog = 175,
		Multimodal = 176,
		MultimodalHsmTestModality = 177,
		TestModality = 178,
		E2eSigProcContextualUi = 179,
		PiccoloMms = 180,
		DfuInterpreter = 181,
		DfuFile = 182,
		ScriptIf = 183,
		SensorDataStreaming = 184,
		AfsFileActivityStepsModalityLog = 185,
		MultimodalHsmActivityStepsModality = 186,
		AfsFileContinuousHeartRateModalityLog = 187,
		AfsFilePeriodicHeartRateModalityLog = 188,
		AfsFilePeriodicSpO2ModalityLog = 189,
		AfsFilePeriodicTemperatureModalityLog = 190,
		MultimodalHsmContinuousHeartRateModality = 191,
		MultimodalHsmOnDemandHeartRateModality = 192,
		MultimodalHsmOnDemandSpO2Modality = 193,
		MultimodalHsmOnDemandTemperatureModality = 194,
		MultimodalHsmPeriodicHeartRateModality = 195,
		MultimodalHsmPeriodicSpO2Modality = 196,
		MultimodalHsmPeriodicTemperatureModality = 197,
		NoiseReductionControl = 198,
		WindReductionControl = 199,
		MultimodalHsmFallAccelerometerModality = 200,
		E2eSigProcDirectionality = 201,
		AfsFileActivityClassificationModalityLog = 202,
		MultimodalHsmActivityClassificationModality = 203,
		CircuitHealth = 204,
		AfsFileMultimodal = 205,
		AfsFileBatteryUsageLog = 206,
		/// <summary>
		/// Same name as ModalityIdentifiers.SleepMonitor but a different number (207 against 14),
		/// and 207 there is InputLevelsShortPeriod. A cast between the two enums therefore changes
		/// meaning.
		/// </summary>
		SleepMonitor = 207,
		PiccoloEnsWired = 208,
		PiccoloEnsWireless = 209,
		PiccoloServiceSupervisor = 210,
		PiccoloServiceProgramming = 211,
		PiccoloServiceRealTime = 212,
		PiccoloServiceEventNotification = 213,
		PiccoloServiceMultimodal = 214,
		PiccoloMmsWired = 215,
		PiccoloMmsWireless = 216,
		RotaryClassifier1 = 217,
		RotaryClassifier2 = 218,
		BatteryLog = 219,
		Ddl = 220,
		AfsFileActiveMemoryShortPeriodModalityLog = 221,
		AfsFileActiveMemoryLongPeriodModalityLog = 222,
		AfsFileActiveMemoryUponTriggerModalityLog = 223,
		MultimodalHsmDdlActiveMemoryShortPeriodModality = 224,
		MultimodalHsmDdlActiveMemoryLongPeriodModality = 225,
		MultimodalHsmDdlActiveMemoryTriggerModality = 226,
		AfsFileInputLevelsShortPeriodModalityLog = 227,
		AfsFileInputLevelsLongPeriodModalityLog = 228,
		AfsFileInputLevelsUponTriggerModalityLog = 229,
		AfsFileAdvancedEnvironmentClassificationsShortPeriodModalityLog = 230,
		AfsFileAdvancedEnvironmentClassificationsLongPeriodModalityLog = 231,
		AfsFileNoiseFloorLevelsShortPeriodModalityLog = 232,
		AfsFileNoiseFloorLevelsLongPeriodModalityLog = 233,
		AfsFileNoiseFloorLevelsUponTriggerModalityLog = 234,
		AfsFileEnvelopeDynamicsShortPeriodModalityLog = 235,
		AfsFileEnvelopeDynamicsLongPeriodModalityLog = 236,
		AfsFileEnvelopeDynamicsUponTriggerModalityLog = 237,
		AfsFileAdjustmentsShortPeriodModalityLog = 238,
		AfsFileAdjustmentsLongPeriodModalityLog = 239,
		AfsFileImuShortPeriodModalityLog = 240,
		AfsFileImuLongPeriodModalityLog = 241,
		AfsFileImuUponTriggerModalityLog = 242,
		AfsFileTinnitusShortPeriodModalityLog = 243,
		AfsFileTinnitusLongPeriodModalityLog = 244,
		AfsFileFeedbackCancellerShortPeriodModalityLog = 245,
		AfsFileFeedbackCancellerLongPeriodModalityLog = 246,
		AfsFileFeedbackCancellerUponTriggerModalityLog = 247,
		AfsFileNoiseReductionShortPeriodModalityLog = 248,
		AfsFileNoiseReductionLongPeriodModalityLog = 249,
		AfsFileNoiseReductionUponTriggerModalityLog = 250,
		AfsFileMultiChannelExpansionAndCompressionOutputLimitingGainShortPeriodModalityLog = 251,
		AfsFileMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModalityLog = 252,
		AfsFileMultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModalityLog = 253,
		AfsFileBatteryVoltageShortPeriodLog = 254,
		AfsFileBatteryVoltageLongPeriodLog = 255,
		AfsFileAdaptiveTuningUponTriggerModalityLog = 256,
		MultimodalHsmDdlInputLevelsShortPeriodModality = 257,
		MultimodalHsmDdlInputLevelsLongPeriodModality = 258,
		MultimodalHsmDdlInputLevelsTriggerModality = 259,
		MultimodalHsmDdlAdvancedEnvironmentClassificationsShortPeriodModality = 260,
		MultimodalHsmDdlAdvancedEnvironmentClassificationsLongPeriodModality = 261,
		MultimodalHsmDdlNoiseFloorLevelsShortPeriodModality = 262,
		MultimodalHsmDdlNoiseFloorLevelsLongPeriodModality = 263,
		MultimodalHsmDdlNoiseFloorLevelsTriggerModality = 264,
		MultimodalHsmDdlEnvelopeDynamicsShortPeriodModality = 265,
		MultimodalHsmDdlEnvelopeDynamicsLongPeriodModality = 266,
		MultimodalHsmDdlEnvelopeDynamicsTriggerModality = 267,
		MultimodalHsmDdlAdjustmentsShortPeriodModality = 268,
		MultimodalHsmDdlAdjustmentsLongPeriodModality = 269,
		MultimodalHsmDdlImuShortPeriodModality = 270,
		MultimodalHsmDdlImuLongPeriodModality = 271,
		MultimodalHsmDdlImuTriggerModality = 272,
		MultimodalHsmDdlTinnitusShortPeriodModality = 273,
		MultimodalHsmDdlTinnitusLongPeriodModality = 274,
		MultimodalHsmDdlFeedbackCancellerShortPeriodModality = 275,
		MultimodalHsmDdlFeedbackCancellerLongPeriodModality = 276,
		MultimodalHsmDdlFeedbackCancellerTriggerModality = 277,
		MultimodalHsmDdlNoiseReductionShortPeriodModality = 278,
		MultimodalHsmDdlNoiseReductionLongPeriodModality = 279,
		MultimodalHsmDdlNoiseReductionTriggerModality = 280,
		MultimodalHsmDdlMultiChannelExpansionAndCompressionOutputLimitingGainShortPeriodModality = 281,
		MultimodalHsmDdlMultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModality = 282,
		MultimodalHsmDdlMultiChannelExpansionAndCompressionOutputLimitingGainTriggerModality = 283,
		MultimodalHsmDdlBatteryVoltageShortPeriodModality = 284,
		MultimodalHsmDdlBatteryVoltageLongPeriodModality = 285,
		MultimodalHsmDdlAdaptiveTuningTriggerModality = 286,
		MultimodalHsmDdlAdaptiveTuningAccumulatedShortPeriodModality = 287,
		MultimodalHsmDdlAdaptiveTuningAccumulatedLongPeriodModality = 288,
		AfsFileAdaptiveTuningAccumulatedShortPeriodLog = 289,
		AfsFileAdaptiveTuningAccumulatedLongPeriodLog = 290,
		EqualizerStreamingBassControl = 291,
		EqualizerStreamingMiddleControl = 292,
		EqualizerStreamingTrebleControl = 293,
		LeaStreamingVolumeControl = 294,
		LeAudioStreamingVolumeControl = 295,
		MultimodalHsmDdlOwnVoiceDetectionShortPeriodModality = 296,
		MultimodalHsmDdlOwnVoiceDetectionLongPeriodModality = 297,
		AfsFileOwnVoiceDetectionShortPeriodModalityLog = 298,
		AfsFileOwnVoiceDetectionLongPeriodModalityLog = 299,
		MultimodalHsmDdlSystemShortPeriodModality = 300,
		MultimodalHsmDdlSystemLongPeriodModality = 301,
		AfsFileSystemShortPeriodModalityLog = 302,
		AfsFileSystemLongPeriodModalityLog = 303,
		BatteryCharge = 304,
		PmicPushButton = 305,
		SoundLevelMeter = 306,
		PmicAnalog = 307,
		AfsFileWirelessPerformanceLog = 308,
		MultimodalHsmBleStreamStatisticsModality = 309,
		/// <summary>
		/// At 310 this is the highest id; numbers run without gaps from 164 to here, so a new id
		/// continues at 311 to avoid making two names equal.
		/// </summary>
		MultimodalHsmSleepMonitorModality = 310,
	}
}
