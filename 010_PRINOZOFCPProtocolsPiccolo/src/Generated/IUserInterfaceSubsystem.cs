using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Subsystem UserInterface
	/// </summary>
	/// <remarks>
	/// An interface to the user interface related commands. 
	/// 
	/// user interface does not produce any log files. 
	/// </remarks>
	public interface IUserInterfaceSubsystem
	{
		/// <summary>
		/// Command ExecFeatureV1 implementation. Execute a feature.
		/// </summary>
		IUiExecFeatureV1Command ExecFeatureV1 { get; }

		/// <summary>
		/// Command ExecFeatureV1a implementation. Execute a feature.
		/// </summary>
		IUiExecFeatureV1aCommand ExecFeatureV1a { get; }

		/// <summary>
		/// Command ExecFeatureV2 implementation. Execute a feature.
		/// </summary>
		IUiExecFeatureV2Command ExecFeatureV2 { get; }

		/// <summary>
		/// Command ExecIndicatorV1 implementation. Indicator command.
		/// </summary>
		IUiExecIndicatorV1Command ExecIndicatorV1 { get; }

		/// <summary>
		/// Command ExecIndicatorV2 implementation. Experimental for onward.  Last server version that can yet support this query is Piccolo 2019.
		/// </summary>
		IUiExecIndicatorV2Command ExecIndicatorV2 { get; }

		/// <summary>
		/// Command ForceInputV1 implementation. Forces the indicated input.  Toggles the state of Force Input.
		/// </summary>
		IUiForceInputV1Command ForceInputV1 { get; }

		/// <summary>
		/// Command GetAccessoryStreamingSourceTypeCapabilitiesV1 implementation. Gets the accessory streaming source type capabilities.
		/// </summary>
		IUiGetAccessoryStreamingSourceTypeCapabilitiesV1Command GetAccessoryStreamingSourceTypeCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetAccessoryStreamingVolumeStateV1 implementation. Get the accessory streaming volume control state.
		/// </summary>
		IUiGetAccessoryStreamingVolumeStateV1Command GetAccessoryStreamingVolumeStateV1 { get; }

		/// <summary>
		/// Command GetAdaptiveTuningControlStateV1 implementation. Get the Adaptive Tuning control state.
		/// </summary>
		IUiGetAdaptiveTuningControlStateV1Command GetAdaptiveTuningControlStateV1 { get; }

		/// <summary>
		/// Command GetAdaptiveTuningControlStateV2 implementation. Get the Adaptive Tuning control state.
		/// </summary>
		IUiGetAdaptiveTuningControlStateV2Command GetAdaptiveTuningControlStateV2 { get; }

		/// <summary>
		/// Command GetAshaStreamingVolumeStateV1 implementation. Get the ASHA streaming volume control state.
		/// </summary>
		IUiGetAshaStreamingVolumeStateV1Command GetAshaStreamingVolumeStateV1 { get; }

		/// <summary>
		/// Command GetBalanceStateV1 implementation. Get the balance level.
		/// </summary>
		IUiGetBalanceStateV1Command GetBalanceStateV1 { get; }

		/// <summary>
		/// Command GetBleStreamTypeCapabilitiesV1 implementation. Gets supported BLE stream type capabilities.
		/// </summary>
		IUiGetBleStreamTypeCapabilitiesV1Command GetBleStreamTypeCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetCapabilitiesV1 implementation. Get the capabilities for this subsystem.
		/// </summary>
		IUiGetCapabilitiesV1Command GetCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetControlFlagsV1 implementation. Get the UI control flags.
		/// </summary>
		IUiGetControlFlagsV1Command GetControlFlagsV1 { get; }

		/// <summary>
		/// Command GetControlFlagsV1a implementation. Get the UI control flags.
		/// </summary>
		IUiGetControlFlagsV1aCommand GetControlFlagsV1a { get; }

		/// <summary>
		/// Command GetControlStateV1 implementation. Get the state of a UI control.
		/// </summary>
		IUiGetControlStateV1Command GetControlStateV1 { get; }

		/// <summary>
		/// Command GetEqualizerBassControlStateV1 implementation. Get the equalizer bass control state.
		/// </summary>
		IUiGetEqualizerBassControlStateV1Command GetEqualizerBassControlStateV1 { get; }

		/// <summary>
		/// Command GetEqualizerMiddleControlStateV1 implementation. Get the equalizer middle control state.
		/// </summary>
		IUiGetEqualizerMiddleControlStateV1Command GetEqualizerMiddleControlStateV1 { get; }

		/// <summary>
		/// Command GetEqualizerTrebleControlStateV1 implementation. Get the equalizer treble control state.
		/// </summary>
		IUiGetEqualizerTrebleControlStateV1Command GetEqualizerTrebleControlStateV1 { get; }

		/// <summary>
		/// Command GetFeatureIdCapabilitiesV1 implementation. Gets the feature IDs supported by this subsystem.
		/// </summary>
		IUiGetFeatureIdCapabilitiesV1Command GetFeatureIdCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetGassVolumeStateV1 implementation. Get the general audio streaming source volume control state.
		/// </summary>
		IUiGetGassVolumeStateV1Command GetGassVolumeStateV1 { get; }

		/// <summary>
		/// Command GetIsoStreamingVolumeStateV1 implementation. Get the ISO streaming volume control state.
		/// </summary>
		IUiGetIsoStreamingVolumeStateV1Command GetIsoStreamingVolumeStateV1 { get; }

		/// <summary>
		/// Command GetLeAudioStreamingVolumeStateV1 implementation. Get the LE audio streaming volume control state.
		/// </summary>
		IUiGetLeAudioStreamingVolumeStateV1Command GetLeAudioStreamingVolumeStateV1 { get; }

		/// <summary>
		/// Command GetLeaStreamingVolumeStateV1 implementation. Obsoleted by GetLeAudioStreamingVolumeStateV1.
		/// </summary>
		IUiGetLeaStreamingVolumeStateV1Command GetLeaStreamingVolumeStateV1 { get; }

		/// <summary>
		/// Command GetLocalUiEventCapabilitiesV1 implementation. Get the local UI event capabilities.
		/// </summary>
		IUiGetLocalUiEventCapabilitiesV1Command GetLocalUiEventCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetLocalUiObjectIdCapabilitiesV1 implementation. Get the local UI object ID capabilities.
		/// </summary>
		IUiGetLocalUiObjectIdCapabilitiesV1Command GetLocalUiObjectIdCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetMemoryControlStateV1 implementation. Get the memory control state.
		/// </summary>
		IUiGetMemoryControlStateV1Command GetMemoryControlStateV1 { get; }

		/// <summary>
		/// Command GetMicrophoneVolumeStateV1 implementation. Get the microphone volume control state.
		/// </summary>
		IUiGetMicrophoneVolumeStateV1Command GetMicrophoneVolumeStateV1 { get; }

		/// <summary>
		/// Command GetNoiseReductionControlStateV1 implementation. Get the noise reduction control state.
		/// </summary>
		IUiGetNoiseReductionControlStateV1Command GetNoiseReductionControlStateV1 { get; }

		/// <summary>
		/// Command GetPowerControlStateV1 implementation. Get the power control state.
		/// </summary>
		IUiGetPowerControlStateV1Command GetPowerControlStateV1 { get; }

		/// <summary>
		/// Command GetPvaControlStateV1 implementation. Get the PVA control state.
		/// </summary>
		IUiGetPvaControlStateV1Command GetPvaControlStateV1 { get; }

		/// <summary>
		/// Command GetRemoteControlButtonCapabilitiesV1 implementation. Gets the remote control button IDs.
		/// </summary>
		IUiGetRemoteControlButtonCapabilitiesV1Command GetRemoteControlButtonCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetSelfCheckControlStateV1 implementation. Get the self check control state.
		/// </summary>
		IUiGetSelfCheckControlStateV1Command GetSelfCheckControlStateV1 { get; }

		/// <summary>
		/// Command GetStatusV1 implementation. Get the UI status.
		/// </summary>
		IUiGetStatusV1Command GetStatusV1 { get; }

		/// <summary>
		/// Command GetStreaming2ControlStateV1 implementation. Get the streaming control state 2.
		/// </summary>
		IUiGetStreaming2ControlStateV1Command GetStreaming2ControlStateV1 { get; }

		/// <summary>
		/// Command GetStreamingControlStateV1 implementation. Get the streaming control state.
		/// </summary>
		IUiGetStreamingControlStateV1Command GetStreamingControlStateV1 { get; }

		/// <summary>
		/// Command GetStreamingControlStateV1a implementation. Get the streaming control state.
		/// </summary>
		IUiGetStreamingControlStateV1aCommand GetStreamingControlStateV1a { get; }

		/// <summary>
		/// Command GetStreamingControlStateV1b implementation. Get the streaming control state.
		/// </summary>
		IUiGetStreamingControlStateV1bCommand GetStreamingControlStateV1b { get; }

		/// <summary>
		/// Command GetStreamingEqualizerBassControlStateV1 implementation. Get the streaming equalizer bass control state.
		/// </summary>
		IUiGetStreamingEqualizerBassControlStateV1Command GetStreamingEqualizerBassControlStateV1 { get; }

		/// <summary>
		/// Command GetStreamingEqualizerMiddleControlStateV1 implementation. Get the streaming equalizer middle control.
		/// </summary>
		IUiGetStreamingEqualizerMiddleControlStateV1Command GetStreamingEqualizerMiddleControlStateV1 { get; }

		/// <summary>
		/// Command GetStreamingEqualizerTrebleControlStateV1 implementation. Get the streaming equalizer treble control state.
		/// </summary>
		IUiGetStreamingEqualizerTrebleControlStateV1Command GetStreamingEqualizerTrebleControlStateV1 { get; }

		/// <summary>
		/// Command GetStreamTypeCapabilitiesV1 implementation. Gets the AUX audio steam type capabilities.
		/// </summary>
		IUiGetStreamTypeCapabilitiesV1Command GetStreamTypeCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetTinnitusVolumeStateV1 implementation. Get the tinnitus volume control state.
		/// </summary>
		IUiGetTinnitusVolumeStateV1Command GetTinnitusVolumeStateV1 { get; }

		/// <summary>
		/// Command GetUiControlObjectIdCapabilitiesV1 implementation. Get the UI control object ID capabilities.
		/// </summary>
		IUiGetUiControlObjectIdCapabilitiesV1Command GetUiControlObjectIdCapabilitiesV1 { get; }

		/// <summary>
		/// Command GetWindReductionControlStateV1 implementation. Get the wind reduction control state.
		/// </summary>
		IUiGetWindReductionControlStateV1Command GetWindReductionControlStateV1 { get; }

		/// <summary>
		/// Command NoOpV1 implementation. Does nothing, returns an error.
		/// </summary>
		IUiNoOpV1Command NoOpV1 { get; }

		/// <summary>
		/// Command PostEventV1 implementation. Indicates a local UI event.
		/// </summary>
		IUiPostEventV1Command PostEventV1 { get; }

		/// <summary>
		/// Command SetControlFlagsV1 implementation. Set the UI control flags.
		/// </summary>
		IUiSetControlFlagsV1Command SetControlFlagsV1 { get; }

		/// <summary>
		/// Command SetControlFlagsV1a implementation. Set the UI control flags.
		/// </summary>
		IUiSetControlFlagsV1aCommand SetControlFlagsV1a { get; }

		/// <summary>
		/// Command SetControlFlagsV1b implementation. Set the UI control flags.
		/// </summary>
		IUiSetControlFlagsV1bCommand SetControlFlagsV1b { get; }
	}

	/// <summary>
	/// Each threshold code is a step of 10 degrees down from 80. Code 0 is 80 degrees and code 3 is
	/// 50 degrees, so a larger code means a smaller angle.
	/// </summary>
	public enum Imu6DThresholdDefaultSet : int
	{
		e80Degrees = 0,
		e70Degrees = 1,
		e60Degrees = 2,
		e50Degrees = 3,
	}

	/// <summary>
	/// These codes do not follow the size of the range. 16g sits at code 1, between 2g and 4g, so
	/// sorting or comparing members by their numbers does not order them by g range. Keep every
	/// number unchanged and in step with ImuAccelerometerFullScales.
	/// </summary>
	public enum ImuAccelerometerFullScaleDefaultSet : int
	{
		PlusMinus2g = 0,
		PlusMinus16g = 1,
		PlusMinus4g = 2,
		PlusMinus8g = 3,
	}

	/// <summary>
	/// The values match ImuAccelerometerFullScaleDefaultSet one for one. A cast between the two
	/// enums relies on this, so a change to one needs the same change to the other.
	/// </summary>
	public enum ImuAccelerometerFullScales : int
	{
		PlusMinus2g = 0,
		PlusMinus16g = 1,
		PlusMinus4g = 2,
		PlusMinus8g = 3,
	}

	/// <summary>
	/// Each value equals its multiplier. OdrXlTimeX96 is 96, so the number can be used directly as
	/// the count. Only the listed multiples are defined, and 2 is the smallest.
	/// </summary>
	public enum ImuAccelerometerTimingPeriodDefaultSet : int
	{
		OdrXlTimeX2 = 2,
		OdrXlTimeX4 = 4,
		OdrXlTimeX8 = 8,
		OdrXlTimeX16 = 16,
		OdrXlTimeX24 = 24,
		OdrXlTimeX32 = 32,
		OdrXlTimeX64 = 64,
		OdrXlTimeX96 = 96,
		OdrXlTimeX128 = 128,
		OdrXlTimeX160 = 160,
		OdrXlTimeX192 = 192,
		OdrXlTimeX224 = 224,
		OdrXlTimeX256 = 256,
		OdrXlTimeX288 = 288,
		OdrXlTimeX320 = 320,
		OdrXlTimeX352 = 352,
		OdrXlTimeX384 = 384,
		OdrXlTimeX416 = 416,
		OdrXlTimeX448 = 448,
		OdrXlTimeX480 = 480,
	}

	/// <summary>
	/// The codes are sparse: 3 and 5 are not used, and 125 dps sits at 1, below 250 dps at 0. A
	/// cast of an arbitrary int such as 3 gives an unnamed value, and the order of the numbers is
	/// not the order of the ranges.
	/// </summary>
	public enum ImuGyroscopeFullScaleDefaultSet : int
	{
		e250Dps = 0,
		e125Dps = 1,
		e500Dps = 2,
		e1000Dps = 4,
		e2000Dps = 6,
	}

	/// <summary>
	/// This must stay identical to ImuGyroscopeFullScaleDefaultSet, including the gaps at 3 and 5.
	/// </summary>
	public enum ImuGyroscopeFullScales : int
	{
		e250Dps = 0,
		e125Dps = 1,
		e500Dps = 2,
		e1000Dps = 4,
		e2000Dps = 6,
	}

	/// <summary>
	/// Enable is 0 and Disable is 1. A default-initialized field therefore means Enable, and a bool
	/// cast to this enum gives the opposite of what it reads as.
	/// </summary>
	public enum ImuHighPerformanceModes : int
	{
		Enable = 0,
		Disable = 1,
	}

	public enum ImuMotionTypeDefaultSet : int
	{
		Inactive = 0,
		LocalMotion = 1,
		GlobalMotion = 2,
	}

	/// <summary>
	/// Codes 1 to 10 rise in rate, but e1Hz6 is 11, the slowest nonzero rate. Comparing codes does
	/// not compare rates. PowerDown at 0 is also the default value of the enum.
	/// </summary>
	public enum ImuOutputDataRateDefaultSet : int
	{
		PowerDown = 0,
		e12Hz5 = 1,
		e26Hz = 2,
		e52Hz = 3,
		e104Hz = 4,
		e208Hz = 5,
		e416Hz = 6,
		e833Hz = 7,
		e1kHz66 = 8,
		e3kHz33 = 9,
		e6kHz66 = 10,
		e1Hz6 = 11,
	}

	/// <summary>
	/// This must stay identical to ImuOutputDataRateDefaultSet, including e1Hz6 at 11.
	/// </summary>
	public enum ImuOutputDataRates : int
	{
		PowerDown = 0,
		e12Hz5 = 1,
		e26Hz = 2,
		e52Hz = 3,
		e104Hz = 4,
		e208Hz = 5,
		e416Hz = 6,
		e833Hz = 7,
		e1kHz66 = 8,
		e3kHz33 = 9,
		e6kHz66 = 10,
		e1Hz6 = 11,
	}

	/// <summary>
	/// Only one mode is defined, and it is also the default value 0.
	/// </summary>
	public enum ImuSensorModes : int
	{
		OnDemand = 0,
	}

	public enum ImuSensorTypes : int
	{
		RespiratoryRate = 0,
	}

	/// <summary>
	/// The bits differ from ImuSetControlFlagsV1aControlFlags. InhibitAutoSleep is 0x0002 here and
	/// 0x0200 there, so flags must not be cast between the two versions. Bit 0x0001 has no name in
	/// this version.
	/// </summary>
	[Flags]
	public enum ImuSetControlFlagsV1ControlFlags : int
	{
		None = 0x0000,
		InhibitAutoSleep = 0x0002,
		DisableAutoSleep = 0x0004,

		// Flags the wireless and remote connections (111) set, the first on the unnamed bit 0x0001.
		DisableAutoSleepReset = 0x0001,
		InterruptEnabledBitMask = 0x0008,
	}

	/// <summary>
	/// The V1a layout moves the sleep bits up to 0x0200 and 0x0400 and gives 0x0001 to
	/// ForceDoubleTapEnable. A V1 value sent through V1a would set the wrong bits. For example, V1
	/// InhibitAutoSleep, 0x0002, has no name in V1a.
	/// </summary>
	[Flags]
	public enum ImuSetControlFlagsV1aControlFlags : int
	{
		None = 0x0000,
		ForceDoubleTapEnable = 0x0001,
		InhibitAutoSleep = 0x0200,
		DisableAutoSleep = 0x0400,
	}

	/// <summary>
	/// Code 1 has no name. A received 1 casts to an unnamed value, so callers should treat anything
	/// other than Success as an error rather than matching only the named codes.
	/// </summary>
	public enum ImuStartStopStreamReturnCodes : int
	{
		Success = 0,
		NotReady = 0x0002,
		UnrecognizedId = 0x0003,
	}

	/// <summary>
	/// The only ID starts at 1. The default value 0 has no name here, unlike
	/// IssStreamIds.Unspecified.
	/// </summary>
	public enum ImuStreamIds : int
	{
		ImuAccelerometerAndGyroscope26Hz = 1,
	}

	/// <summary>
	/// This must stay identical to ImuTestModes. NormalOperation is 0, so a default-initialized
	/// field means no self test.
	/// </summary>
	public enum ImuTestModeDefaultSet : int
	{
		NormalOperation = 0,
		SelfTestDisable = 1,
		PositiveSelfTest = 2,
		NegativeSelfTest = 3,
	}

	public enum ImuTestModes : int
	{
		NormalOperation = 0,
		SelfTestDisable = 1,
		PositiveSelfTest = 2,
		NegativeSelfTest = 3,
	}

	/// <summary>
	/// PositiveOrNegative is a separate code (2), not Positive | Negative. These are not flags and
	/// must not be combined with bitwise operators.
	/// </summary>
	public enum ImuTriggerDirectionDefaultSet : int
	{
		Positive = 0,
		Negative = 1,
		PositiveOrNegative = 2,
	}

	/// <summary>
	/// These IDs are wire values with large gaps, for example nothing from 49 to 95 or from 150 to
	/// 164, and 34, 36 and 37 are missing. Do not renumber members or fill gaps, since each number
	/// selects an indicator on the device. Members are listed in ascending value order.
	/// </summary>
	public enum IndicatorIds : int
	{
		AccessoryStartStream = 14,
		AsbAccessoryVcDown = 18,
		AsbAccessoryVcMaximum = 19,
		AsbAccessoryVcMinimum = 20,
		DtmfWriteFail = 21,
		DtmfLock = 22,
		DtmfSuccess = 23,
		DtmfTimeout = 24,
		DtmfUnlock = 25,
		EnableNoiseControl = 26,
		LowBatteryShutdown = 27,
		LowBatteryWarning = 28,
		MemoryChangeTo1 = 29,
		MemoryChangeTo2 = 30,
		MemoryChangeTo3 = 31,
		MemoryChangeTo4 = 32,
		MemoryChangeTo5 = 33,
		Mute = 35,
		PowerOn = 38,
		RemoteControlPair = 39,
		TinnitusVcDefault = 40,
		TinnitusVcUp = 41,
		TinnitusVcMaximum = 42,
		TinnitusVcMinimum = 43,
		VcUp = 44,
		VcDefault = 45,
		VcMaximum = 46,
		VcMinimum = 47,
		Demo = 48,
		BalanceDefault = 96,
		BalanceMaximum = 97,
		BalanceUp = 98,
		BalanceMinimum = 99,
		TxPowerOff = 100,
		TxLowBatteryShutdown = 101,
		TxLowBatteryWarning = 102,
		PowerOff = 103,
		TxMute = 112,
		WiCrosStartStream = 113,
		WiCrosStopStream = 114,
		ReadyToAssist = 115,
		ConnectionFailure = 116,
		EmAlertSendFailed = 118,
		EmAlertSent = 119,
		EmAlertCancelled = 120,
		EmAlertDelivered = 121,
		AdaptiveTuningActivated = 123,
		TinnitusMute = 142,
		AsbAccessoryVcDefault = 143,
		TinnitusVcDown = 145,
		AsbAccessoryVcUp = 147,
		VcDown = 148,
		BalanceDown = 149,
		LeaStreamingVcDefault = 165,
		LeaStreamingVcUp = 166,
		LeaStreamingVcMinimum = 167,
		LeaStreamingVcDown = 168,
		LeaStreamingVcMaximum = 169,
		/// <summary>
		/// PowerOffRadio and PhoneLeftBehindAlert exceed 255, so IDs do not fit in a byte.
		/// </summary>
		PowerOffRadio = 259,
		PhoneLeftBehindAlert = 262,
	}

	/// <summary>
	/// The limit falls as the code rises. Code 0 is 1000 mA and code 3 is 333 mA.
	/// </summary>
	public enum InductorPeakCurrentLimitDefaultSet : int
	{
		e1000mA = 0,
		e750mA = 1,
		e500mA = 2,
		e333mA = 3,
	}

	/// <summary>
	/// Gain in dB is 6 times the code. Code 4 gives 24 dB, and 6 gives the largest, 36 dB.
	/// </summary>
	public enum InputSourceAmpGainDefaultSet : int
	{
		AmpGain0db = 0,
		AmpGain6db = 1,
		AmpGain12db = 2,
		AmpGain18db = 3,
		AmpGain24db = 4,
		AmpGain30db = 5,
		AmpGain36db = 6,
	}

	/// <summary>
	/// This must stay identical to InputSourceAmpGainDefaultSet, and the same 6 dB step applies.
	/// </summary>
	public enum InputSourceAmpGains : int
	{
		AmpGain0db = 0,
		AmpGain6db = 1,
		AmpGain12db = 2,
		AmpGain18db = 3,
		AmpGain24db = 4,
		AmpGain30db = 5,
		AmpGain36db = 6,
	}

	public enum IssStartStopStreamReturnCodes : int
	{
		Success = 0,
		NotReady = 0x0002,
		UnrecognizedId = 0x0003,
	}

	/// <summary>
	/// Unspecified (0) is the default value and is left out of IssStreamableStreamIds. Only values
	/// 1 and 2 can be used where a streamable ID is required.
	/// </summary>
	public enum IssStreamIds : int
	{
		Unspecified = 0,
		ImuAccelerometerAndGyroscope26Hz = 1,
		AudSoundLevelMeter = 2,
	}

	/// <summary>
	/// Values match IssStreamIds for the same names, so a cast between the two keeps its meaning
	/// for 1 and 2.
	/// </summary>
	public enum IssStreamableStreamIds : int
	{
		ImuAccelerometerAndGyroscope26Hz = 1,
		AudSoundLevelMeter = 2,
	}

	/// <summary>
	/// The underlying type is byte, unlike the int enums here. Invalid (0) is the default value,
	/// and ContextChanged is 0x04 with 1 to 3 unnamed.
	/// </summary>
	public enum LPIGroupEventCode : byte
	{
		Invalid = 0,
		ContextChanged = 0x04,
	}

	public enum LedFunctions : int
	{
		Off = 0,
		SolidOn = 1,
		Blink = 2,
		Alternate = 3,
	}

	public enum LedPatterns : int
	{
		Steady = 0,
	}

	public enum LedTypes : int
	{
		None = 0,
		Green = 1,
		Red = 2,
		Blinky = 3,
	}

	/// <summary>
	/// The default set covers codes 0 to 18 only. LocalUiEvents repeats these with the same numbers
	/// and adds more from 19.
	/// </summary>
	public enum LocalUiEventDefaultSet : int
	{
		PushButton1ShortPressRelease = 0,
		PushButton1ExtendedPress = 1,
		PushButton1ExtendedPressHold = 2,
		PushButton1ExtendedPressRelease = 3,
		PushButton2ShortPressRelease = 4,
		PushButton2ExtendedPress = 5,
		PushButton2ExtendedPressHold = 6,
		PushButton2ExtendedPressRelease = 7,
		PushButton3ShortPressRelease = 8,
		PushButton3ExtendedPress = 9,
		PushButton3ExtendedPressHold = 10,
		PushButton3ExtendedPressRelease = 11,
		DigitalRotarySwitch1Rotate = 12,
		DigitalRotarySwitch2Rotate = 13,
		GmrGmrActive = 14,
		GmrExtendedGmr = 15,
		GmrGmrInactive = 16,
		AnalogRotarySwitchRotate = 17,
		TapDoubleTap = 18,
	}

	/// <summary>
	/// Codes 0 to 18 must equal LocalUiEventDefaultSet. Medium and long press events (19 to 26)
	/// exist only here, so casting one of them to the default set gives an unnamed value.
	/// </summary>
	public enum LocalUiEvents : int
	{
		PushButton1ShortPressRelease = 0,
		PushButton1ExtendedPress = 1,
		PushButton1ExtendedPressHold = 2,
		PushButton1ExtendedPressRelease = 3,
		PushButton2ShortPressRelease = 4,
		PushButton2ExtendedPress = 5,
		PushButton2ExtendedPressHold = 6,
		PushButton2ExtendedPressRelease = 7,
		PushButton3ShortPressRelease = 8,
		PushButton3ExtendedPress = 9,
		PushButton3ExtendedPressHold = 10,
		PushButton3ExtendedPressRelease = 11,
		DigitalRotarySwitch1Rotate = 12,
		DigitalRotarySwitch2Rotate = 13,
		GmrGmrActive = 14,
		GmrExtendedGmr = 15,
		GmrGmrInactive = 16,
		AnalogRotarySwitchRotate = 17,
		TapDoubleTap = 18,
		PushButton1MediumPress = 19,
		PushButton1MediumPressRelease = 20,
		PushButton2MediumPress = 21,
		PushButton2MediumPressRelease = 22,
		PushButton1LongPress = 23,
		PushButton1LongPressRelease = 24,
		PushButton2LongPress = 25,
		PushButton2LongPressRelease = 26,

		// 065: the user-control demo's events of another generation
		ExtendedPress = 27,
		ExtendedPressReleased = 28,
		ExtendedPressReleasedAfterExtendedPressMaster = 29,
		ExtendedPressReleasedAfterExtendedPressSlave = 30,
		ExtendedPressReleasedAfterShortPressMaster = 31,
		ExtendedPressReleasedAfterShortPressSlave = 32,
		ShortPressReleasedAfterExtendedPressMaster = 33,
		ShortPressReleasedAfterExtendedPressSlave = 34,
		RotateGestureClockwise = 35,
		RotateGestureClockwiseSlave = 36,
		RotateGestureCounterClockwise = 37,
		Tap = 38,
	}

	/// <summary>
	/// Object IDs run 0 to 6 with no gaps. They must stay equal to LocalUiObjectIds.
	/// </summary>
	public enum LocalUiObjectIdDefaultSet : int
	{
		PushButton1 = 0,
		PushButton2 = 1,
		PushButton3 = 2,
		Gmr = 3,
		Tap = 4,
		DigitalRotarySwitch1 = 5,
		DigitalRotarySwitch2 = 6,
	}

	public enum LocalUiObjectIds : int
	{
		PushButton1 = 0,
		PushButton2 = 1,
		PushButton3 = 2,
		Gmr = 3,
		Tap = 4,
		DigitalRotarySwitch1 = 5,
		DigitalRotarySwitch2 = 6,
	}

	/// <summary>
	/// IDs 0 to 50 are contiguous, and Undefined is the default value 0. The last five use large
	/// values well outside that range, so a range check such as id &lt;= 50 excludes them.
	/// </summary>
	public enum LogFileIds : int
	{
		Undefined = 0,
		NewBattery = 1,
		TestModality = 2,
		DfuAgentProgress = 3,
		ActivityStepsModality = 4,
		ContinuousHeartRateModality = 5,
		PeriodicHeartRateModality = 6,
		PeriodicSpO2Modality = 7,
		PeriodicTemperatureModality = 8,
		ActivityClassificationModality = 9,
		PeriodicRespiratoryRateModality = 10,
		ActiveMemoryShortPeriodModality = 11,
		ActiveMemoryLongPeriodModality = 12,
		ActiveMemoryUponTriggerModality = 13,
		InputLevelsShortPeriodModality = 14,
		InputLevelsLongPeriodModality = 15,
		InputLevelsUponTriggerModality = 16,
		AdvancedEnvironmentClassificationsShortPeriodModality = 17,
		AdvancedEnvironmentClassificationsLongPeriodModality = 18,
		NoiseFloorLevelsShortPeriodModality = 19,
		NoiseFloorLevelsLongPeriodModality = 20,
		NoiseFloorLevelsUponTriggerModality = 21,
		EnvelopeDynamicsShortPeriodModality = 22,
		EnvelopeDynamicsLongPeriodModality = 23,
		EnvelopeDynamicsUponTriggerModality = 24,
		AdjustmentsShortPeriodModality = 25,
		AdjustmentsLongPeriodModality = 26,
		ImuShortPeriodModality = 27,
		ImuLongPeriodModality = 28,
		ImuUponTriggerModality = 29,
		TinnitusShortPeriodModality = 30,
		TinnitusLongPeriodModality = 31,
		FeedbackCancellerShortPeriodModality = 32,
		FeedbackCancellerLongPeriodModality = 33,
		FeedbackCancellerUponTriggerModality = 34,
		NoiseReductionShortPeriodModality = 35,
		NoiseReductionLongPeriodModality = 36,
		NoiseReductionUponTriggerModality = 37,
		MultiChannelExpansionAndCompressionOutputLimitingGainShortPeriodModality = 38,
		MultiChannelExpansionAndCompressionOutputLimitingGainLongPeriodModality = 39,
		MultiChannelExpansionAndCompressionOutputLimitingGainUponTriggerModality = 40,
		BatteryVoltageShortPeriodModality = 41,
		BatteryVoltageLongPeriodModality = 42,
		AdaptiveTuningUponTrigger = 43,
		AdaptiveTuningAccumulatedShortPeriodModality = 44,
		AdaptiveTuningAccumulatedLongPeriodModality = 45,
		OwnVoiceDetectionShortPeriodModality = 46,
		OwnVoiceDetectionLongPeriodModality = 47,
		SystemShortPeriodModality = 48,
		SystemLongPeriodModality = 49,
		SleepMonitorModality = 50,
		BatteryUsage = 0x4255,
		Exception = 0x4578,
		ImageSegment = 0x4953,
		SystemEvent = 0x5345,
		WirelessPerformance = 0x5750,
	}

	/// <summary>
	/// Voltage in mV is 500 + 25 × code. Code 20 gives 1000 mV and code 180 gives 5000 mV, the top
	/// of the set. Codes above 180 have no name.
	/// </summary>
	public enum LowDropoutVoltageDefaultSet : int
	{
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
		e1725mV = 49,
		e1750mV = 50,
		e1775mV = 51,
		e1800mV = 52,
		e1825mV = 53,
		e1850mV = 54,
		e1875mV = 55,
		e1900mV = 56,
		e1925mV = 57,
		e1950mV = 58,
		e1975mV = 59,
		e2000mV = 60,
		e2025mV = 61,
		e2050mV = 62,
		e2075mV = 63,
		e2100mV = 64,
		e2125mV = 65,
		e2150mV = 66,
		e2175mV = 67,
		e2200mV = 68,
		e2225mV = 69,
		e2250mV = 70,
		e2275mV = 71,
		e2300mV = 72,
		e2325mV = 73,
		e2350mV = 74,
		e2375mV = 75,
		e2400mV = 76,
		e2425mV = 77,
		e2450mV = 78,
		e2475mV = 79,
		e2500mV = 80,
		e2525mV = 81,
		e2550mV = 82,
		e2575mV = 83,
		e2600mV = 84,
		e2625mV = 85,
		e2650mV = 86,
		e2675mV = 87,
		e2700mV = 88,
		e2725mV = 89,
		e2750mV = 90,
		e2775mV = 91,
		e2800mV = 92,
		e2825mV = 93,
		e2850mV = 94,
		e2875mV = 95,
		e2900mV = 96,
		e2925mV = 97,
		e2950mV = 98,
		e2975mV = 99,
		e3000mV = 100,
		e3025mV = 101,
		e3050mV = 102,
		e3075mV = 103,
		e3100mV = 104,
		e3125mV = 105,
		e3150mV = 106,
		e3175mV = 107,
		e3200mV = 108,
		e3225mV = 109,
		e3250mV = 110,
		e3275mV = 111,
		e3300mV = 112,
		e3325mV = 113,
		e3350mV = 114,
		e3375mV = 115,
		e3400mV = 116,
		e3425mV = 117,
		e3450mV = 118,
		e3475mV = 119,
		e3500mV = 120,
		e3525mV = 121,
		e3550mV = 122,
		e3575mV = 123,
		e3600mV = 124,
		e3625mV = 125,
		e3650mV = 126,
		e3675mV = 127,
		e3700mV = 128,
		e3725mV = 129,
		e3750mV = 130,
		e3775mV = 131,
		e3800mV = 132,
		e3825mV = 133,
		e3850mV = 134,
		e3875mV = 135,
		e3900mV = 136,
		e3925mV = 137,
		e3950mV = 138,
		e3975mV = 139,
		e4000mV = 140,
		e4025mV = 141,
		e4050mV = 142,
		e4075mV = 143,
		e4100mV = 144,
		e4125mV = 145,
		e4150mV = 146,
		e4175mV = 147,
		e4200mV = 148,
		e4225mV = 149,
		e4250mV = 150,
		e4275mV = 151,
		e4300mV = 152,
		e4325mV = 153,
		e4350mV = 154,
		e4375mV = 155,
		e4400mV = 156,
		e4425mV = 157,
		e4450mV = 158,
		e4475mV = 159,
		e4500mV = 160,
		e4525mV = 161,
		e4550mV = 162,
		e4575mV = 163,
		e4600mV = 164,
		e4625mV = 165,
		e4650mV = 166,
		e4675mV = 167,
		e4700mV = 168,
		e4725mV = 169,
		e4750mV = 170,
		e4775mV = 171,
		e4800mV = 172,
		e4825mV = 173,
		e4850mV = 174,
		e4875mV = 175,
		e4900mV = 176,
		e4925mV = 177,
		e4950mV = 178,
		e4975mV = 179,
		e5000mV = 180,
	}

	/// <summary>
	/// Success is 0, and 1 to 14 are contiguous error codes. Any nonzero value is a failure.
	/// </summary>
	public enum LpiErrorCodes : int
	{
		Success = 0,
		ProgrammingModeLocked = 1,
		Initializing = 2,
		AccessDenied = 3,
		ParameterNotFound = 4,
		IndexOutOfRange = 5,
		ValueOutOfRange = 6,
		BatteryTooLow = 7,
		ContextNotFound = 8,
		EnumItemNotFound = 9,
		NotAnEnum = 10,
		InvalidFloatConversion = 11,
		InvalidSigned = 12,
		GroupNotFound = 13,
		ContextNotAfs = 14,
	}

	/// <summary>
	/// e8Seconds is code 0, so a default-initialized field means 8 seconds, not the shorter time.
	/// </summary>
	public enum ManualResetTimeDefaultSet : int
	{
		e8Seconds = 0,
		e3Seconds3 = 1,
	}

	/// <summary>
	/// Block sizes rise with the code, from SmallBlock at 0 to BigBlock at 2.
	/// </summary>
	public enum MemoryPoolIdDefaultSet : int
	{
		SmallBlock = 0,
		MediumBlock = 1,
		BigBlock = 2,
	}
}
