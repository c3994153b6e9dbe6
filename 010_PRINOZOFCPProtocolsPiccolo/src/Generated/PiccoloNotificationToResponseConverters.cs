/*
 * Rebuilds typed Get-response objects from change notifications without another device query. Each
 * extension method passes the notification's fields to the matching notification type's static
 * ToBytes, copies the result into an array, drops the first two bytes and hands the rest, as an
 * ArraySegment, to the response type's constructor. No state is shared, so every method depends
 * only on its argument and can be called in any order. Many overloads share a name such as
 * ToV1Response: the compiler picks one by the notification's static interface type, and the method
 * name picks the response version. Where versions differ, the payload bytes are handed over
 * unchanged and the response constructor decides how to read them.
 */
using System;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public static class PiccoloNotificationToResponseConverters
    {
        /// <summary>
        /// The notification's properties are passed to ToBytes in the order shown, and that order
        /// must match the parameters of AudControlsChangedV1Notification.ToBytes. Two arguments of
        /// the same type could be swapped without a compile error and would put one flag's value in
        /// the other's place. A null notification fails with NullReferenceException at the first
        /// property read, because an extension method does not check its receiver.
        /// </summary>
        public static IAudGetControlFlagsV1Response ToV1Response(this IAudControlsChangedV1Notification notification)
        {
            // ToArray turns whatever sequence ToBytes yields into an array, so its length is known
            // when the segment below is sized.
            var responseMessage = AudControlsChangedV1Notification.ToBytes(notification.InhibitAudioOutput, notification.InhibitDtmfDetection, notification.ForceIndicatorLevel, notification.ForceDirectionalityCheck).ToArray();
            var responsData = responseMessage.ToArray();

            // The segment starts at index 2 and spans Length - 2 bytes. For a 6-byte encoding it
            // covers indexes 2 to 5, which is four bytes. An encoding shorter than two bytes makes
            // the ArraySegment constructor throw ArgumentOutOfRangeException. The constructor's
            // out value is discarded, so this method reports nothing about how the response judged
            // the bytes.
            return new AudGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Eight status fields, Ready through TelecoilActive, are encoded in ToBytes' parameter
        /// order. The response is built only from those bytes and never sees the notification
        /// object itself.
        /// </summary>
        public static IAudGetStatusV1Response ToV1Response(this IAudStatusChangedV1Notification notification)
        {
            var responseMessage = AudStatusChangedV1Notification.ToBytes(notification.Ready, notification.CalibrationInProgress, notification.ToneInProgress, notification.IndicatorInProgress, notification.TtsActive, notification.AppletInProgress, notification.RealTimeDataInProgress, notification.TelecoilActive).ToArray();
            var responsData = responseMessage.ToArray();

            return new AudGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The Debug, Dfu, Em and Mm control conversions each encode only Inhibit and Force, and
        /// each goes through its own subsystem's ToBytes and response class.
        /// </summary>
        public static IDebugGetControlFlagsV1Response ToV1Response(this IDebugControlsChangedV1Notification notification)
        {
            var responseMessage = DebugControlsChangedV1Notification.ToBytes(notification.Inhibit, notification.Force).ToArray();
            var responsData = responseMessage.ToArray();

            return new DebugGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Along with six status flags, ClientId, GrantedId and PreviousId are encoded. The
        /// response therefore reads the three ids from the positions where
        /// DevStatusChangedV1Notification.ToBytes writes them.
        /// </summary>
        public static IDevGetStatusV1Response ToV1Response(this IDevStatusChangedV1Notification notification)
        {
            var responseMessage = DevStatusChangedV1Notification.ToBytes(notification.Ready, notification.ProgrammingMode, notification.NvmWriteError, notification.Exception, notification.ProgrammingModeForceReinit, notification.ProgrammingModeForceExit, notification.ClientId, notification.GrantedId, notification.PreviousId).ToArray();
            var responsData = responseMessage.ToArray();

            return new DevGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Same two-field shape as the Debug conversion, routed through the Dfu types.
        /// </summary>
        public static IDfuGetControlFlagsV1Response ToV1Response(this IDfuControlsChangedV1Notification notification)
        {
            var responseMessage = DfuControlsChangedV1Notification.ToBytes(notification.Inhibit, notification.Force).ToArray();
            var responsData = responseMessage.ToArray();

            return new DfuGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Both sides are version a here. The five fields, including ParcelWriteInProgress, are
        /// encoded by the V1a notification type and read back as a V1a response.
        /// </summary>
        public static IDfuGetStatusV1aResponse ToV1aResponse(this IDfuStatusChangedV1aNotification notification)
        {
            var responseMessage = DfuStatusChangedV1aNotification.ToBytes(notification.Ready, notification.RequestInProgress, notification.ParcelWriteInProgress, notification.State, notification.Error).ToArray();
            var responsData = responseMessage.ToArray();

            return new DfuGetStatusV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Uses the same V1a encoding as the method above, ParcelWriteInProgress included, but
        /// gives the bytes to the V1 response constructor. Which of those bytes the V1 response
        /// reads is decided by that type.
        /// </summary>
        public static IDfuGetStatusV1Response ToV1Response(this IDfuStatusChangedV1aNotification notification)
        {
            var responseMessage = DfuStatusChangedV1aNotification.ToBytes(notification.Ready, notification.RequestInProgress, notification.ParcelWriteInProgress, notification.State, notification.Error).ToArray();
            var responsData = responseMessage.ToArray();

            return new DfuGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The V1 notification has no ParcelWriteInProgress, so only Ready, RequestInProgress,
        /// State and Error are encoded before the bytes reach the V1a response.
        /// </summary>
        public static IDfuGetStatusV1aResponse ToV1aResponse(this IDfuStatusChangedV1Notification notification)
        {
            var responseMessage = DfuStatusChangedV1Notification.ToBytes(notification.Ready, notification.RequestInProgress, notification.State, notification.Error).ToArray();
            var responsData = responseMessage.ToArray();

            return new DfuGetStatusV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The same-version pairing for Dfu status: a four-field V1 encoding into the V1 response.
        /// </summary>
        public static IDfuGetStatusV1Response ToV1Response(this IDfuStatusChangedV1Notification notification)
        {
            var responseMessage = DfuStatusChangedV1Notification.ToBytes(notification.Ready, notification.RequestInProgress, notification.State, notification.Error).ToArray();
            var responsData = responseMessage.ToArray();

            return new DfuGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Em control flags follow the same Inhibit and Force pattern, with the bytes going to
        /// EmGetControlFlagsV1Response.
        /// </summary>
        public static IEmGetControlFlagsV1Response ToV1Response(this IEmControlsChangedV1Notification notification)
        {
            var responseMessage = EmControlsChangedV1Notification.ToBytes(notification.Inhibit, notification.Force).ToArray();
            var responsData = responseMessage.ToArray();

            return new EmGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Imu controls carry three fields, encoded as InhibitAutoSleep, DisableAutoSleep, then
        /// ForceDoubleTapEnable.
        /// </summary>
        public static IImuGetControlFlagsV1Response ToV1Response(this IImuControlsChangedV1Notification notification)
        {
            var responseMessage = ImuControlsChangedV1Notification.ToBytes(notification.InhibitAutoSleep, notification.DisableAutoSleep, notification.ForceDoubleTapEnable).ToArray();
            var responsData = responseMessage.ToArray();

            return new ImuGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Only Ready and StreamReady make up the Imu status payload.
        /// </summary>
        public static IImuGetStatusV1Response ToV1Response(this IImuStatusChangedV1Notification notification)
        {
            var responseMessage = ImuStatusChangedV1Notification.ToBytes(notification.Ready, notification.StreamReady).ToArray();
            var responsData = responseMessage.ToArray();

            return new ImuGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Mm control flags use the two-field Inhibit and Force encoding.
        /// </summary>
        public static IMmGetControlFlagsV1Response ToV1Response(this IMmControlsChangedV1Notification notification)
        {
            var responseMessage = MmControlsChangedV1Notification.ToBytes(notification.Inhibit, notification.Force).ToArray();
            var responsData = responseMessage.ToArray();

            return new MmGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Nfmi controls encode InhibitWireless, ForceReset and ForceStayAlive, in that order.
        /// </summary>
        public static INfmiGetControlFlagsV1Response ToV1Response(this INfmiControlsChangedV1Notification notification)
        {
            var responseMessage = NfmiControlsChangedV1Notification.ToBytes(notification.InhibitWireless, notification.ForceReset, notification.ForceStayAlive).ToArray();
            var responsData = responseMessage.ToArray();

            return new NfmiGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Six Nfmi status fields are encoded, from Ready through HeldInReset.
        /// </summary>
        public static INfmiGetStatusV1Response ToV1Response(this INfmiStatusChangedV1Notification notification)
        {
            var responseMessage = NfmiStatusChangedV1Notification.ToBytes(notification.Ready, notification.PacketDetectMode, notification.InNetwork, notification.StreamTestMode, notification.BootloaderMode, notification.HeldInReset).ToArray();
            var responsData = responseMessage.ToArray();

            return new NfmiGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The V1a Rf controls notification places InhibitLeAudioBroadcast between
        /// InhibitScatternet and ForceReset. Its bytes still go to RfGetControlFlagsV1Response, the
        /// only Rf control response used here.
        /// </summary>
        public static IRfGetControlFlagsV1Response ToV1Response(this IRfControlsChangedV1aNotification notification)
        {
            var responseMessage = RfControlsChangedV1aNotification.ToBytes(notification.InhibitWireless, notification.InhibitScatternet, notification.InhibitLeAudioBroadcast, notification.ForceReset).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The V1 Rf controls notification encodes three fields for the same response class as the
        /// V1a overload above. Overload resolution on the argument's interface type picks between
        /// the two.
        /// </summary>
        public static IRfGetControlFlagsV1Response ToV1Response(this IRfControlsChangedV1Notification notification)
        {
            var responseMessage = RfControlsChangedV1Notification.ToBytes(notification.InhibitWireless, notification.InhibitScatternet, notification.ForceReset).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Rf status has the widest mapping: each of the notification versions V1, V1a and V1b
        /// converts to each of the response versions V1, V1a, V1b and V1c, twelve methods in all.
        /// Within one notification version the four methods encode the same way and differ only in
        /// the response class they construct.
        /// </summary>
        public static IRfGetStatusV1aResponse ToV1aResponse(this IRfStatusChangedV1aNotification notification)
        {
            var responseMessage = RfStatusChangedV1aNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The same five-field V1a encoding, handed to the V1b response constructor.
        /// </summary>
        public static IRfGetStatusV1bResponse ToV1bResponse(this IRfStatusChangedV1aNotification notification)
        {
            var responseMessage = RfStatusChangedV1aNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1bResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The same five-field V1a encoding, handed to the V1c response constructor.
        /// </summary>
        public static IRfGetStatusV1cResponse ToV1cResponse(this IRfStatusChangedV1aNotification notification)
        {
            var responseMessage = RfStatusChangedV1aNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1cResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The same five-field V1a encoding, handed to the V1 response constructor.
        /// </summary>
        public static IRfGetStatusV1Response ToV1Response(this IRfStatusChangedV1aNotification notification)
        {
            var responseMessage = RfStatusChangedV1aNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// V1b adds RadioDebugImage as a sixth field after BleE2eConnected. It is encoded even when
        /// the target is the V1a response.
        /// </summary>
        public static IRfGetStatusV1aResponse ToV1aResponse(this IRfStatusChangedV1bNotification notification)
        {
            var responseMessage = RfStatusChangedV1bNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected, notification.RadioDebugImage).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The six-field V1b encoding goes into the same-version V1b response.
        /// </summary>
        public static IRfGetStatusV1bResponse ToV1bResponse(this IRfStatusChangedV1bNotification notification)
        {
            var responseMessage = RfStatusChangedV1bNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected, notification.RadioDebugImage).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1bResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The six-field V1b encoding is handed to the V1c response constructor.
        /// </summary>
        public static IRfGetStatusV1cResponse ToV1cResponse(this IRfStatusChangedV1bNotification notification)
        {
            var responseMessage = RfStatusChangedV1bNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected, notification.RadioDebugImage).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1cResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The six-field V1b encoding is handed to the V1 response constructor.
        /// </summary>
        public static IRfGetStatusV1Response ToV1Response(this IRfStatusChangedV1bNotification notification)
        {
            var responseMessage = RfStatusChangedV1bNotification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode, notification.BleE2eConnected, notification.RadioDebugImage).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// V1 Rf status encodes only Ready, ActiveImageType, HighSpeedMode and BondableMode, with
        /// no BleE2eConnected or RadioDebugImage. It still feeds every response version, up to V1c.
        /// </summary>
        public static IRfGetStatusV1aResponse ToV1aResponse(this IRfStatusChangedV1Notification notification)
        {
            var responseMessage = RfStatusChangedV1Notification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The four-field V1 encoding, handed to the V1b response constructor.
        /// </summary>
        public static IRfGetStatusV1bResponse ToV1bResponse(this IRfStatusChangedV1Notification notification)
        {
            var responseMessage = RfStatusChangedV1Notification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1bResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The four-field V1 encoding, handed to the V1c response constructor.
        /// </summary>
        public static IRfGetStatusV1cResponse ToV1cResponse(this IRfStatusChangedV1Notification notification)
        {
            var responseMessage = RfStatusChangedV1Notification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1cResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The four-field V1 encoding goes into the same-version V1 response.
        /// </summary>
        public static IRfGetStatusV1Response ToV1Response(this IRfStatusChangedV1Notification notification)
        {
            var responseMessage = RfStatusChangedV1Notification.ToBytes(notification.Ready, notification.ActiveImageType, notification.HighSpeedMode, notification.BondableMode).ToArray();
            var responsData = responseMessage.ToArray();

            return new RfGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The Ric controls notification exists here only as V1, but it maps to both the V1a and V1
        /// control-flag responses with the same two-field encoding.
        /// </summary>
        public static IRicGetControlFlagsV1aResponse ToV1aResponse(this IRicControlsChangedV1Notification notification)
        {
            var responseMessage = RicControlsChangedV1Notification.ToBytes(notification.InhibitKeywordCheck, notification.ForcePolling).ToArray();
            var responsData = responseMessage.ToArray();

            return new RicGetControlFlagsV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        public static IRicGetControlFlagsV1Response ToV1Response(this IRicControlsChangedV1Notification notification)
        {
            var responseMessage = RicControlsChangedV1Notification.ToBytes(notification.InhibitKeywordCheck, notification.ForcePolling).ToArray();
            var responsData = responseMessage.ToArray();

            return new RicGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Ric status encodes five fields, including the three sensor and detection fields after
        /// Ready and NvmError.
        /// </summary>
        public static IRicGetStatusV1Response ToV1Response(this IRicStatusChangedV1Notification notification)
        {
            var responseMessage = RicStatusChangedV1Notification.ToBytes(notification.Ready, notification.NvmError, notification.RicDetected, notification.OpticalSensorError, notification.TemperatureSensorError).ToArray();
            var responsData = responseMessage.ToArray();

            return new RicGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Sr controls pair InhibitSmartReminders with Force, rather than the plain Inhibit used by
        /// the Debug and Dfu conversions.
        /// </summary>
        public static ISrGetControlFlagsV1Response ToV1Response(this ISrControlsChangedV1Notification notification)
        {
            var responseMessage = SrControlsChangedV1Notification.ToBytes(notification.InhibitSmartReminders, notification.Force).ToArray();
            var responsData = responseMessage.ToArray();

            return new SrGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The V1 Sys controls notification serves both the V1a and V1 responses with one
        /// three-field encoding.
        /// </summary>
        public static ISysGetControlFlagsV1aResponse ToV1aResponse(this ISysControlsChangedV1Notification notification)
        {
            var responseMessage = SysControlsChangedV1Notification.ToBytes(notification.InhibitNvmUpdate, notification.InhibitNvmHealthCheck, notification.ForceLowBatteryStreamingThreshold).ToArray();
            var responsData = responseMessage.ToArray();

            return new SysGetControlFlagsV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        public static ISysGetControlFlagsV1Response ToV1Response(this ISysControlsChangedV1Notification notification)
        {
            var responseMessage = SysControlsChangedV1Notification.ToBytes(notification.InhibitNvmUpdate, notification.InhibitNvmHealthCheck, notification.ForceLowBatteryStreamingThreshold).ToArray();
            var responsData = responseMessage.ToArray();

            return new SysGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Eight Sys status fields are encoded in the order Ready through WiredProgrammer.
        /// </summary>
        public static ISysGetStatusV1Response ToV1Response(this ISysStatusChangedV1Notification notification)
        {
            var responseMessage = SysStatusChangedV1Notification.ToBytes(notification.Ready, notification.Shutdown, notification.FactoryMode, notification.LowPower, notification.DfuMode, notification.SecondPartition, notification.Authenticated, notification.WiredProgrammer).ToArray();
            var responsData = responseMessage.ToArray();

            return new SysGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// V1a Ui controls include InhibitAdaptiveTuningAuto as the second of four fields.
        /// </summary>
        public static IUiGetControlFlagsV1aResponse ToV1aResponse(this IUiControlsChangedV1aNotification notification)
        {
            var responseMessage = UiControlsChangedV1aNotification.ToBytes(notification.InhibitUi, notification.InhibitAdaptiveTuningAuto, notification.ForceVolumeReset, notification.ForceUserControlDemo).ToArray();
            var responsData = responseMessage.ToArray();

            return new UiGetControlFlagsV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The four-field V1a Ui encoding is handed to the V1 response constructor.
        /// </summary>
        public static IUiGetControlFlagsV1Response ToV1Response(this IUiControlsChangedV1aNotification notification)
        {
            var responseMessage = UiControlsChangedV1aNotification.ToBytes(notification.InhibitUi, notification.InhibitAdaptiveTuningAuto, notification.ForceVolumeReset, notification.ForceUserControlDemo).ToArray();
            var responsData = responseMessage.ToArray();

            return new UiGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The V1 Ui notification lacks InhibitAdaptiveTuningAuto, so only three fields reach the
        /// V1a response.
        /// </summary>
        public static IUiGetControlFlagsV1aResponse ToV1aResponse(this IUiControlsChangedV1Notification notification)
        {
            var responseMessage = UiControlsChangedV1Notification.ToBytes(notification.InhibitUi, notification.ForceVolumeReset, notification.ForceUserControlDemo).ToArray();
            var responsData = responseMessage.ToArray();

            return new UiGetControlFlagsV1aResponse(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// The three-field V1 Ui encoding goes into the same-version V1 response.
        /// </summary>
        public static IUiGetControlFlagsV1Response ToV1Response(this IUiControlsChangedV1Notification notification)
        {
            var responseMessage = UiControlsChangedV1Notification.ToBytes(notification.InhibitUi, notification.ForceVolumeReset, notification.ForceUserControlDemo).ToArray();
            var responsData = responseMessage.ToArray();

            return new UiGetControlFlagsV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
        /// <summary>
        /// Ui status encodes five fields, from Ready through LocalUiReady.
        /// </summary>
        public static IUiGetStatusV1Response ToV1Response(this IUiStatusChangedV1Notification notification)
        {
            var responseMessage = UiStatusChangedV1Notification.ToBytes(notification.Ready, notification.FeatureInProgress, notification.IndicatorInProgress, notification.GmrSensorActive, notification.LocalUiReady).ToArray();
            var responsData = responseMessage.ToArray();

            return new UiGetStatusV1Response(new ArraySegment<byte>(responsData, 2, responsData.Length - 2), out _);
        }
    }
}
