using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Represents the event manager for the RfStatusChanged event.
	/// </summary>
	public class RfStatusChangedEventManager : PRINOZO.FCP.Protocols.Piccolo.Generated.IRfStatusChangedEventManager,
			PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsEventManager,
			PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode>
	{
		#region Fields (5)

		/// <summary>
		/// Shared with the other managers that take the same command, notifier and lock.
		/// </summary>
		private readonly PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscribeV1Command _subscribeCommand;
		private readonly PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotificationServiceNotifier _notifier;
		private readonly Nito.AsyncEx.AsyncLock _lock;
		private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;
		/// <summary>
		/// Number of active subscribers. The handler is attached to the notifier only while this is
		/// above zero.
		/// </summary>
		private int _numSubscriptions;
		#endregion // Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="RfStatusChangedEventManager"/> class.
		/// </summary>
		/// <param name="subscribeCommand">A command instance for use making subscribe calls.</param>
		/// <param name="notifier">A reference to the event notification service.</param>
		/// <param name="asyncLock">An asynchronous-specific lock instance.</param>
		/// <param name="logger">The logger instance.</param>
		public RfStatusChangedEventManager(
				PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscribeV1Command subscribeCommand,
				PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotificationServiceNotifier notifier,
				Nito.AsyncEx.AsyncLock asyncLock,
				PRINOZO.Common.Logging.ICategorizedLogger logger)
		{
			_subscribeCommand = subscribeCommand;
			_notifier = notifier;
			_lock = asyncLock;
			_logger = logger;

			// Fixed at construction. OnEventReceived compares its byte value with each
			// notification's EventId.
			EventCode = PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode.StatusChanged;
		}
		#endregion // Constructors

		#region Events (3)

		public event EventHandler<Protocols.Piccolo.Generated.IRfStatusChangedV1Notification> StatusChangedReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfStatusChangedV1aNotification> StatusChangedV1aReceived;

		public event EventHandler<Protocols.Piccolo.Generated.IRfStatusChangedV1bNotification> StatusChangedV1bReceived;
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
			// This handler sees every notification the notifier raises, so group and event id must
			// both match before any decoding is tried.
			if( notification.GroupId != Protocols.Piccolo.PiccoloEventGroupId.RF ||
					notification.EventId != (byte) EventCode )
				return;

			// Each version is tried on its own, not as else-if. One notification can raise more
			// than one of the three events if several decoders accept it.
			Protocols.Piccolo.Generated.IRfStatusChangedV1Notification v1Notification;
			if( notification.TryGetRfStatusChangedV1Notification(out v1Notification) )
				StatusChangedReceived?.Invoke( this, v1Notification );

			Protocols.Piccolo.Generated.IRfStatusChangedV1aNotification v1aNotification;
			if( notification.TryGetRfStatusChangedV1aNotification(out v1aNotification) )
				StatusChangedV1aReceived?.Invoke( this, v1aNotification );

			Protocols.Piccolo.Generated.IRfStatusChangedV1bNotification v1bNotification;
			if( notification.TryGetRfStatusChangedV1bNotification(out v1bNotification) )
				StatusChangedV1bReceived?.Invoke( this, v1bNotification );
		}


		// Public Methods (5)

		/// <summary>
		/// Increments count of subscriptions for the current event code.
		/// </summary>
		/// <returns>The count of subscriptions after incrementing.</returns>
		public int IncrementCount()
		{
			// Only the step from 0 to 1 attaches the handler, so extra subscribers never add a
			// duplicate delegate. For example, counts 1, 2, 3 attach once.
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
			// Lets the caller tell a real drop from 1 to 0 apart from a call made when the count
			// was already 0.
			previousCount = _numSubscriptions;

			 _numSubscriptions -= 1;

			// The handler is detached only when the count reaches exactly zero. A call at zero
			// takes the count to -1, skips the detach, and the clamp below puts it back to 0.
			if( _numSubscriptions == 0 )
			{
				_notifier.PiccoloEventReceived -= OnEventReceived;
			}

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
			// Detaches only when IncrementCount has attached, that is, when the count is above
			// zero. Calling this at zero does nothing.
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
			// Request for the RF group with isSubscribe true, carrying this manager as its only
			// counter.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.RF,
					true, // isSubscribe
					_subscribeCommand,
					_logger);

			request.AddSubscription(this);

			// The lock is passed in and shared with sibling managers, so commits from different
			// managers never overlap. ConfigureAwait(false) avoids resuming on the caller's
			// context.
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
			// Same as SubscribeAsync, but with isSubscribe false.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.RFGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.RF,
					false, // isSubscribe
					_subscribeCommand,
					_logger);

			request.AddSubscription(this);

			// Taken only around the commit. Building the request needs no lock.
			using( await _lock.LockAsync().ConfigureAwait(false) )
			{
				await request.CommitAsync().ConfigureAwait(false);
			}
		}
		#endregion Methods
	}
}
