/*
 * Routes RF TestResult notifications from the shared notification service to fourteen typed
 * events, and sends subscribe or unsubscribe requests to the device for that one event code. A
 * subscription count decides when OnEventReceived is attached to the notifier and when it is
 * removed. The first increment attaches the handler, and the decrement that reaches zero removes
 * it. SubscribeAsync and UnsubscribeAsync each build a one-entry request for the RF group that
 * holds this object as its counter. They commit it while holding the async lock supplied by the
 * caller.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Represents the event manager for the RfTestResult event.
	/// </summary>
	public class RfTestResultEventManager : PRINOZO.FCP.Protocols.Piccolo.Generated.IRfTestResultEventManager,
			PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsEventManager,
			PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode>
	{
		#region Fields (5)

		/// <summary>
		/// Handed to every request built in SubscribeAsync and UnsubscribeAsync; the constructor
		/// does not check it for null.
		/// </summary>
		private readonly PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscribeV1Command _subscribeCommand;
		private readonly PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotificationServiceNotifier _notifier;
		/// <summary>
		/// Supplied by the caller and never created here, so every manager built with the same
		/// AsyncLock instance has its commits serialized with this one.
		/// </summary>
		private readonly Nito.AsyncEx.AsyncLock _lock;
		private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;
		/// <summary>
		/// Number of outstanding subscriptions; the handler is attached exactly while this is above
		/// zero, and DecrementCount never leaves it negative.
		/// </summary>
		private int _numSubscriptions;
		#endregion // Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="RfTestResultEventManager"/> class.
		/// </summary>
		/// <param name="subscribeCommand">A command instance for use making subscribe calls.</param>
		/// <param name="notifier">A reference to the event notification service.</param>
		/// <param name="asyncLock">An asynchronous-specific lock instance.</param>
		/// <param name="logger">The logger instance.</param>
		public RfTestResultEventManager(
				PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscribeV1Command subscribeCommand,
				PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotificationServiceNotifier notifier,
				Nito.AsyncEx.AsyncLock asyncLock,
				PRINOZO.Common.Logging.ICategorizedLogger logger)
		{
			_subscribeCommand = subscribeCommand;
			_notifier = notifier;
			_lock = asyncLock;
			_logger = logger;

			// Fixed for the life of the object; OnEventReceived compares its byte value with each
			// notification's EventId.
			EventCode = PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode.TestResult;
		}
		#endregion // Constructors

		#region Events (14)

		/// <summary>
		/// Raised from OnEventReceived on whatever thread raises the notifier's
		/// PiccoloEventReceived, with this manager as sender.
		/// </summary>
		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultV1Notification> TestResultReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResult2MbpsLeReceiverTestV1Notification> TestResult2MbpsLeReceiverTestReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResult2MbpsLeTransmitterTestV1Notification> TestResult2MbpsLeTransmitterTestReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResult2MbpsLeTransmitterTestV2Notification> TestResult2MbpsLeTransmitterTestV2Received;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResult2MbpsModulatedTransmitSweepV1Notification> TestResult2MbpsModulatedTransmitSweepReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultCrystalTrimV1Notification> TestResultCrystalTrimReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultCwSweepV1Notification> TestResultCwSweepReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultCwTransmitTestV1Notification> TestResultCwTransmitTestReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultE2eAdvertisingChannelTestV1Notification> TestResultE2eAdvertisingChannelTestReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultE2eDataChannelTestV1Notification> TestResultE2eDataChannelTestReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultNopV1Notification> TestResultNopReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultRfMfiV1Notification> TestResultRfMfiReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultWirelessConnectionRssiValuesV1Notification> TestResultWirelessConnectionRssiValuesReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfTestResultWirelessRssiV1Notification> TestResultWirelessRssiReceived;
		#endregion // Events

		#region Properties (1)

		/// <summary>
		/// Gets the event code handled by this manager.
		/// </summary>
		public PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode EventCode { get; }
		#endregion // Properties

		#region Methods (6)

		// Private Methods (1)

		private void OnEventReceived( object sender,
				PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotification notification)
		{
			// Every notification raised by the notifier reaches this handler, so anything outside
			// the RF group or with another event id is dropped before any conversion is attempted.
			if( notification.GroupId != Protocols.Piccolo.PiccoloEventGroupId.RF ||
					notification.EventId != (byte) EventCode )
				return;

			// The TryGet calls are independent ifs, not an else-if chain: a notification that
			// converts to several payload shapes fires each matching event in this order, and
			// ?.Invoke skips events with no handlers.
			Protocols.Piccolo.Generated.IRfTestResultV1Notification v1Notification;
			if( notification.TryGetRfTestResultV1Notification(out v1Notification) )
				TestResultReceived?.Invoke( this, v1Notification );

			Protocols.Piccolo.Generated.IRfTestResult2MbpsLeReceiverTestV1Notification v1Notification1;
			if( notification.TryGetRfTestResult2MbpsLeReceiverTestV1Notification(out v1Notification1) )
				TestResult2MbpsLeReceiverTestReceived?.Invoke( this, v1Notification1 );

			Protocols.Piccolo.Generated.IRfTestResult2MbpsLeTransmitterTestV1Notification v1Notification2;
			if( notification.TryGetRfTestResult2MbpsLeTransmitterTestV1Notification(out v1Notification2) )
				TestResult2MbpsLeTransmitterTestReceived?.Invoke( this, v1Notification2 );

			// The V2 transmitter payload has its own event, so V1 handlers are not called for V2
			// data unless the V1 conversion also succeeds.
			Protocols.Piccolo.Generated.IRfTestResult2MbpsLeTransmitterTestV2Notification v2Notification;
			if( notification.TryGetRfTestResult2MbpsLeTransmitterTestV2Notification(out v2Notification) )
				TestResult2MbpsLeTransmitterTestV2Received?.Invoke( this, v2Notification );

			Protocols.Piccolo.Generated.IRfTestResult2MbpsModulatedTransmitSweepV1Notification v1Notification3;
			if( notification.TryGetRfTestResult2MbpsModulatedTransmitSweepV1Notification(out v1Notification3) )
				TestResult2MbpsModulatedTransmitSweepReceived?.Invoke( this, v1Notification3 );

			Protocols.Piccolo.Generated.IRfTestResultCrystalTrimV1Notification v1Notification4;
			if( notification.TryGetRfTestResultCrystalTrimV1Notification(out v1Notification4) )
				TestResultCrystalTrimReceived?.Invoke( this, v1Notification4 );

			Protocols.Piccolo.Generated.IRfTestResultCwSweepV1Notification v1Notification5;
			if( notification.TryGetRfTestResultCwSweepV1Notification(out v1Notification5) )
				TestResultCwSweepReceived?.Invoke( this, v1Notification5 );

			Protocols.Piccolo.Generated.IRfTestResultCwTransmitTestV1Notification v1Notification6;
			if( notification.TryGetRfTestResultCwTransmitTestV1Notification(out v1Notification6) )
				TestResultCwTransmitTestReceived?.Invoke( this, v1Notification6 );

			Protocols.Piccolo.Generated.IRfTestResultE2eAdvertisingChannelTestV1Notification v1Notification7;
			if( notification.TryGetRfTestResultE2eAdvertisingChannelTestV1Notification(out v1Notification7) )
				TestResultE2eAdvertisingChannelTestReceived?.Invoke( this, v1Notification7 );

			Protocols.Piccolo.Generated.IRfTestResultE2eDataChannelTestV1Notification v1Notification8;
			if( notification.TryGetRfTestResultE2eDataChannelTestV1Notification(out v1Notification8) )
				TestResultE2eDataChannelTestReceived?.Invoke( this, v1Notification8 );

			Protocols.Piccolo.Generated.IRfTestResultNopV1Notification v1Notification9;
			if( notification.TryGetRfTestResultNopV1Notification(out v1Notification9) )
				TestResultNopReceived?.Invoke( this, v1Notification9 );

			Protocols.Piccolo.Generated.IRfTestResultRfMfiV1Notification v1Notification10;
			if( notification.TryGetRfTestResultRfMfiV1Notification(out v1Notification10) )
				TestResultRfMfiReceived?.Invoke( this, v1Notification10 );

			Protocols.Piccolo.Generated.IRfTestResultWirelessConnectionRssiValuesV1Notification v1Notification11;
			if( notification.TryGetRfTestResultWirelessConnectionRssiValuesV1Notification(out v1Notification11) )
				TestResultWirelessConnectionRssiValuesReceived?.Invoke( this, v1Notification11 );

			Protocols.Piccolo.Generated.IRfTestResultWirelessRssiV1Notification v1Notification12;
			if( notification.TryGetRfTestResultWirelessRssiV1Notification(out v1Notification12) )
				TestResultWirelessRssiReceived?.Invoke( this, v1Notification12 );
		}


		// Public Methods (5)

		/// <summary>
		/// Increments count of subscriptions for the current event code.
		/// </summary>
		/// <returns>The count of subscriptions after incrementing.</returns>
		public int IncrementCount()
		{
			// Example: going from 0 to 1 attaches the handler; going from 1 to 2 only counts, so
			// the handler is never attached twice and each event fires once per notification.
			_numSubscriptions += 1;

			if( _numSubscriptions == 1 )
			{
				_notifier.PiccoloEventReceived += OnEventReceived;
			}

			return _numSubscriptions;
		}

		/// <summary>
		/// Decrements count of subscriptions for the current event code.
		/// </summary>
		/// <param name="previousCount">The count of subscriptions prior to decrementing.</param>
		/// <returns>The number of subscriptions currently registered.</returns>
		public int DecrementCount(
				out int previousCount)
		{
			// Captured before any change, so a caller can tell a real 1 to 0 transition from a
			// call made while already at 0.
			previousCount = _numSubscriptions;

			 // Example: from 1 the count becomes 0 and the handler is removed; from 0 it becomes
			 // -1, no removal happens because nothing was attached, and the clamp below restores
			 // 0.
			 _numSubscriptions -= 1;

			if( _numSubscriptions == 0 )
			{
				_notifier.PiccoloEventReceived -= OnEventReceived;
			}

			// The clamp runs after the zero check so that only an exact drop to zero removes the
			// handler.
			_numSubscriptions = Math.Max(
					0, // minimum value
					_numSubscriptions // current value
					);

			return _numSubscriptions;
		}

		/// <summary>
		/// Resets the state of the event, if necessary.
		/// </summary>
		public void ResetState()
		{
			// The handler is attached only while the count is positive, so removal happens only
			// then; the count goes straight to zero without sending any request to the device.
			if( _numSubscriptions > 0 )
			{
				_notifier.PiccoloEventReceived -= OnEventReceived;
				_numSubscriptions = 0;
			}
		}

		/// <summary>
		/// Subscribes to the supported event.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task SubscribeAsync()
		{
			// The true flag makes this a subscribe request for the RF event group.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.RF,
					true, // isSubscribe
					_subscribeCommand,
					_logger);

			// This object is added as the request's subscription counter for its own event code.
			request.AddSubscription(this);

			// Only the commit runs under the lock; building the request needs none.
			// ConfigureAwait(false) lets the continuations run without returning to the caller's
			// synchronization context.
			using( await _lock.LockAsync().ConfigureAwait(false) )
			{
				await request.CommitAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Unsubscribes from the supported event.
		/// </summary>
		/// <returns>The asynchronous task.</returns>
		public async Task UnsubscribeAsync()
		{
			// The same request shape as SubscribeAsync, but with the flag false so it asks to
			// unsubscribe.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.RF,
					false, // isSubscribe
					_subscribeCommand,
					_logger);

			request.AddSubscription(this);

			// Shares the lock with SubscribeAsync and with other managers given the same instance,
			// so a subscribe and an unsubscribe commit never overlap.
			using( await _lock.LockAsync().ConfigureAwait(false) )
			{
				await request.CommitAsync().ConfigureAwait(false);
			}
		}
		#endregion Methods
	}
}
