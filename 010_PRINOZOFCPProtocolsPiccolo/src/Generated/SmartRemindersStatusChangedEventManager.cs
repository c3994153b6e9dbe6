using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Represents the event manager for the SmartRemindersStatusChanged event.
	/// </summary>
	public class SmartRemindersStatusChangedEventManager : PRINOZO.FCP.Protocols.Piccolo.Generated.ISmartRemindersStatusChangedEventManager,
			PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsEventManager,
			PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>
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
		/// Initializes a new instance of the <see cref="SmartRemindersStatusChangedEventManager"/> class.
		/// </summary>
		/// <param name="subscribeCommand">A command instance for use making subscribe calls.</param>
		/// <param name="notifier">A reference to the event notification service.</param>
		/// <param name="asyncLock">An asynchronous-specific lock instance.</param>
		/// <param name="logger">The logger instance.</param>
		public SmartRemindersStatusChangedEventManager(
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
			EventCode = PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode.StatusChanged;
		}
		#endregion // Constructors

		#region Events (1)

		public event EventHandler<Protocols.Piccolo.Generated.ISrStatusChangedV1Notification> StatusChangedReceived;
		#endregion // Events

		#region Properties (1)

		/// <summary>
		/// Gets the event code handled by this manager.
		/// </summary>
		public PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode EventCode { get; }
		#endregion // Properties

		#region Methods (6)

		// Private Methods (1)

		private void OnEventReceived( object sender,
				PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotification notification)
		{
			// This handler sees every notification the notifier raises, so only the SmartReminders
			// group with this event id is decoded.
			if( notification.GroupId != Protocols.Piccolo.PiccoloEventGroupId.SmartReminders ||
					notification.EventId != (byte) EventCode )
				return;

			// If the decoder rejects the payload, nothing is raised.
			Protocols.Piccolo.Generated.ISrStatusChangedV1Notification v1Notification;
			if( notification.TryGetSrStatusChangedV1Notification(out v1Notification) )
				StatusChangedReceived?.Invoke( this, v1Notification );
		}


		// Public Methods (5)

		/// <summary>
		/// Increments count of subscriptions for the current event code.
		/// </summary>
		/// <returns>The count of subscriptions after incrementing.</returns>
		public int IncrementCount()
		{
			// Only the step from 0 to 1 attaches the handler, so extra subscribers never add a
			// second delegate.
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
			// Lets the caller tell a real drop from 1 to 0 apart from a call made at 0.
			previousCount = _numSubscriptions;

			 _numSubscriptions -= 1;

			// Detached only on reaching exactly zero. From 0 the count goes to -1 with no detach,
			// and the clamp restores 0.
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
			// Detaches only when attached. At zero this does nothing.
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
			// Request for the SmartReminders group with isSubscribe true, holding only this
			// manager.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.SmartReminders,
					true, // isSubscribe
					_subscribeCommand,
					_logger);

			request.AddSubscription(this);

			// The lock is passed in and shared with sibling managers and the group manager, so
			// commits never overlap.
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
					PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.SmartReminders,
					false, // isSubscribe
					_subscribeCommand,
					_logger);

			request.AddSubscription(this);

			using( await _lock.LockAsync().ConfigureAwait(false) )
			{
				await request.CommitAsync().ConfigureAwait(false);
			}
		}
		#endregion Methods
	}
}
