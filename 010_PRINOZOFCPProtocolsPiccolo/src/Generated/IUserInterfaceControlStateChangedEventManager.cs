using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event ControlStateChanged.
	/// </summary>
	/// <remarks>
	/// Notification that a UI control has changed state.
	/// </remarks>
	public interface IUserInterfaceControlStateChangedEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event ControlStateChanged.
		/// </summary>
		event EventHandler<IUiControlStateChangedV1Notification> ControlStateChangedReceived;
		/// <summary>
		/// Event AccessoryStreamingVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiAccessoryStreamingVolumeControlStateChangedV1Notification> AccessoryStreamingVolumeControlStateChangedReceived;
		/// <summary>
		/// Event AdaptiveTuningControlStateChanged.
		/// </summary>
		event EventHandler<IUiAdaptiveTuningControlStateChangedV1Notification> AdaptiveTuningControlStateChangedReceived;
		/// <summary>
		/// Event AdaptiveTuningControlStateChanged_v2.
		/// </summary>
		event EventHandler<IUiAdaptiveTuningControlStateChangedV2Notification> AdaptiveTuningControlStateChangedV2Received;
		/// <summary>
		/// Event AshaStreamingVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiAshaStreamingVolumeControlStateChangedV1Notification> AshaStreamingVolumeControlStateChangedReceived;
		/// <summary>
		/// Event BalanceControlStateChanged.
		/// </summary>
		event EventHandler<IUiBalanceControlStateChangedV1Notification> BalanceControlStateChangedReceived;
		/// <summary>
		/// Event EqualizerBassControlStateChanged.
		/// </summary>
		event EventHandler<IUiEqualizerBassControlStateChangedV1Notification> EqualizerBassControlStateChangedReceived;
		/// <summary>
		/// Event EqualizerMiddleControlStateChanged.
		/// </summary>
		event EventHandler<IUiEqualizerMiddleControlStateChangedV1Notification> EqualizerMiddleControlStateChangedReceived;
		/// <summary>
		/// Event EqualizerTrebleControlStateChanged.
		/// </summary>
		event EventHandler<IUiEqualizerTrebleControlStateChangedV1Notification> EqualizerTrebleControlStateChangedReceived;
		/// <summary>
		/// Event GassVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiGassVolumeControlStateChangedV1Notification> GassVolumeControlStateChangedReceived;
		/// <summary>
		/// Event IsoStreamingVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiIsoStreamingVolumeControlStateChangedV1Notification> IsoStreamingVolumeControlStateChangedReceived;
		/// <summary>
		/// Event LeaStreamingVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiLeaStreamingVolumeControlStateChangedV1Notification> LeaStreamingVolumeControlStateChangedReceived;
		/// <summary>
		/// Event LeAudioStreamingVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiLeAudioStreamingVolumeControlStateChangedV1Notification> LeAudioStreamingVolumeControlStateChangedReceived;
		/// <summary>
		/// Event MemoryControlStateChanged.
		/// </summary>
		event EventHandler<IUiMemoryControlStateChangedV1Notification> MemoryControlStateChangedReceived;
		/// <summary>
		/// Event MicrophoneVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiMicrophoneVolumeControlStateChangedV1Notification> MicrophoneVolumeControlStateChangedReceived;
		/// <summary>
		/// Event NoiseReductionControlStateChanged.
		/// </summary>
		event EventHandler<IUiNoiseReductionControlStateChangedV1Notification> NoiseReductionControlStateChangedReceived;
		/// <summary>
		/// Event PowerControlStateChanged.
		/// </summary>
		event EventHandler<IUiPowerControlStateChangedV1Notification> PowerControlStateChangedReceived;
		/// <summary>
		/// Event PvaControlStateChanged.
		/// </summary>
		event EventHandler<IUiPvaControlStateChangedV1Notification> PvaControlStateChangedReceived;
		/// <summary>
		/// Event SelfCheckControlStateChanged.
		/// </summary>
		event EventHandler<IUiSelfCheckControlStateChangedV1Notification> SelfCheckControlStateChangedReceived;
		/// <summary>
		/// Event Streaming2ControlStateChanged.
		/// </summary>
		event EventHandler<IUiStreaming2ControlStateChangedV1Notification> Streaming2ControlStateChangedReceived;
		/// <summary>
		/// Event StreamingControlStateChanged/a.
		/// </summary>
		event EventHandler<IUiStreamingControlStateChangedV1aNotification> StreamingControlStateChangedV1aReceived;
		/// <summary>
		/// Event StreamingControlStateChanged/b.
		/// </summary>
		event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification> StreamingControlStateChangedV1bStreamingControlDeviceListReceived;
		/// <summary>
		/// Event StreamingControlStateChanged/b.
		/// </summary>
		event EventHandler<IUiStreamingControlStateChangedV1bStreamingControlNotification> StreamingControlStateChangedV1bStreamingControlReceived;
		/// <summary>
		/// Event StreamingControlStateChanged/base.
		/// </summary>
		event EventHandler<IUiStreamingControlStateChangedV1Notification> StreamingControlStateChangedReceived;
		/// <summary>
		/// Event StreamingEqualizerBassControlStateChanged.
		/// </summary>
		event EventHandler<IUiStreamingEqualizerBassControlStateChangedV1Notification> StreamingEqualizerBassControlStateChangedReceived;
		/// <summary>
		/// Event StreamingEqualizerMiddleControlStateChanged.
		/// </summary>
		event EventHandler<IUiStreamingEqualizerMiddleControlStateChangedV1Notification> StreamingEqualizerMiddleControlStateChangedReceived;
		/// <summary>
		/// Event StreamingEqualizerTrebleControlStateChanged.
		/// </summary>
		event EventHandler<IUiStreamingEqualizerTrebleControlStateChangedV1Notification> StreamingEqualizerTrebleControlStateChangedReceived;
		/// <summary>
		/// Event TinnitusVolumeControlStateChanged.
		/// </summary>
		event EventHandler<IUiTinnitusVolumeControlStateChangedV1Notification> TinnitusVolumeControlStateChangedReceived;
		/// <summary>
		/// Event WindReductionControlStateChanged.
		/// </summary>
		event EventHandler<IUiWindReductionControlStateChangedV1Notification> WindReductionControlStateChangedReceived;
	}
}
