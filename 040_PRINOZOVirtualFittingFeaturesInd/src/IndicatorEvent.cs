using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// String-backed enumeration of indicator events; the string passed to the constructor is the
    /// event name, not always the property name.
    /// </summary>
    public class IndicatorEvent : StringEnumerationBase<IndicatorEvent>
    {
        public IndicatorEvent()
        {
        }

        public IndicatorEvent(string indicatorEvent)
            : base(indicatorEvent)
        {
        }

        /// <summary>
        /// Checks whether the given event is one of the volume control indicator events.
        /// </summary>
        public bool IsVolumeControlIndicator =>
            this == VCMin || this == VCMax || this == VCIncrease || this == VCDecrease || this == VCProgrammed ||
            this == VCSteps;

        /// <summary>
        /// Checks whether the given event is one of the volume control default indicator events.
        /// </summary>
        public bool IsDefaultVcIndicator => this == BalanceHome || this == TinnitusHome || this == VCProgrammed;

        /// <summary>
        /// Checks whether the given event is one of the tinnitus indicator events.
        /// </summary>
        public bool IsTinnitusIndicator => this == TinnitusMax || this == TinnitusMin || this == TinnitusHome ||
            this == TinnitusSteps || this == TinnitusIncrease || this == TinnitusDecrease;

        /// <summary>
        /// Checks whether the given event is the tinnitus maximum indicator event.
        /// </summary>
        public bool IsTinnitusMaxIndicator => this == TinnitusMax;

        /// <summary>
        /// Checks whether the given event is one of the balance indicator events.
        /// </summary>
        public bool IsBalanceIndicator => this == BalanceMax || this == BalanceMin || this == BalanceHome ||
            this == BalanceSteps || this == BalanceIncrease || this == BalanceDecrease;

        /// <summary>
        /// Checks whether the given event is one of the cros stream indicator events.
        /// </summary>
        public bool IsCrosStreamIndicator => this == CrosStreamStart || this == CrosStreamStop;

        /// <summary>
        /// Checks whether the given event is one of the accessory stream indicator events.
        /// </summary>
        public bool IsAccessoryStreamIndicator => this == AccessoryStreamStartStream ||
            this == AccessoryStreamVolumeMax || this == AccessoryStreamVolumeMin || this == AccessoryStreamVolumeSteps;

        /// <summary>
        /// Checks whether the given event is one of the volume control/balance/tinnitus increase indicator events.
        /// </summary>
        public bool IsIncreaseIndicator => this == VCIncrease || this == BalanceIncrease || this == TinnitusIncrease;

        /// <summary>
        /// Checks whether the given event is one of the volume control/balance/tinnitus decrease indicator events.
        /// </summary>
        public bool IsDecreaseIndicator => this == VCDecrease || this == BalanceDecrease || this == TinnitusDecrease;

        /// <summary>
        /// Checks whether the given event is one of the volume control/balance/tinnitus maximum indicator events.
        /// </summary>
        public bool IsMaxIndicator => this == VCMax || this == BalanceMax || this == TinnitusMax;

        /// <summary>
        /// Checks whether the given event is one of the volume control/balance/tinnitus minimum indicator events.
        /// </summary>
        public bool IsMinIndicator => this == VCMin || this == BalanceMin || this == TinnitusMin;

        /// <summary>
        /// Checks whether the given event should play a sound after playing the original indicator event for the
        /// CROS transmitter. If the indicator returns true for this, then a "_cros" event string should exist in
        /// the event string map file (e.g., "PowerOff_cros").
        /// </summary>
        public bool HasPostCueForCrosTransmitter => this == PowerOff || this == LowBattery || this == Mute;

        /// <summary>
        /// Checks whether the given event is one of the personal assistant indicator events.
        /// </summary>
        public bool IsPersonalAssistantIndicator =>
            this == PersonalAssistantReadyToAssist || this == PersonalAssistantCommunicationFailure;

        /// <summary>
        /// Checks whether the given event is one of the tuning assistant indicator events.
        /// </summary>
        public bool IsTuningAssistantIndicator => this == TuningAssistantActivateODAT;

        /// <summary>
        /// Checks whether the given event is the offline mode indicator event.
        /// </summary>
        public bool IsOfflineModeIndicator => this == OfflineMode;

        /// <summary>
        /// Checks whether the given event is one of the fall management indicator events.
        /// </summary>
        public bool IsFallManagementIndicator => this.IsAnyOf(FallManagementIndicators);

        /// <summary>
        /// Fall management indicator events
        /// </summary>
        public static IEnumerable<IndicatorEvent> FallManagementIndicators => new[]
        {
            EmergencyManagementAlertSent,
            EmergencyManagementAlertReceived,
            EmergencyManagementAlertCanceled,
            EmergencyManagementCommunicationFailure,
        };

        /// <summary>
        /// Returns true if the indicator should show a speech style list cell, false otherwise.
        /// </summary>
        /// <param name="isPiccolo">
        /// Whether or not the indicator is being queried from the Piccolo view model.  Because the Piccolo and
        /// Speed apps have a different speech style list cell for the volume control indicators (i.e., one for
        /// all three VC indicator events vs. one per VC indicator event), this parameter is necessary.
        /// </param>
        public bool HasSpeechStyle(bool isPiccolo) =>
            isPiccolo
                ? this.IsAnyOf(PiccoloIndicatorsWithSpeechStyle)
                : this.IsAnyOf(IndicatorsWithSpeechStyle);

        /// <summary>
        /// Returns true if the indicator should show both speech and tone style list cells, false otherwise.
        /// </summary>
        /// <param name="isPiccolo">
        /// Whether or not the indicator is being queried from the Piccolo view model.  Because the Piccolo and
        /// Speed apps have a different speech style list cell for the volume control indicators (i.e., one for
        /// all three VC indicator events vs. one per VC indicator event), this parameter is necessary.
        /// </param>
        public bool HasSpeechAndToneStyles(bool isPiccolo) =>
            isPiccolo
                ? this == LowBattery || this == MemoryChange || IsVolumeControlIndicator
                : this == LowBattery || this == MemoryChange;

        /// <summary>
        /// Indicator events with speech style
        /// </summary>
        public static IEnumerable<IndicatorEvent> IndicatorsWithSpeechStyle =>
            new[]
            {
                EmergencyManagementAlertSent,
                EmergencyManagementAlertReceived,
                EmergencyManagementAlertCanceled,
                MemoryChange,
                LowBattery,
            };

        /// <summary>
        /// Piccolo indicator events with speech style
        /// </summary>
        public static IEnumerable<IndicatorEvent> PiccoloIndicatorsWithSpeechStyle =>
            new[]
            {
                EmergencyManagementAlertSent,
                EmergencyManagementAlertReceived,
                EmergencyManagementAlertCanceled,
                EmergencyManagementCommunicationFailure,
                MemoryChange,
                LowBattery,
                VCMax,
                VCMin,
                VCIncrease,
                VCDecrease,
                VCProgrammed,
            };

        /// <summary>
        /// TinnitusIncrease, TinnitusDecrease, BalanceIncrease and BalanceDecrease use strings that
        /// differ from their property names, so code that switches on nameof against the event
        /// string will not match those four.
        /// </summary>
        public static IndicatorEvent AccessoryStreamStartStream { get; } = new("AccessoryStreamStartStream");
        public static IndicatorEvent AccessoryStreamVolumeMax { get; } = new("AccessoryStreamVolumeMax");
        public static IndicatorEvent AccessoryStreamVolumeMin { get; } = new("AccessoryStreamVolumeMin");
        public static IndicatorEvent AccessoryStreamVolumeSteps { get; } = new("AccessoryStreamVolumeSteps");
        public static IndicatorEvent LowBattery { get; } = new("LowBattery");
        public static IndicatorEvent Shutdown { get; } = new("Shutdown");
        public static IndicatorEvent MobileNotification { get; } = new("MobileNotification");
        public static IndicatorEvent ComfortBoost { get; } = new("ComfortBoost");
        public static IndicatorEvent Mute { get; } = new("Mute");
        public static IndicatorEvent FavoriteButton { get; } = new("FavoriteButton");
        public static IndicatorEvent CellPhone { get; } = new("CellPhone");
        public static IndicatorEvent T2Wake { get; } = new("T2Wake");
        public static IndicatorEvent TruLink { get; } = new("TruLink");
        public static IndicatorEvent PowerOn { get; } = new("PowerOn");
        public static IndicatorEvent PowerOff { get; } = new("PowerOff");
        public static IndicatorEvent MemoryChange { get; } = new("MemoryChange");
        public static IndicatorEvent Telephone { get; } = new("Telephone");
        public static IndicatorEvent SelfCheckPass { get; } = new("SelfCheckPass");
        public static IndicatorEvent SelfCheckFail { get; } = new("SelfCheckFail");
        /// <summary>
        /// The six VC events below make up IsVolumeControlIndicator; VCProgrammed is also a default
        /// VC indicator, so one event can sit in more than one group.
        /// </summary>
        public static IndicatorEvent VCMax { get; } = new("VCMax");
        public static IndicatorEvent VCMin { get; } = new("VCMin");
        public static IndicatorEvent VCIncrease { get; } = new("VCIncrease");
        public static IndicatorEvent VCDecrease { get; } = new("VCDecrease");
        public static IndicatorEvent VCProgrammed { get; } = new("VCProgrammed");
        public static IndicatorEvent VCSteps { get; } = new("VCSteps");
        public static IndicatorEvent AppointmentReminder { get; } = new("AppointmentReminder");
        public static IndicatorEvent TinnitusMax { get; } = new("TinnitusMax");
        public static IndicatorEvent TinnitusMin { get; } = new("TinnitusMin");
        public static IndicatorEvent TinnitusHome { get; } = new("TinnitusHome");
        public static IndicatorEvent TinnitusSteps { get; } = new("TinnitusSteps");
        public static IndicatorEvent TinnitusIncrease { get; } = new("TinnitusVolumeIncrease");
        public static IndicatorEvent TinnitusDecrease { get; } = new("TinnitusVolumeDecrease");
        public static IndicatorEvent BalanceMax { get; } = new("BalanceMax");
        public static IndicatorEvent BalanceMin { get; } = new("BalanceMin");
        /// <summary>
        /// BalanceHome and TinnitusHome count as default VC indicators while also belonging to the
        /// balance and tinnitus groups.
        /// </summary>
        public static IndicatorEvent BalanceHome { get; } = new("BalanceHome");
        public static IndicatorEvent BalanceSteps { get; } = new("BalanceSteps");
        public static IndicatorEvent BalanceIncrease { get; } = new("BalanceTowardsTransmitter");
        public static IndicatorEvent BalanceDecrease { get; } = new("BalanceTowardsReceiver");
        public static IndicatorEvent CrosStreamStart { get; } = new("CrosStreamStart");
        public static IndicatorEvent CrosStreamStop { get; } = new("CrosStreamStop");
        public static IndicatorEvent GenericFail { get; } = new("GenericFail");
        /// <summary>
        /// A CROS transmitter's own indicators, stored apart from the receiver's (the feature data keys that
        /// begin with "PrivateTransmitter"); CueLevelData matches their strings with nameof.
        /// </summary>
        public static IndicatorEvent PrivateTransmitterLowBattery { get; } = new("PrivateTransmitterLowBattery");
        public static IndicatorEvent PrivateTransmitterMute { get; } = new("PrivateTransmitterMute");
        public static IndicatorEvent PrivateTransmitterPowerOff { get; } = new("PrivateTransmitterPowerOff");
        /// <summary>
        /// The four EmergencyManagement events are listed in FallManagementIndicators and grouped
        /// by GetGroupId through a nameof switch, so their strings must stay equal to their
        /// property names.
        /// </summary>
        public static IndicatorEvent EmergencyManagementAlertCanceled { get; } = new("EmergencyManagementAlertCanceled");
        public static IndicatorEvent EmergencyManagementAlertReceived { get; } = new("EmergencyManagementAlertReceived");
        public static IndicatorEvent EmergencyManagementAlertSent { get; } = new("EmergencyManagementAlertSent");

        public static IndicatorEvent EmergencyManagementCommunicationFailure { get; } =
            new("EmergencyManagementCommunicationFailure");

        /// <summary>
        /// DtmfLock and MobileNotification are excluded when setting the default level.
        /// </summary>
        public static IndicatorEvent DtmfLock { get; } = new("DtmfLock");
        public static IndicatorEvent OfflineMode { get; } = new("OfflineMode");
        public static IndicatorEvent PersonalAssistantReadyToAssist { get; } = new("PersonalAssistantReadyToAssist");

        public static IndicatorEvent PersonalAssistantCommunicationFailure { get; } =
            new("PersonalAssistantCommunicationFailure");

        public static IndicatorEvent TuningAssistantActivateODAT { get; } = new("TuningAssistantActivateODAT");
        public static IndicatorEvent PhoneLeftBehind { get; } = new("PhoneLeftBehind");
        public static IndicatorEvent CallWaiting { get; } = new("CallWaiting");
    }

    /// <summary>
    /// Extensions over sequences of indicator events.
    /// </summary>
    public static class IndicatorEventExtensions
    {
        /// <summary>
        /// Returns whether the given indicator event enumerable contains any "volume control" indicators.
        /// </summary>
        public static bool ContainsAnyVolumeControlIndicators(this IEnumerable<IndicatorEvent> indicatorEvents)
        {
            // Returns false for an empty sequence; stops at the first VC event found.
            return indicatorEvents.Any(indicatorEvent => indicatorEvent.IsVolumeControlIndicator);
        }
    }
}
