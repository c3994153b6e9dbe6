/*
 * Decodes raw Piccolo event notifications into typed notification objects and turns any
 * notification into readable text. Each TryGet overload that takes an IPiccoloEventNotification
 * asks the target type's static CanDeserialize whether the notification fits, and only then reads
 * its bytes with GetBytes and builds the typed object from them. The overloads that take an
 * already decoded notification do the same with that object's bytes, turning a general form into a
 * narrower one. ToEventDetails calls the first set in a fixed order and returns the ToString of
 * the first type that accepts the notification. When none accepts it, the text falls back to the
 * group id, the event id named through a per-group enum, and the argument bytes in hex. No state
 * is kept between calls.
 */
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Holds only static extension methods and no fields, so each result depends only on the
	/// notification passed in and on the decoding types it calls; nothing is cached between calls.
	/// </summary>
	public static class PiccoloEventNotificationExtensionMethods
	{
		/// <summary>
		/// Shows the check-then-build shape that the IPiccoloEventNotification overloads share: the
		/// target type's static CanDeserialize inspects the notification, and the bytes are fetched
		/// and parsed only when it accepts, so GetBytes is never called for a notification the
		/// check rejects.
		/// </summary>
		public static bool TryGetAfsFileChangedV1Notification(this IPiccoloEventNotification notification, out IAfsFileChangedV1Notification decoded)
		{
			// An out parameter must be assigned before the method can return, so null is set first
			// and is the value callers see on the false path.
			decoded = null;
			// This CanDeserialize overload receives the whole notification rather than its bytes;
			// a false answer ends the method before anything is decoded.
			if (!AfsFileChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			// The byte list is read only after the check has accepted the notification, and the
			// same list goes straight into the constructor.
			IReadOnlyList<byte> data = notification.GetBytes();
			// The constructor also hands back a second out value, which out var _ discards. No try
			// block surrounds the call, so anything the constructor throws reaches the caller; for
			// ToEventDetails that ends the whole chain.
			decoded = new AfsFileChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes AudStatusChangedV1Notification in the same steps. Inside ToEventDetails it is
		/// reached only after the Afs check has said no, because that chain returns at the first
		/// type that accepts.
		/// </summary>
		public static bool TryGetAudStatusChangedV1Notification(this IPiccoloEventNotification notification, out IAudStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!AudStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new AudStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Aud controls counterpart of the method above. The two differ only in which type's
		/// CanDeserialize gates them, so which one wins for a notification depends on those two
		/// checks and on the order ToEventDetails calls them in.
		/// </summary>
		public static bool TryGetAudControlsChangedV1Notification(this IPiccoloEventNotification notification, out IAudControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!AudControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new AudControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the Debug status form. A false return leaves decoded null, which lets
		/// ToEventDetails fall through to the Debug controls check that follows.
		/// </summary>
		public static bool TryGetDebugStatusChangedV1Notification(this IPiccoloEventNotification notification, out IDebugStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!DebugStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DebugStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// DebugControlsChangedV1Notification is accepted or refused only by its own
		/// CanDeserialize; nothing else about the notification is examined before construction.
		/// </summary>
		public static bool TryGetDebugControlsChangedV1Notification(this IPiccoloEventNotification notification, out IDebugControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!DebugControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DebugControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// DevStatusChangedV1Notification opens the run of Dev types in ToEventDetails. Like every
		/// decoder here it is built from whatever GetBytes returns; ArgumentBytes is used only by
		/// the text fallback at the end of the class.
		/// </summary>
		public static bool TryGetDevStatusChangedV1Notification(this IPiccoloEventNotification notification, out IDevStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!DevStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Two overloads share this name: this one tests a raw notification through
		/// CanDeserialize(notification), and the one further down tests the bytes of an
		/// IDevServiceExceptionV1Notification. ToEventDetails calls this check before the plain
		/// service exception one, so a notification that both accepted would be described in the
		/// QpError form.
		/// </summary>
		public static bool TryGetDevServiceExceptionQpErrorV1Notification(this IPiccoloEventNotification notification, out IDevServiceExceptionQpErrorV1Notification decoded)
		{
			decoded = null;
			if (!DevServiceExceptionQpErrorV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevServiceExceptionQpErrorV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the general Dev service exception. The object returned here can be passed to the
		/// QpError overload further down, which tries the narrower type on its bytes without going
		/// back to the original notification.
		/// </summary>
		public static bool TryGetDevServiceExceptionV1Notification(this IPiccoloEventNotification notification, out IDevServiceExceptionV1Notification decoded)
		{
			decoded = null;
			if (!DevServiceExceptionV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevServiceExceptionV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DevNvmErrorV1Notification. On success it makes one CanDeserialize call, one
		/// GetBytes call and one constructor call; on failure it makes only the first.
		/// </summary>
		public static bool TryGetDevNvmErrorV1Notification(this IPiccoloEventNotification notification, out IDevNvmErrorV1Notification decoded)
		{
			decoded = null;
			if (!DevNvmErrorV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevNvmErrorV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DevServiceUnavailableV1Notification. Because decoded is preset to null, a caller
		/// may read it after a false result without meeting an unassigned value, but must test the
		/// bool before using the object.
		/// </summary>
		public static bool TryGetDevServiceUnavailableV1Notification(this IPiccoloEventNotification notification, out IDevServiceUnavailableV1Notification decoded)
		{
			decoded = null;
			if (!DevServiceUnavailableV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevServiceUnavailableV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DevConnectionInactiveV1Notification behind the same gate; a notification this
		/// check rejects costs only the CanDeserialize call.
		/// </summary>
		public static bool TryGetDevConnectionInactiveV1Notification(this IPiccoloEventNotification notification, out IDevConnectionInactiveV1Notification decoded)
		{
			decoded = null;
			if (!DevConnectionInactiveV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevConnectionInactiveV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DevServicesResetV1Notification. The result is a new instance on every successful
		/// call, so two calls on the same notification give two separate objects.
		/// </summary>
		public static bool TryGetDevServicesResetV1Notification(this IPiccoloEventNotification notification, out IDevServicesResetV1Notification decoded)
		{
			decoded = null;
			if (!DevServicesResetV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevServicesResetV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DevPiccoloKeepAliveTimeoutV1Notification, which closes the Dev run in
		/// ToEventDetails; after it the chain moves on to the Dfu types.
		/// </summary>
		public static bool TryGetDevPiccoloKeepAliveTimeoutV1Notification(this IPiccoloEventNotification notification, out IDevPiccoloKeepAliveTimeoutV1Notification decoded)
		{
			decoded = null;
			if (!DevPiccoloKeepAliveTimeoutV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DevPiccoloKeepAliveTimeoutV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the narrower Dfu status form. ToEventDetails calls it before the plain
		/// DfuStatusChangedV1Notification, so when both checks accept the same notification the V1a
		/// text is produced; swapping the two calls there would change the output.
		/// </summary>
		public static bool TryGetDfuStatusChangedV1aNotification(this IPiccoloEventNotification notification, out IDfuStatusChangedV1aNotification decoded)
		{
			decoded = null;
			if (!DfuStatusChangedV1aNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DfuStatusChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the general Dfu status form. An IDfuStatusChangedV1Notification returned here
		/// can later be refined by the overload further down, which tests its bytes against the V1a
		/// check.
		/// </summary>
		public static bool TryGetDfuStatusChangedV1Notification(this IPiccoloEventNotification notification, out IDfuStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!DfuStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DfuStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DfuControlsChangedV1Notification, gated by its own CanDeserialize; this class
		/// has no narrowing overload for it.
		/// </summary>
		public static bool TryGetDfuControlsChangedV1Notification(this IPiccoloEventNotification notification, out IDfuControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!DfuControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DfuControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes DfuRequestCompletedV1Notification, the last Dfu check in the ToEventDetails
		/// order.
		/// </summary>
		public static bool TryGetDfuRequestCompletedV1Notification(this IPiccoloEventNotification notification, out IDfuRequestCompletedV1Notification decoded)
		{
			decoded = null;
			if (!DfuRequestCompletedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new DfuRequestCompletedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmStatusChangedV1Notification, the first of the Em types. Each Em method stands
		/// alone, so their order matters only where two checks could accept the same notification.
		/// </summary>
		public static bool TryGetEmStatusChangedV1Notification(this IPiccoloEventNotification notification, out IEmStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!EmStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmControlsChangedV1Notification with the usual null preset, gate, byte read and
		/// construction.
		/// </summary>
		public static bool TryGetEmControlsChangedV1Notification(this IPiccoloEventNotification notification, out IEmControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!EmControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmFallAlertV1Notification. ToEventDetails tries it before its Partner
		/// counterpart, so a notification that both checks accepted would be shown as the plain
		/// fall alert.
		/// </summary>
		public static bool TryGetEmFallAlertV1Notification(this IPiccoloEventNotification notification, out IEmFallAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmFallAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmFallAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// EmPartnerFallAlertV1Notification has its own CanDeserialize; nothing here derives it
		/// from the plain fall alert, and the two are decoded separately from the same
		/// notification.
		/// </summary>
		public static bool TryGetEmPartnerFallAlertV1Notification(this IPiccoloEventNotification notification, out IEmPartnerFallAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmPartnerFallAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmPartnerFallAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmManualAlertV1Notification. Like the others it never reads the bytes itself, so
		/// every format decision is left to the target type.
		/// </summary>
		public static bool TryGetEmManualAlertV1Notification(this IPiccoloEventNotification notification, out IEmManualAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmManualAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmManualAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmPartnerManualAlertV1Notification, which ToEventDetails checks right after the
		/// plain manual alert.
		/// </summary>
		public static bool TryGetEmPartnerManualAlertV1Notification(this IPiccoloEventNotification notification, out IEmPartnerManualAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmPartnerManualAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmPartnerManualAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmCancelAlertV1Notification. A false result means only that this type's check
		/// refused the notification, not that the notification is malformed.
		/// </summary>
		public static bool TryGetEmCancelAlertV1Notification(this IPiccoloEventNotification notification, out IEmCancelAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmCancelAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmCancelAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmPartnerCancelAlertV1Notification independently of the cancel alert above it;
		/// neither result is derived from the other.
		/// </summary>
		public static bool TryGetEmPartnerCancelAlertV1Notification(this IPiccoloEventNotification notification, out IEmPartnerCancelAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmPartnerCancelAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmPartnerCancelAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmWakeupV1Notification. A separate EnsWakeupV1Notification method appears
		/// further down, and each is chosen by its own type's check, not by the shared word in
		/// their names.
		/// </summary>
		public static bool TryGetEmWakeupV1Notification(this IPiccoloEventNotification notification, out IEmWakeupV1Notification decoded)
		{
			decoded = null;
			if (!EmWakeupV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmWakeupV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmFallPlusAlertV1Notification. ToEventDetails checks it after the plain
		/// EmFallAlertV1Notification, so it is reached only when that earlier check refused the
		/// notification.
		/// </summary>
		public static bool TryGetEmFallPlusAlertV1Notification(this IPiccoloEventNotification notification, out IEmFallPlusAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmFallPlusAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmFallPlusAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EmPartnerFallPlusAlertV1Notification, the last Em check in the chain before the
		/// Ens types.
		/// </summary>
		public static bool TryGetEmPartnerFallPlusAlertV1Notification(this IPiccoloEventNotification notification, out IEmPartnerFallPlusAlertV1Notification decoded)
		{
			decoded = null;
			if (!EmPartnerFallPlusAlertV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EmPartnerFallPlusAlertV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EnsEventOverflowV1Notification. The result is whatever the constructor builds
		/// from GetBytes; this class adds no further validation.
		/// </summary>
		public static bool TryGetEnsEventOverflowV1Notification(this IPiccoloEventNotification notification, out IEnsEventOverflowV1Notification decoded)
		{
			decoded = null;
			if (!EnsEventOverflowV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EnsEventOverflowV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes EnsWakeupV1Notification, gated like the rest and tried after every Em check in
		/// ToEventDetails.
		/// </summary>
		public static bool TryGetEnsWakeupV1Notification(this IPiccoloEventNotification notification, out IEnsWakeupV1Notification decoded)
		{
			decoded = null;
			if (!EnsWakeupV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new EnsWakeupV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes ImuStatusChangedV1Notification, the first of the Imu methods.
		/// </summary>
		public static bool TryGetImuStatusChangedV1Notification(this IPiccoloEventNotification notification, out IImuStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!ImuStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new ImuStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes ImuControlsChangedV1Notification. Constructor exceptions are not caught, so a
		/// notification that passes CanDeserialize but fails to parse throws out of this method.
		/// </summary>
		public static bool TryGetImuControlsChangedV1Notification(this IPiccoloEventNotification notification, out IImuControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!ImuControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new ImuControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes ImuSleepMonitoringStatusChangedV1Notification, which ToEventDetails tries after
		/// both the Imu status and Imu controls checks.
		/// </summary>
		public static bool TryGetImuSleepMonitoringStatusChangedV1Notification(this IPiccoloEventNotification notification, out IImuSleepMonitoringStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!ImuSleepMonitoringStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new ImuSleepMonitoringStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes LpiContextChangedV1Notification, the only Lpi type this class handles.
		/// </summary>
		public static bool TryGetLpiContextChangedV1Notification(this IPiccoloEventNotification notification, out ILpiContextChangedV1Notification decoded)
		{
			decoded = null;
			if (!LpiContextChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new LpiContextChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes MmStatusChangedV1Notification. Mm status and Mm controls are separate types with
		/// separate checks.
		/// </summary>
		public static bool TryGetMmStatusChangedV1Notification(this IPiccoloEventNotification notification, out IMmStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!MmStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new MmStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes MmControlsChangedV1Notification and returns a new object on every successful
		/// call.
		/// </summary>
		public static bool TryGetMmControlsChangedV1Notification(this IPiccoloEventNotification notification, out IMmControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!MmControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new MmControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes NfmiStatusChangedV1Notification. The null preset keeps the out value defined
		/// when its check refuses.
		/// </summary>
		public static bool TryGetNfmiStatusChangedV1Notification(this IPiccoloEventNotification notification, out INfmiStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!NfmiStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new NfmiStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes NfmiControlsChangedV1Notification, the last check before the Rf types begin in
		/// ToEventDetails.
		/// </summary>
		public static bool TryGetNfmiControlsChangedV1Notification(this IPiccoloEventNotification notification, out INfmiControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!NfmiControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new NfmiControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfStatusChangedV1aNotification. ToEventDetails tests V1a, then V1b, then plain
		/// V1, so the narrower forms get the first chance at a notification that more than one of
		/// these checks would accept.
		/// </summary>
		public static bool TryGetRfStatusChangedV1aNotification(this IPiccoloEventNotification notification, out IRfStatusChangedV1aNotification decoded)
		{
			decoded = null;
			if (!RfStatusChangedV1aNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfStatusChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfStatusChangedV1bNotification. An already decoded
		/// IRfStatusChangedV1Notification can also be narrowed to this type by the overload further
		/// down, which works from that object's bytes.
		/// </summary>
		public static bool TryGetRfStatusChangedV1bNotification(this IPiccoloEventNotification notification, out IRfStatusChangedV1bNotification decoded)
		{
			decoded = null;
			if (!RfStatusChangedV1bNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfStatusChangedV1bNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the plain RfStatusChangedV1Notification, which ToEventDetails reaches only after
		/// both the V1a and V1b checks have declined.
		/// </summary>
		public static bool TryGetRfStatusChangedV1Notification(this IPiccoloEventNotification notification, out IRfStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!RfStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfControlsChangedV1aNotification, which is checked before the plain Rf controls
		/// form for the same reason as the Rf status variants.
		/// </summary>
		public static bool TryGetRfControlsChangedV1aNotification(this IPiccoloEventNotification notification, out IRfControlsChangedV1aNotification decoded)
		{
			decoded = null;
			if (!RfControlsChangedV1aNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfControlsChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfControlsChangedV1Notification. Its result can be passed to the refining
		/// overload further down to try the V1a form on its bytes.
		/// </summary>
		public static bool TryGetRfControlsChangedV1Notification(this IPiccoloEventNotification notification, out IRfControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!RfControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfAncsPingV1Notification; no overload narrows into or out of this type.
		/// </summary>
		public static bool TryGetRfAncsPingV1Notification(this IPiccoloEventNotification notification, out IRfAncsPingV1Notification decoded)
		{
			decoded = null;
			if (!RfAncsPingV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfAncsPingV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResult2MbpsLeReceiverTestV1Notification, the first of the RfTestResult
		/// subforms. Each subform also has an overload further down that narrows an
		/// IRfTestResultV1Notification from its bytes.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsLeReceiverTestV1Notification(this IPiccoloEventNotification notification, out IRfTestResult2MbpsLeReceiverTestV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResult2MbpsLeReceiverTestV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResult2MbpsLeReceiverTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResult2MbpsLeTransmitterTestV1Notification. The V2 form below is a
		/// separate type with its own check.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsLeTransmitterTestV1Notification(this IPiccoloEventNotification notification, out IRfTestResult2MbpsLeTransmitterTestV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResult2MbpsLeTransmitterTestV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResult2MbpsLeTransmitterTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResult2MbpsLeTransmitterTestV2Notification, which ToEventDetails tries
		/// right after the V1 transmitter test.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsLeTransmitterTestV2Notification(this IPiccoloEventNotification notification, out IRfTestResult2MbpsLeTransmitterTestV2Notification decoded)
		{
			decoded = null;
			if (!RfTestResult2MbpsLeTransmitterTestV2Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResult2MbpsLeTransmitterTestV2Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResult2MbpsModulatedTransmitSweepV1Notification behind its own type's
		/// gate.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsModulatedTransmitSweepV1Notification(this IPiccoloEventNotification notification, out IRfTestResult2MbpsModulatedTransmitSweepV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResult2MbpsModulatedTransmitSweepV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResult2MbpsModulatedTransmitSweepV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultCrystalTrimV1Notification, gated by its own check and built from
		/// GetBytes.
		/// </summary>
		public static bool TryGetRfTestResultCrystalTrimV1Notification(this IPiccoloEventNotification notification, out IRfTestResultCrystalTrimV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultCrystalTrimV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultCrystalTrimV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultCwSweepV1Notification; a false result leaves decoded null.
		/// </summary>
		public static bool TryGetRfTestResultCwSweepV1Notification(this IPiccoloEventNotification notification, out IRfTestResultCwSweepV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultCwSweepV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultCwSweepV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultCwTransmitTestV1Notification, which ToEventDetails tries after the
		/// Cw sweep form.
		/// </summary>
		public static bool TryGetRfTestResultCwTransmitTestV1Notification(this IPiccoloEventNotification notification, out IRfTestResultCwTransmitTestV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultCwTransmitTestV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultCwTransmitTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultE2eAdvertisingChannelTestV1Notification; its data channel
		/// counterpart follows as a separate type.
		/// </summary>
		public static bool TryGetRfTestResultE2eAdvertisingChannelTestV1Notification(this IPiccoloEventNotification notification, out IRfTestResultE2eAdvertisingChannelTestV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultE2eAdvertisingChannelTestV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultE2eAdvertisingChannelTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultE2eDataChannelTestV1Notification, decided only by that type's
		/// CanDeserialize.
		/// </summary>
		public static bool TryGetRfTestResultE2eDataChannelTestV1Notification(this IPiccoloEventNotification notification, out IRfTestResultE2eDataChannelTestV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultE2eDataChannelTestV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultE2eDataChannelTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultNopV1Notification. Like every decoder here it succeeds or fails only
		/// on its type's check, whatever the payload holds.
		/// </summary>
		public static bool TryGetRfTestResultNopV1Notification(this IPiccoloEventNotification notification, out IRfTestResultNopV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultNopV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultNopV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultRfMfiV1Notification, the last subform that ToEventDetails tries
		/// before the general RfTestResultV1Notification.
		/// </summary>
		public static bool TryGetRfTestResultRfMfiV1Notification(this IPiccoloEventNotification notification, out IRfTestResultRfMfiV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultRfMfiV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultRfMfiV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the general RfTestResultV1Notification. An object returned here can be handed to
		/// the overloads further down, each of which tests its bytes against one narrower
		/// RfTestResult type.
		/// </summary>
		public static bool TryGetRfTestResultV1Notification(this IPiccoloEventNotification notification, out IRfTestResultV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Unlike its neighbours, this method wraps the constructor in a catch-all. If
		/// CanDeserialize accepts but building the object throws, the method reports false instead
		/// of letting the exception out, so ToEventDetails moves on to the next check.
		/// </summary>
		public static bool TryGetRfTestResultWirelessConnectionRssiValuesV1Notification(this IPiccoloEventNotification notification, out IRfTestResultWirelessConnectionRssiValuesV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultWirelessConnectionRssiValuesV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			try
			{
				// The constructor can fail even after CanDeserialize has accepted the
				// notification; the catch below turns that failure into a false result.
				decoded = new RfTestResultWirelessConnectionRssiValuesV1Notification(data, out var _);
			}
			catch
			{
				// The assignment inside the try never finished, so null is set again here; a false
				// result from this method always comes with a null decoded.
				decoded = null;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Decodes RfTestResultWirelessRssiV1Notification. Unlike the Rssi values method above, its
		/// constructor call is not guarded, so a parse failure throws to the caller.
		/// </summary>
		public static bool TryGetRfTestResultWirelessRssiV1Notification(this IPiccoloEventNotification notification, out IRfTestResultWirelessRssiV1Notification decoded)
		{
			decoded = null;
			if (!RfTestResultWirelessRssiV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfTestResultWirelessRssiV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfBlePairedDeviceListChangedV1Notification; the list is parsed by that type's
		/// constructor, not here.
		/// </summary>
		public static bool TryGetRfBlePairedDeviceListChangedV1Notification(this IPiccoloEventNotification notification, out IRfBlePairedDeviceListChangedV1Notification decoded)
		{
			decoded = null;
			if (!RfBlePairedDeviceListChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfBlePairedDeviceListChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfBroadcastDeviceListChangedV1Notification behind its own gate; it is
		/// independent of the Ble paired list above.
		/// </summary>
		public static bool TryGetRfBroadcastDeviceListChangedV1Notification(this IPiccoloEventNotification notification, out IRfBroadcastDeviceListChangedV1Notification decoded)
		{
			decoded = null;
			if (!RfBroadcastDeviceListChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfBroadcastDeviceListChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfAuracastSourceFoundV1Notification; its status-changed sibling below is a
		/// separate type and check.
		/// </summary>
		public static bool TryGetRfAuracastSourceFoundV1Notification(this IPiccoloEventNotification notification, out IRfAuracastSourceFoundV1Notification decoded)
		{
			decoded = null;
			if (!RfAuracastSourceFoundV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfAuracastSourceFoundV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RfAuracastStatusChangedV1Notification, the last Rf check in ToEventDetails
		/// before the Ric types.
		/// </summary>
		public static bool TryGetRfAuracastStatusChangedV1Notification(this IPiccoloEventNotification notification, out IRfAuracastStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!RfAuracastStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RfAuracastStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RicStatusChangedV1Notification, the first of the Ric methods.
		/// </summary>
		public static bool TryGetRicStatusChangedV1Notification(this IPiccoloEventNotification notification, out IRicStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!RicStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RicStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RicControlsChangedV1Notification with the standard preset, gate, read and
		/// construction.
		/// </summary>
		public static bool TryGetRicControlsChangedV1Notification(this IPiccoloEventNotification notification, out IRicControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!RicControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RicControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes RicSensorModeRequestCompletedV1Notification, which ToEventDetails tries after
		/// both Ric status and Ric controls.
		/// </summary>
		public static bool TryGetRicSensorModeRequestCompletedV1Notification(this IPiccoloEventNotification notification, out IRicSensorModeRequestCompletedV1Notification decoded)
		{
			decoded = null;
			if (!RicSensorModeRequestCompletedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new RicSensorModeRequestCompletedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes SrStatusChangedV1Notification; a false result costs only that type's
		/// CanDeserialize call.
		/// </summary>
		public static bool TryGetSrStatusChangedV1Notification(this IPiccoloEventNotification notification, out ISrStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!SrStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new SrStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes SrControlsChangedV1Notification; an exception from its constructor is not caught
		/// here.
		/// </summary>
		public static bool TryGetSrControlsChangedV1Notification(this IPiccoloEventNotification notification, out ISrControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!SrControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new SrControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes SysStatusChangedV1Notification, the first of the Sys methods.
		/// </summary>
		public static bool TryGetSysStatusChangedV1Notification(this IPiccoloEventNotification notification, out ISysStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!SysStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new SysStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes SysControlsChangedV1Notification, gated only by that type's check.
		/// </summary>
		public static bool TryGetSysControlsChangedV1Notification(this IPiccoloEventNotification notification, out ISysControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!SysControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new SysControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes SysBatteryStatusChangedV1Notification. The WiCrosTx battery form below is a
		/// different type and is tried after this one.
		/// </summary>
		public static bool TryGetSysBatteryStatusChangedV1Notification(this IPiccoloEventNotification notification, out ISysBatteryStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!SysBatteryStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new SysBatteryStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes SysWiCrosTxBatteryStatusChangedV1Notification, the last Sys check before the Ui
		/// types.
		/// </summary>
		public static bool TryGetSysWiCrosTxBatteryStatusChangedV1Notification(this IPiccoloEventNotification notification, out ISysWiCrosTxBatteryStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!SysWiCrosTxBatteryStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new SysWiCrosTxBatteryStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStatusChangedV1Notification, the first of the Ui decoders; its check runs
		/// before any Ui controls form in ToEventDetails.
		/// </summary>
		public static bool TryGetUiStatusChangedV1Notification(this IPiccoloEventNotification notification, out IUiStatusChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiStatusChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStatusChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiControlsChangedV1aNotification. ToEventDetails checks it before the plain Ui
		/// controls form, and an object already decoded as IUiControlsChangedV1Notification can be
		/// narrowed to it by the byte-based overload further down.
		/// </summary>
		public static bool TryGetUiControlsChangedV1aNotification(this IPiccoloEventNotification notification, out IUiControlsChangedV1aNotification decoded)
		{
			decoded = null;
			if (!UiControlsChangedV1aNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiControlsChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the plain UiControlsChangedV1Notification, which ToEventDetails reaches only
		/// after the V1a check has declined.
		/// </summary>
		public static bool TryGetUiControlsChangedV1Notification(this IPiccoloEventNotification notification, out IUiControlsChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiControlsChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiControlsChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiFeatureCompletedV1Notification; no overload narrows into or out of this type.
		/// </summary>
		public static bool TryGetUiFeatureCompletedV1Notification(this IPiccoloEventNotification notification, out IUiFeatureCompletedV1Notification decoded)
		{
			decoded = null;
			if (!UiFeatureCompletedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiFeatureCompletedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiIndicatorCompletedV1Notification, gated only by its type's CanDeserialize.
		/// </summary>
		public static bool TryGetUiIndicatorCompletedV1Notification(this IPiccoloEventNotification notification, out IUiIndicatorCompletedV1Notification decoded)
		{
			decoded = null;
			if (!UiIndicatorCompletedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiIndicatorCompletedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiLocalUiEventV1Notification and returns a new object on every successful call.
		/// </summary>
		public static bool TryGetUiLocalUiEventV1Notification(this IPiccoloEventNotification notification, out IUiLocalUiEventV1Notification decoded)
		{
			decoded = null;
			if (!UiLocalUiEventV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiLocalUiEventV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiAccessoryStreamingVolumeControlStateChangedV1Notification. Besides this
		/// overload, one further down derives the same type from the bytes of an
		/// IUiControlStateChangedV1Notification.
		/// </summary>
		public static bool TryGetUiAccessoryStreamingVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiAccessoryStreamingVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiAccessoryStreamingVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiAccessoryStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiAdaptiveTuningControlStateChangedV1Notification. The V2 form is a different
		/// type with its own check, tried right after this one in ToEventDetails.
		/// </summary>
		public static bool TryGetUiAdaptiveTuningControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiAdaptiveTuningControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiAdaptiveTuningControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiAdaptiveTuningControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiAdaptiveTuningControlStateChangedV2Notification, which is also reachable from
		/// a Ui control-state object through the overload further down.
		/// </summary>
		public static bool TryGetUiAdaptiveTuningControlStateChangedV2Notification(this IPiccoloEventNotification notification, out IUiAdaptiveTuningControlStateChangedV2Notification decoded)
		{
			decoded = null;
			if (!UiAdaptiveTuningControlStateChangedV2Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiAdaptiveTuningControlStateChangedV2Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiAshaStreamingVolumeControlStateChangedV1Notification, which has the same two
		/// entry points as the other Ui control-state subforms.
		/// </summary>
		public static bool TryGetUiAshaStreamingVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiAshaStreamingVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiAshaStreamingVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiAshaStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiBalanceControlStateChangedV1Notification behind its own type's gate.
		/// </summary>
		public static bool TryGetUiBalanceControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiBalanceControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiBalanceControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiBalanceControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the general UiControlStateChangedV1Notification. Its result is the input type of
		/// the narrowing overloads further down, each of which tests these bytes against one Ui
		/// control-state subtype.
		/// </summary>
		public static bool TryGetUiControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiEqualizerBassControlStateChangedV1Notification; the streaming equalizer bass
		/// form further down is a separate type.
		/// </summary>
		public static bool TryGetUiEqualizerBassControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiEqualizerBassControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiEqualizerBassControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiEqualizerBassControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiEqualizerMiddleControlStateChangedV1Notification, one of three equalizer band
		/// decoders that are tried one after another.
		/// </summary>
		public static bool TryGetUiEqualizerMiddleControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiEqualizerMiddleControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiEqualizerMiddleControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiEqualizerMiddleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiEqualizerTrebleControlStateChangedV1Notification, the last of the three
		/// non-streaming equalizer bands.
		/// </summary>
		public static bool TryGetUiEqualizerTrebleControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiEqualizerTrebleControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiEqualizerTrebleControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiEqualizerTrebleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiGassVolumeControlStateChangedV1Notification, decided only by that type's
		/// check.
		/// </summary>
		public static bool TryGetUiGassVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiGassVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiGassVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiGassVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiIsoStreamingVolumeControlStateChangedV1Notification; a false result leaves
		/// decoded null.
		/// </summary>
		public static bool TryGetUiIsoStreamingVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiIsoStreamingVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiIsoStreamingVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiIsoStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiLeaStreamingVolumeControlStateChangedV1Notification, which ToEventDetails
		/// tries just before the LeAudio form.
		/// </summary>
		public static bool TryGetUiLeaStreamingVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiLeaStreamingVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiLeaStreamingVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiLeaStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiLeAudioStreamingVolumeControlStateChangedV1Notification, a separate type from
		/// the Lea form above with a separate check.
		/// </summary>
		public static bool TryGetUiLeAudioStreamingVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiLeAudioStreamingVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiLeAudioStreamingVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiLeAudioStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiMemoryControlStateChangedV1Notification through the standard gate and
		/// construction.
		/// </summary>
		public static bool TryGetUiMemoryControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiMemoryControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiMemoryControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiMemoryControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiMicrophoneVolumeControlStateChangedV1Notification; its constructor's
		/// exceptions reach the caller.
		/// </summary>
		public static bool TryGetUiMicrophoneVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiMicrophoneVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiMicrophoneVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiMicrophoneVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiNoiseReductionControlStateChangedV1Notification, gated by its own
		/// CanDeserialize.
		/// </summary>
		public static bool TryGetUiNoiseReductionControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiNoiseReductionControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiNoiseReductionControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiNoiseReductionControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiPowerControlStateChangedV1Notification and returns a new object each time its
		/// check passes.
		/// </summary>
		public static bool TryGetUiPowerControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiPowerControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiPowerControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiPowerControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiPvaControlStateChangedV1Notification. It is distinct from
		/// UiPvaRequestTriggeredV1Notification at the end of the class, which has no narrowing
		/// overload.
		/// </summary>
		public static bool TryGetUiPvaControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiPvaControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiPvaControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiPvaControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiSelfCheckControlStateChangedV1Notification behind its type's gate.
		/// </summary>
		public static bool TryGetUiSelfCheckControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiSelfCheckControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiSelfCheckControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiSelfCheckControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStreaming2ControlStateChangedV1Notification, which is independent of the
		/// UiStreamingControl forms that follow.
		/// </summary>
		public static bool TryGetUiStreaming2ControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiStreaming2ControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiStreaming2ControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreaming2ControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStreamingControlStateChangedV1aNotification, the first of the streaming
		/// control variants in ToEventDetails.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1aNotification(this IPiccoloEventNotification notification, out IUiStreamingControlStateChangedV1aNotification decoded)
		{
			decoded = null;
			if (!UiStreamingControlStateChangedV1aNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingControlStateChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the V1b streaming control device list form, which ToEventDetails tries before
		/// the other V1b form and before plain V1.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(this IPiccoloEventNotification notification, out IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification decoded)
		{
			decoded = null;
			if (!UiStreamingControlStateChangedV1bStreamingControlDeviceListNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStreamingControlStateChangedV1bStreamingControlNotification, the second V1b
		/// form, gated separately from the device list one.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1bStreamingControlNotification(this IPiccoloEventNotification notification, out IUiStreamingControlStateChangedV1bStreamingControlNotification decoded)
		{
			decoded = null;
			if (!UiStreamingControlStateChangedV1bStreamingControlNotification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingControlStateChangedV1bStreamingControlNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes the plain UiStreamingControlStateChangedV1Notification. ToEventDetails reaches
		/// it only after the V1a and both V1b checks have declined, so narrower streaming forms
		/// take precedence.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiStreamingControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiStreamingControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStreamingEqualizerBassControlStateChangedV1Notification, a streaming band
		/// decoder separate from the non-streaming bass form.
		/// </summary>
		public static bool TryGetUiStreamingEqualizerBassControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiStreamingEqualizerBassControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiStreamingEqualizerBassControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingEqualizerBassControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStreamingEqualizerMiddleControlStateChangedV1Notification behind its own
		/// check.
		/// </summary>
		public static bool TryGetUiStreamingEqualizerMiddleControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiStreamingEqualizerMiddleControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiStreamingEqualizerMiddleControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingEqualizerMiddleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiStreamingEqualizerTrebleControlStateChangedV1Notification, the last of the
		/// streaming equalizer bands.
		/// </summary>
		public static bool TryGetUiStreamingEqualizerTrebleControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiStreamingEqualizerTrebleControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiStreamingEqualizerTrebleControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiStreamingEqualizerTrebleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiTinnitusVolumeControlStateChangedV1Notification; a refusal costs only the
		/// CanDeserialize call.
		/// </summary>
		public static bool TryGetUiTinnitusVolumeControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiTinnitusVolumeControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiTinnitusVolumeControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiTinnitusVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiWindReductionControlStateChangedV1Notification, the last Ui control-state
		/// subform in the ToEventDetails chain.
		/// </summary>
		public static bool TryGetUiWindReductionControlStateChangedV1Notification(this IPiccoloEventNotification notification, out IUiWindReductionControlStateChangedV1Notification decoded)
		{
			decoded = null;
			if (!UiWindReductionControlStateChangedV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiWindReductionControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Decodes UiPvaRequestTriggeredV1Notification, the final typed check in ToEventDetails;
		/// this class has no overload that narrows another decoded notification into it.
		/// </summary>
		public static bool TryGetUiPvaRequestTriggeredV1Notification(this IPiccoloEventNotification notification, out IUiPvaRequestTriggeredV1Notification decoded)
		{
			decoded = null;
			if (!UiPvaRequestTriggeredV1Notification.CanDeserialize(notification))
			{
				return false;
			}
			IReadOnlyList<byte> data = notification.GetBytes();
			decoded = new UiPvaRequestTriggeredV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Refines an already decoded IDevServiceExceptionV1Notification. Its bytes are read first
		/// because this CanDeserialize overload takes a byte list, and the same list then goes to
		/// the constructor, so GetBytes runs once per call.
		/// </summary>
		public static bool TryGetDevServiceExceptionQpErrorV1Notification(this IDevServiceExceptionV1Notification notification, out IDevServiceExceptionQpErrorV1Notification decoded)
		{
			// GetBytes runs before the check here, so it is called even when the answer turns out
			// to be no.
			IReadOnlyList<byte> data = notification.GetBytes();
			// This CanDeserialize overload takes the byte list instead of a notification.
			if (!DevServiceExceptionQpErrorV1Notification.CanDeserialize(data))
			{
				// decoded is assigned on each path separately, because nothing sets it at the top
				// of this overload.
				decoded = null;
				return false;
			}
			// Only the parent's bytes are passed on; the parent object itself is not given to the
			// new one.
			decoded = new DevServiceExceptionQpErrorV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Narrows an IDfuStatusChangedV1Notification to the V1a form by testing the parent's
		/// bytes. A false result leaves the caller with the V1 object it already had and a null
		/// decoded.
		/// </summary>
		public static bool TryGetDfuStatusChangedV1aNotification(this IDfuStatusChangedV1Notification notification, out IDfuStatusChangedV1aNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!DfuStatusChangedV1aNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new DfuStatusChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the V1a reading of an Rf status object already decoded as V1. A sibling overload
		/// below tries V1b on the same bytes, so a caller that wants either must call both.
		/// </summary>
		public static bool TryGetRfStatusChangedV1aNotification(this IRfStatusChangedV1Notification notification, out IRfStatusChangedV1aNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfStatusChangedV1aNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfStatusChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// V1b counterpart of the overload above. Each reads the bytes on its own, so if both
		/// checks accept the same bytes, both return true.
		/// </summary>
		public static bool TryGetRfStatusChangedV1bNotification(this IRfStatusChangedV1Notification notification, out IRfStatusChangedV1bNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfStatusChangedV1bNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfStatusChangedV1bNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Narrows an IRfControlsChangedV1Notification to the V1a form using the parent's bytes and
		/// the byte-based CanDeserialize.
		/// </summary>
		public static bool TryGetRfControlsChangedV1aNotification(this IRfControlsChangedV1Notification notification, out IRfControlsChangedV1aNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfControlsChangedV1aNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfControlsChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Starts the overloads that narrow an IRfTestResultV1Notification. Each reads the parent's
		/// bytes and hands them to one subtype's byte-based CanDeserialize, so a caller probing for
		/// several subtypes calls GetBytes once per probe.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsLeReceiverTestV1Notification(this IRfTestResultV1Notification notification, out IRfTestResult2MbpsLeReceiverTestV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResult2MbpsLeReceiverTestV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResult2MbpsLeReceiverTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the 2 Mbps transmitter test V1 form on the parent's bytes; on failure decoded is
		/// null.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsLeTransmitterTestV1Notification(this IRfTestResultV1Notification notification, out IRfTestResult2MbpsLeTransmitterTestV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResult2MbpsLeTransmitterTestV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResult2MbpsLeTransmitterTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the 2 Mbps transmitter test V2 form; it is independent of the V1 probe above and
		/// can be called in either order.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsLeTransmitterTestV2Notification(this IRfTestResultV1Notification notification, out IRfTestResult2MbpsLeTransmitterTestV2Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResult2MbpsLeTransmitterTestV2Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResult2MbpsLeTransmitterTestV2Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the modulated transmit sweep form on the RfTestResultV1 bytes.
		/// </summary>
		public static bool TryGetRfTestResult2MbpsModulatedTransmitSweepV1Notification(this IRfTestResultV1Notification notification, out IRfTestResult2MbpsModulatedTransmitSweepV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResult2MbpsModulatedTransmitSweepV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResult2MbpsModulatedTransmitSweepV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the crystal trim form; the parent object is not changed by a successful probe,
		/// since only its bytes are used.
		/// </summary>
		public static bool TryGetRfTestResultCrystalTrimV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultCrystalTrimV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultCrystalTrimV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultCrystalTrimV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Cw sweep form on the parent's bytes.
		/// </summary>
		public static bool TryGetRfTestResultCwSweepV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultCwSweepV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultCwSweepV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultCwSweepV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Cw transmit test form; like its siblings it does not catch constructor
		/// exceptions.
		/// </summary>
		public static bool TryGetRfTestResultCwTransmitTestV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultCwTransmitTestV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultCwTransmitTestV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultCwTransmitTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the E2e advertising channel test form on the parent's bytes.
		/// </summary>
		public static bool TryGetRfTestResultE2eAdvertisingChannelTestV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultE2eAdvertisingChannelTestV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultE2eAdvertisingChannelTestV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultE2eAdvertisingChannelTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the E2e data channel test form; false leaves decoded null.
		/// </summary>
		public static bool TryGetRfTestResultE2eDataChannelTestV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultE2eDataChannelTestV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultE2eDataChannelTestV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultE2eDataChannelTestV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Nop form; acceptance is decided only by
		/// RfTestResultNopV1Notification.CanDeserialize on the byte list.
		/// </summary>
		public static bool TryGetRfTestResultNopV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultNopV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultNopV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultNopV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the RfMfi form on the RfTestResultV1 bytes.
		/// </summary>
		public static bool TryGetRfTestResultRfMfiV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultRfMfiV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultRfMfiV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultRfMfiV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Byte-based counterpart of the guarded Rssi values decoder earlier. Here too a throwing
		/// constructor is turned into a false result, after the byte check has already accepted.
		/// </summary>
		public static bool TryGetRfTestResultWirelessConnectionRssiValuesV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultWirelessConnectionRssiValuesV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultWirelessConnectionRssiValuesV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			// As in the notification-based overload, only this subtype's constructor is guarded
			// against exceptions.
			try
			{
				decoded = new RfTestResultWirelessConnectionRssiValuesV1Notification(data, out var _);
			}
			catch
			{
				// decoded was left unassigned on this path until now, and the compiler requires a
				// value before returning.
				decoded = null;
				return false;
			}
			return true;
		}
		/// <summary>
		/// Tries the wireless Rssi form; unlike the Rssi values probe above, a constructor failure
		/// here propagates to the caller.
		/// </summary>
		public static bool TryGetRfTestResultWirelessRssiV1Notification(this IRfTestResultV1Notification notification, out IRfTestResultWirelessRssiV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!RfTestResultWirelessRssiV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new RfTestResultWirelessRssiV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Narrows an IUiControlsChangedV1Notification to the V1a form from its bytes, mirroring
		/// the order ToEventDetails uses for the two Ui controls types.
		/// </summary>
		public static bool TryGetUiControlsChangedV1aNotification(this IUiControlsChangedV1Notification notification, out IUiControlsChangedV1aNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiControlsChangedV1aNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiControlsChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Starts the overloads that narrow an IUiControlStateChangedV1Notification. All follow the
		/// same byte-first steps and differ only in the target type, so a caller probes one subtype
		/// per call.
		/// </summary>
		public static bool TryGetUiAccessoryStreamingVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiAccessoryStreamingVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiAccessoryStreamingVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiAccessoryStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the adaptive tuning V1 form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiAdaptiveTuningControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiAdaptiveTuningControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiAdaptiveTuningControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiAdaptiveTuningControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the adaptive tuning V2 form; it does not depend on the V1 probe above.
		/// </summary>
		public static bool TryGetUiAdaptiveTuningControlStateChangedV2Notification(this IUiControlStateChangedV1Notification notification, out IUiAdaptiveTuningControlStateChangedV2Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiAdaptiveTuningControlStateChangedV2Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiAdaptiveTuningControlStateChangedV2Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Asha streaming volume form; on failure decoded is null.
		/// </summary>
		public static bool TryGetUiAshaStreamingVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiAshaStreamingVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiAshaStreamingVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiAshaStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the balance form on the parent's bytes.
		/// </summary>
		public static bool TryGetUiBalanceControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiBalanceControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiBalanceControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiBalanceControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the equalizer bass form; only the byte-based CanDeserialize decides.
		/// </summary>
		public static bool TryGetUiEqualizerBassControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiEqualizerBassControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiEqualizerBassControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiEqualizerBassControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the equalizer middle form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiEqualizerMiddleControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiEqualizerMiddleControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiEqualizerMiddleControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiEqualizerMiddleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the equalizer treble form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiEqualizerTrebleControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiEqualizerTrebleControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiEqualizerTrebleControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiEqualizerTrebleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Gass volume form; a constructor exception is not caught.
		/// </summary>
		public static bool TryGetUiGassVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiGassVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiGassVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiGassVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Iso streaming volume form from the parent's bytes.
		/// </summary>
		public static bool TryGetUiIsoStreamingVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiIsoStreamingVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiIsoStreamingVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiIsoStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Lea streaming volume form; it is separate from the LeAudio probe below.
		/// </summary>
		public static bool TryGetUiLeaStreamingVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiLeaStreamingVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiLeaStreamingVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiLeaStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the LeAudio streaming volume form on the same bytes.
		/// </summary>
		public static bool TryGetUiLeAudioStreamingVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiLeAudioStreamingVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiLeAudioStreamingVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiLeAudioStreamingVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the memory form; the parent object is only read through GetBytes.
		/// </summary>
		public static bool TryGetUiMemoryControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiMemoryControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiMemoryControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiMemoryControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the microphone volume form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiMicrophoneVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiMicrophoneVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiMicrophoneVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiMicrophoneVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the noise reduction form; false leaves decoded null.
		/// </summary>
		public static bool TryGetUiNoiseReductionControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiNoiseReductionControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiNoiseReductionControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiNoiseReductionControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the power form on the parent's bytes.
		/// </summary>
		public static bool TryGetUiPowerControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiPowerControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiPowerControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiPowerControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Pva control-state form; UiPvaRequestTriggeredV1Notification has no such probe.
		/// </summary>
		public static bool TryGetUiPvaControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiPvaControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiPvaControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiPvaControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the self check form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiSelfCheckControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiSelfCheckControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiSelfCheckControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiSelfCheckControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the Streaming2 form, independent of the UiStreamingControl probes that follow.
		/// </summary>
		public static bool TryGetUiStreaming2ControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiStreaming2ControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreaming2ControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreaming2ControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the streaming control V1a form on the parent's bytes.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1aNotification(this IUiControlStateChangedV1Notification notification, out IUiStreamingControlStateChangedV1aNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingControlStateChangedV1aNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingControlStateChangedV1aNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the V1b streaming control device list form.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(this IUiControlStateChangedV1Notification notification, out IUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingControlStateChangedV1bStreamingControlDeviceListNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the other V1b streaming control form; both V1b probes read the bytes separately.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1bStreamingControlNotification(this IUiControlStateChangedV1Notification notification, out IUiStreamingControlStateChangedV1bStreamingControlNotification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingControlStateChangedV1bStreamingControlNotification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingControlStateChangedV1bStreamingControlNotification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the plain streaming control V1 form, which can also be called directly after the
		/// narrower probes above have failed.
		/// </summary>
		public static bool TryGetUiStreamingControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiStreamingControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the streaming equalizer bass form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiStreamingEqualizerBassControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiStreamingEqualizerBassControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingEqualizerBassControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingEqualizerBassControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the streaming equalizer middle form.
		/// </summary>
		public static bool TryGetUiStreamingEqualizerMiddleControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiStreamingEqualizerMiddleControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingEqualizerMiddleControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingEqualizerMiddleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the streaming equalizer treble form; false leaves decoded null.
		/// </summary>
		public static bool TryGetUiStreamingEqualizerTrebleControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiStreamingEqualizerTrebleControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiStreamingEqualizerTrebleControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiStreamingEqualizerTrebleControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the tinnitus volume form on the control-state bytes.
		/// </summary>
		public static bool TryGetUiTinnitusVolumeControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiTinnitusVolumeControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiTinnitusVolumeControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiTinnitusVolumeControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Tries the wind reduction form, the last narrowing overload in this class.
		/// </summary>
		public static bool TryGetUiWindReductionControlStateChangedV1Notification(this IUiControlStateChangedV1Notification notification, out IUiWindReductionControlStateChangedV1Notification decoded)
		{
			IReadOnlyList<byte> data = notification.GetBytes();
			if (!UiWindReductionControlStateChangedV1Notification.CanDeserialize(data))
			{
				decoded = null;
				return false;
			}
			decoded = new UiWindReductionControlStateChangedV1Notification(data, out var _);
			return true;
		}
		/// <summary>
		/// Returns the ToString of the first typed decoder in the chain below that accepts the
		/// notification, and builds a generic text from the group id, event id and argument bytes
		/// only when none does. Each step returns at once, so the order of the checks decides which
		/// text a notification gets whenever more than one type would accept it; an exception
		/// thrown by an unguarded constructor propagates out of this method.
		/// </summary>
		public static string ToEventDetails(this IPiccoloEventNotification notification)
		{

			// Every call here binds to the overload that takes IPiccoloEventNotification, because
			// that is the static type of notification in this method.
			if (notification.TryGetAfsFileChangedV1Notification(out var afsFileChangedV1Notification))
			{
				// The typed object's own ToString supplies the text and nothing is added around
				// it, so the output format for decoded types lives in those classes.
				return afsFileChangedV1Notification.ToString();
			}
			if (notification.TryGetAudStatusChangedV1Notification(out var audStatusChangedV1Notification))
			{
				return audStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetAudControlsChangedV1Notification(out var audControlsChangedV1Notification))
			{
				return audControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetDebugStatusChangedV1Notification(out var debugStatusChangedV1Notification))
			{
				return debugStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetDebugControlsChangedV1Notification(out var debugControlsChangedV1Notification))
			{
				return debugControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetDevStatusChangedV1Notification(out var devStatusChangedV1Notification))
			{
				return devStatusChangedV1Notification.ToString();
			}
			// QpError is tried before the general service exception, so a notification that both
			// would accept is described in the narrower form.
			if (notification.TryGetDevServiceExceptionQpErrorV1Notification(out var devServiceExceptionQpErrorV1Notification))
			{
				return devServiceExceptionQpErrorV1Notification.ToString();
			}
			if (notification.TryGetDevServiceExceptionV1Notification(out var devServiceExceptionV1Notification))
			{
				return devServiceExceptionV1Notification.ToString();
			}
			if (notification.TryGetDevNvmErrorV1Notification(out var devNvmErrorV1Notification))
			{
				return devNvmErrorV1Notification.ToString();
			}
			if (notification.TryGetDevServiceUnavailableV1Notification(out var devServiceUnavailableV1Notification))
			{
				return devServiceUnavailableV1Notification.ToString();
			}
			if (notification.TryGetDevConnectionInactiveV1Notification(out var devConnectionInactiveV1Notification))
			{
				return devConnectionInactiveV1Notification.ToString();
			}
			if (notification.TryGetDevServicesResetV1Notification(out var devServicesResetV1Notification))
			{
				return devServicesResetV1Notification.ToString();
			}
			if (notification.TryGetDevPiccoloKeepAliveTimeoutV1Notification(out var devPiccoloKeepAliveTimeoutV1Notification))
			{
				return devPiccoloKeepAliveTimeoutV1Notification.ToString();
			}
			// The Dfu V1a form comes before plain V1 for the same narrower-first reason.
			if (notification.TryGetDfuStatusChangedV1aNotification(out var dfuStatusChangedV1aNotification))
			{
				return dfuStatusChangedV1aNotification.ToString();
			}
			if (notification.TryGetDfuStatusChangedV1Notification(out var dfuStatusChangedV1Notification))
			{
				return dfuStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetDfuControlsChangedV1Notification(out var dfuControlsChangedV1Notification))
			{
				return dfuControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetDfuRequestCompletedV1Notification(out var dfuRequestCompletedV1Notification))
			{
				return dfuRequestCompletedV1Notification.ToString();
			}
			if (notification.TryGetEmStatusChangedV1Notification(out var emStatusChangedV1Notification))
			{
				return emStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetEmControlsChangedV1Notification(out var emControlsChangedV1Notification))
			{
				return emControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetEmFallAlertV1Notification(out var emFallAlertV1Notification))
			{
				return emFallAlertV1Notification.ToString();
			}
			if (notification.TryGetEmPartnerFallAlertV1Notification(out var emPartnerFallAlertV1Notification))
			{
				return emPartnerFallAlertV1Notification.ToString();
			}
			if (notification.TryGetEmManualAlertV1Notification(out var emManualAlertV1Notification))
			{
				return emManualAlertV1Notification.ToString();
			}
			if (notification.TryGetEmPartnerManualAlertV1Notification(out var emPartnerManualAlertV1Notification))
			{
				return emPartnerManualAlertV1Notification.ToString();
			}
			if (notification.TryGetEmCancelAlertV1Notification(out var emCancelAlertV1Notification))
			{
				return emCancelAlertV1Notification.ToString();
			}
			if (notification.TryGetEmPartnerCancelAlertV1Notification(out var emPartnerCancelAlertV1Notification))
			{
				return emPartnerCancelAlertV1Notification.ToString();
			}
			if (notification.TryGetEmWakeupV1Notification(out var emWakeupV1Notification))
			{
				return emWakeupV1Notification.ToString();
			}
			if (notification.TryGetEmFallPlusAlertV1Notification(out var emFallPlusAlertV1Notification))
			{
				return emFallPlusAlertV1Notification.ToString();
			}
			if (notification.TryGetEmPartnerFallPlusAlertV1Notification(out var emPartnerFallPlusAlertV1Notification))
			{
				return emPartnerFallPlusAlertV1Notification.ToString();
			}
			if (notification.TryGetEnsEventOverflowV1Notification(out var ensEventOverflowV1Notification))
			{
				return ensEventOverflowV1Notification.ToString();
			}
			if (notification.TryGetEnsWakeupV1Notification(out var ensWakeupV1Notification))
			{
				return ensWakeupV1Notification.ToString();
			}
			if (notification.TryGetImuStatusChangedV1Notification(out var imuStatusChangedV1Notification))
			{
				return imuStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetImuControlsChangedV1Notification(out var imuControlsChangedV1Notification))
			{
				return imuControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetImuSleepMonitoringStatusChangedV1Notification(out var imuSleepMonitoringStatusChangedV1Notification))
			{
				return imuSleepMonitoringStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetLpiContextChangedV1Notification(out var lpiContextChangedV1Notification))
			{
				return lpiContextChangedV1Notification.ToString();
			}
			if (notification.TryGetMmStatusChangedV1Notification(out var mmStatusChangedV1Notification))
			{
				return mmStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetMmControlsChangedV1Notification(out var mmControlsChangedV1Notification))
			{
				return mmControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetNfmiStatusChangedV1Notification(out var nfmiStatusChangedV1Notification))
			{
				return nfmiStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetNfmiControlsChangedV1Notification(out var nfmiControlsChangedV1Notification))
			{
				return nfmiControlsChangedV1Notification.ToString();
			}
			// The Rf status V1a and V1b forms are tried before plain V1, in that order.
			if (notification.TryGetRfStatusChangedV1aNotification(out var rfStatusChangedV1aNotification))
			{
				return rfStatusChangedV1aNotification.ToString();
			}
			if (notification.TryGetRfStatusChangedV1bNotification(out var rfStatusChangedV1bNotification))
			{
				return rfStatusChangedV1bNotification.ToString();
			}
			if (notification.TryGetRfStatusChangedV1Notification(out var rfStatusChangedV1Notification))
			{
				return rfStatusChangedV1Notification.ToString();
			}
			// The Rf controls V1a form precedes plain V1.
			if (notification.TryGetRfControlsChangedV1aNotification(out var rfControlsChangedV1aNotification))
			{
				return rfControlsChangedV1aNotification.ToString();
			}
			if (notification.TryGetRfControlsChangedV1Notification(out var rfControlsChangedV1Notification))
			{
				return rfControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetRfAncsPingV1Notification(out var rfAncsPingV1Notification))
			{
				return rfAncsPingV1Notification.ToString();
			}
			// The RfTestResult subforms from the 2 Mbps receiver test through RfMfi are all tried
			// before RfTestResultV1.
			if (notification.TryGetRfTestResult2MbpsLeReceiverTestV1Notification(out var rfTestResult2MbpsLeReceiverTestV1Notification))
			{
				return rfTestResult2MbpsLeReceiverTestV1Notification.ToString();
			}
			if (notification.TryGetRfTestResult2MbpsLeTransmitterTestV1Notification(out var rfTestResult2MbpsLeTransmitterTestV1Notification))
			{
				return rfTestResult2MbpsLeTransmitterTestV1Notification.ToString();
			}
			if (notification.TryGetRfTestResult2MbpsLeTransmitterTestV2Notification(out var rfTestResult2MbpsLeTransmitterTestV2Notification))
			{
				return rfTestResult2MbpsLeTransmitterTestV2Notification.ToString();
			}
			if (notification.TryGetRfTestResult2MbpsModulatedTransmitSweepV1Notification(out var rfTestResult2MbpsModulatedTransmitSweepV1Notification))
			{
				return rfTestResult2MbpsModulatedTransmitSweepV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultCrystalTrimV1Notification(out var rfTestResultCrystalTrimV1Notification))
			{
				return rfTestResultCrystalTrimV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultCwSweepV1Notification(out var rfTestResultCwSweepV1Notification))
			{
				return rfTestResultCwSweepV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultCwTransmitTestV1Notification(out var rfTestResultCwTransmitTestV1Notification))
			{
				return rfTestResultCwTransmitTestV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultE2eAdvertisingChannelTestV1Notification(out var rfTestResultE2eAdvertisingChannelTestV1Notification))
			{
				return rfTestResultE2eAdvertisingChannelTestV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultE2eDataChannelTestV1Notification(out var rfTestResultE2eDataChannelTestV1Notification))
			{
				return rfTestResultE2eDataChannelTestV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultNopV1Notification(out var rfTestResultNopV1Notification))
			{
				return rfTestResultNopV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultRfMfiV1Notification(out var rfTestResultRfMfiV1Notification))
			{
				return rfTestResultRfMfiV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultV1Notification(out var rfTestResultV1Notification))
			{
				return rfTestResultV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultWirelessConnectionRssiValuesV1Notification(out var rfTestResultWirelessConnectionRssiValuesV1Notification))
			{
				return rfTestResultWirelessConnectionRssiValuesV1Notification.ToString();
			}
			if (notification.TryGetRfTestResultWirelessRssiV1Notification(out var rfTestResultWirelessRssiV1Notification))
			{
				return rfTestResultWirelessRssiV1Notification.ToString();
			}
			if (notification.TryGetRfBlePairedDeviceListChangedV1Notification(out var rfBlePairedDeviceListChangedV1Notification))
			{
				return rfBlePairedDeviceListChangedV1Notification.ToString();
			}
			if (notification.TryGetRfBroadcastDeviceListChangedV1Notification(out var rfBroadcastDeviceListChangedV1Notification))
			{
				return rfBroadcastDeviceListChangedV1Notification.ToString();
			}
			if (notification.TryGetRfAuracastSourceFoundV1Notification(out var rfAuracastSourceFoundV1Notification))
			{
				return rfAuracastSourceFoundV1Notification.ToString();
			}
			if (notification.TryGetRfAuracastStatusChangedV1Notification(out var rfAuracastStatusChangedV1Notification))
			{
				return rfAuracastStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetRicStatusChangedV1Notification(out var ricStatusChangedV1Notification))
			{
				return ricStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetRicControlsChangedV1Notification(out var ricControlsChangedV1Notification))
			{
				return ricControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetRicSensorModeRequestCompletedV1Notification(out var ricSensorModeRequestCompletedV1Notification))
			{
				return ricSensorModeRequestCompletedV1Notification.ToString();
			}
			if (notification.TryGetSrStatusChangedV1Notification(out var srStatusChangedV1Notification))
			{
				return srStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetSrControlsChangedV1Notification(out var srControlsChangedV1Notification))
			{
				return srControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetSysStatusChangedV1Notification(out var sysStatusChangedV1Notification))
			{
				return sysStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetSysControlsChangedV1Notification(out var sysControlsChangedV1Notification))
			{
				return sysControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetSysBatteryStatusChangedV1Notification(out var sysBatteryStatusChangedV1Notification))
			{
				return sysBatteryStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetSysWiCrosTxBatteryStatusChangedV1Notification(out var sysWiCrosTxBatteryStatusChangedV1Notification))
			{
				return sysWiCrosTxBatteryStatusChangedV1Notification.ToString();
			}
			if (notification.TryGetUiStatusChangedV1Notification(out var uiStatusChangedV1Notification))
			{
				return uiStatusChangedV1Notification.ToString();
			}
			// The Ui controls V1a form precedes plain V1, matching the narrowing overload earlier
			// in the class.
			if (notification.TryGetUiControlsChangedV1aNotification(out var uiControlsChangedV1aNotification))
			{
				return uiControlsChangedV1aNotification.ToString();
			}
			if (notification.TryGetUiControlsChangedV1Notification(out var uiControlsChangedV1Notification))
			{
				return uiControlsChangedV1Notification.ToString();
			}
			if (notification.TryGetUiFeatureCompletedV1Notification(out var uiFeatureCompletedV1Notification))
			{
				return uiFeatureCompletedV1Notification.ToString();
			}
			if (notification.TryGetUiIndicatorCompletedV1Notification(out var uiIndicatorCompletedV1Notification))
			{
				return uiIndicatorCompletedV1Notification.ToString();
			}
			if (notification.TryGetUiLocalUiEventV1Notification(out var uiLocalUiEventV1Notification))
			{
				return uiLocalUiEventV1Notification.ToString();
			}
			// Ui control-state subforms follow; each runs its own CanDeserialize in turn until one
			// accepts.
			if (notification.TryGetUiAccessoryStreamingVolumeControlStateChangedV1Notification(out var uiAccessoryStreamingVolumeControlStateChangedV1Notification))
			{
				return uiAccessoryStreamingVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiAdaptiveTuningControlStateChangedV1Notification(out var uiAdaptiveTuningControlStateChangedV1Notification))
			{
				return uiAdaptiveTuningControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiAdaptiveTuningControlStateChangedV2Notification(out var uiAdaptiveTuningControlStateChangedV2Notification))
			{
				return uiAdaptiveTuningControlStateChangedV2Notification.ToString();
			}
			if (notification.TryGetUiAshaStreamingVolumeControlStateChangedV1Notification(out var uiAshaStreamingVolumeControlStateChangedV1Notification))
			{
				return uiAshaStreamingVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiBalanceControlStateChangedV1Notification(out var uiBalanceControlStateChangedV1Notification))
			{
				return uiBalanceControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiControlStateChangedV1Notification(out var uiControlStateChangedV1Notification))
			{
				return uiControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiEqualizerBassControlStateChangedV1Notification(out var uiEqualizerBassControlStateChangedV1Notification))
			{
				return uiEqualizerBassControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiEqualizerMiddleControlStateChangedV1Notification(out var uiEqualizerMiddleControlStateChangedV1Notification))
			{
				return uiEqualizerMiddleControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiEqualizerTrebleControlStateChangedV1Notification(out var uiEqualizerTrebleControlStateChangedV1Notification))
			{
				return uiEqualizerTrebleControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiGassVolumeControlStateChangedV1Notification(out var uiGassVolumeControlStateChangedV1Notification))
			{
				return uiGassVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiIsoStreamingVolumeControlStateChangedV1Notification(out var uiIsoStreamingVolumeControlStateChangedV1Notification))
			{
				return uiIsoStreamingVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiLeaStreamingVolumeControlStateChangedV1Notification(out var uiLeaStreamingVolumeControlStateChangedV1Notification))
			{
				return uiLeaStreamingVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiLeAudioStreamingVolumeControlStateChangedV1Notification(out var uiLeAudioStreamingVolumeControlStateChangedV1Notification))
			{
				return uiLeAudioStreamingVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiMemoryControlStateChangedV1Notification(out var uiMemoryControlStateChangedV1Notification))
			{
				return uiMemoryControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiMicrophoneVolumeControlStateChangedV1Notification(out var uiMicrophoneVolumeControlStateChangedV1Notification))
			{
				return uiMicrophoneVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiNoiseReductionControlStateChangedV1Notification(out var uiNoiseReductionControlStateChangedV1Notification))
			{
				return uiNoiseReductionControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiPowerControlStateChangedV1Notification(out var uiPowerControlStateChangedV1Notification))
			{
				return uiPowerControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiPvaControlStateChangedV1Notification(out var uiPvaControlStateChangedV1Notification))
			{
				return uiPvaControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiSelfCheckControlStateChangedV1Notification(out var uiSelfCheckControlStateChangedV1Notification))
			{
				return uiSelfCheckControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiStreaming2ControlStateChangedV1Notification(out var uiStreaming2ControlStateChangedV1Notification))
			{
				return uiStreaming2ControlStateChangedV1Notification.ToString();
			}
			// The streaming control V1a form and both V1b forms are checked before the plain V1
			// form.
			if (notification.TryGetUiStreamingControlStateChangedV1aNotification(out var uiStreamingControlStateChangedV1aNotification))
			{
				return uiStreamingControlStateChangedV1aNotification.ToString();
			}
			if (notification.TryGetUiStreamingControlStateChangedV1bStreamingControlDeviceListNotification(out var uiStreamingControlStateChangedV1bStreamingControlDeviceListNotification))
			{
				return uiStreamingControlStateChangedV1bStreamingControlDeviceListNotification.ToString();
			}
			if (notification.TryGetUiStreamingControlStateChangedV1bStreamingControlNotification(out var uiStreamingControlStateChangedV1bStreamingControlNotification))
			{
				return uiStreamingControlStateChangedV1bStreamingControlNotification.ToString();
			}
			if (notification.TryGetUiStreamingControlStateChangedV1Notification(out var uiStreamingControlStateChangedV1Notification))
			{
				return uiStreamingControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiStreamingEqualizerBassControlStateChangedV1Notification(out var uiStreamingEqualizerBassControlStateChangedV1Notification))
			{
				return uiStreamingEqualizerBassControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiStreamingEqualizerMiddleControlStateChangedV1Notification(out var uiStreamingEqualizerMiddleControlStateChangedV1Notification))
			{
				return uiStreamingEqualizerMiddleControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiStreamingEqualizerTrebleControlStateChangedV1Notification(out var uiStreamingEqualizerTrebleControlStateChangedV1Notification))
			{
				return uiStreamingEqualizerTrebleControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiTinnitusVolumeControlStateChangedV1Notification(out var uiTinnitusVolumeControlStateChangedV1Notification))
			{
				return uiTinnitusVolumeControlStateChangedV1Notification.ToString();
			}
			if (notification.TryGetUiWindReductionControlStateChangedV1Notification(out var uiWindReductionControlStateChangedV1Notification))
			{
				return uiWindReductionControlStateChangedV1Notification.ToString();
			}
			// This is the last typed check; falling past it means no decoder in the chain accepted
			// the notification.
			if (notification.TryGetUiPvaRequestTriggeredV1Notification(out var uiPvaRequestTriggeredV1Notification))
			{
				return uiPvaRequestTriggeredV1Notification.ToString();
			}

			// Fallback text, built only when every typed check has refused the notification.
			var decoded = new StringBuilder();
			// GroupId is appended as its raw value before any name lookup, so the number always
			// appears even when the switch finds a named group.
			decoded.Append(notification.GroupId);
			// No space follows this comma, while the event part ends with a comma and a space; for
			// example, a GroupId of 200 that matched no case with EventId 4 gives 200,4, followed
			// directly by the argument hex.
			decoded.Append(",");

			// GroupId is cast to EnsEventGroupIds only to choose which enum names the event id;
			// each group has its own event code enum, so the same EventId can print different
			// names in different groups.
			switch ((EnsEventGroupIds)notification.GroupId)
			{
				// Each case casts EventId to that group's event enum, and interpolation prints the
				// member name when the value is defined in that enum.
				case EnsEventGroupIds.AFS:
					// The interpolated text is passed to AppendFormat as its format string with no
					// arguments; enum names and digits contain no braces, so the text is appended
					// unchanged.
					decoded.AppendFormat($"{(AFSGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.Audio:
					decoded.AppendFormat($"{(AudioGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.Debug:
					decoded.AppendFormat($"{(DebugGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.Device:
					decoded.AppendFormat($"{(DeviceGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.DFU:
					decoded.AppendFormat($"{(DFUGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.EmergencyManagement:
					decoded.AppendFormat($"{(EmergencyManagementGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.ENS:
					decoded.AppendFormat($"{(ENSGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.IMU:
					decoded.AppendFormat($"{(IMUGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.LPI:
					decoded.AppendFormat($"{(LPIGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.Multimodal:
					decoded.AppendFormat($"{(MultimodalGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.NFMI:
					decoded.AppendFormat($"{(NFMIGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.RF:
					decoded.AppendFormat($"{(RFGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.RIC:
					decoded.AppendFormat($"{(RICGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.SmartReminders:
					decoded.AppendFormat($"{(SmartRemindersGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.System:
					decoded.AppendFormat($"{(SystemGroupEventCode)notification.EventId}, ");
					break;
				case EnsEventGroupIds.UI:
					decoded.AppendFormat($"{(UIGroupEventCode)notification.EventId}, ");
					break;
				// Groups outside the listed cases get the raw EventId number with no name lookup.
				default:
					decoded.AppendFormat($"{notification.EventId}, ");
					break;
			}

			// ArgumentBytes goes through ToHexString from the common extensions with a single
			// space as its argument, and is appended directly after the event part's trailing
			// comma and space.
			decoded.Append(notification.ArgumentBytes.ToHexString(" "));
			return decoded.ToString();
		}
	}
}
