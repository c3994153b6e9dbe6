using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Represents the manager for events within the SmartReminders event group.
	/// </summary>
	public class SmartRemindersEventsManager : PRINOZO.FCP.Protocols.Piccolo.Generated.ISmartRemindersEventsManager
	{
		#region Fields (6)

		private readonly PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscribeV1Command _subscribeCommand;
		private readonly PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotificationServiceNotifier _notifier;
		private readonly Nito.AsyncEx.AsyncLock _lock;
		private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;
		/// <summary>
		/// Null until the matching property is first read. ResetState relies on that null to skip
		/// unused managers.
		/// </summary>
		private SmartRemindersStatusChangedEventManager _smartRemindersStatusChangedEventManager;
		private SmartRemindersControlsChangedEventManager _smartRemindersControlsChangedEventManager;
		#endregion // Fields

		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="SmartRemindersEventsManager"/> class.
		/// </summary>
		/// <param name="subscribeCommand">The command for subscribing to events.</param>
		/// <param name="notifier">A reference to the event notification service.</param>
		/// <param name="asyncLock">An asynchronous-specific lock instance.</param>
		/// <param name="logger">The logger instance.</param>
		public SmartRemindersEventsManager(
				PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscribeV1Command subscribeCommand,
				PRINOZO.FCP.Protocols.Piccolo.IPiccoloEventNotificationServiceNotifier notifier,
				Nito.AsyncEx.AsyncLock asyncLock,
				PRINOZO.Common.Logging.ICategorizedLogger logger)
		{
			// The command, notifier and lock are required and passed on to every child manager.
			// The logger may be null, hence the null-conditional logging calls below.
			_subscribeCommand = subscribeCommand.ThrowIfNull( "subscribeCommand" );
			_notifier = notifier.ThrowIfNull( "notifier" );
			_lock = asyncLock.ThrowIfNull( "asyncLock" );
			_logger = logger;
		}
		#endregion // Constructors

		#region Methods (9)

		// Public Methods (5)

		/// <summary>
		/// Resets the state of all event managers within this managing object.
		/// </summary>
		public void ResetState()
		{
			// Only child managers that were ever created are reset. A child never accessed has no
			// handler attached.
			_smartRemindersStatusChangedEventManager?.ResetState();
			_smartRemindersControlsChangedEventManager?.ResetState();
		}

		/// <summary>
		/// Begins asynchronous operation to subscribe many events.
		/// </summary>
		/// <remarks>
		/// Using the SubscribeManyAsync method the caller has the advantage of specifying
		/// multiple events to a single subscribe request.  If no event is specified,
		/// no request is made.
		/// </remarks>
		/// <param name="statusChanged">Indicates whether this event should be subscribed to.</param>
		/// <param name="controlsChanged">Indicates whether this event should be subscribed to.</param>
		/// <returns>The asynchronous subscribe many operation task.</returns>
		public async Task SubscribeManyAsync(
				bool statusChanged = false,
				bool controlsChanged = false)
		{
			// Both events go into one request, so the device receives a single subscribe call for
			// the group.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.SmartReminders,
					true, // isSubscribe
					_subscribeCommand,
					_logger);

			if( statusChanged )
			{
				// Reading StatusChanged here creates the child manager if it does not exist yet.
				_logger?.Info($"Requesting subscribe for {StatusChanged.EventCode}.");

				// The property is typed as the public interface. The cast reaches the counter
				// interface that the concrete class also implements.
				request.AddSubscription(
						(PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<
						PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>) StatusChanged);
			}

			if( controlsChanged )
			{
				_logger?.Info($"Requesting subscribe for {ControlsChanged.EventCode}.");

				request.AddSubscription(
						(PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<
						PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>) ControlsChanged);
			}

			// With both flags false, nothing is sent and the lock is never taken.
			if( !request.HasAny )
				return;

			// This is the same lock instance given to the children, so a group commit and a
			// single-event commit never run at once.
			using( await _lock.LockAsync().ConfigureAwait(false) )
			{
				await request.CommitAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Begins asynchronous operation to subscribe all events.
		/// </summary>
		/// <returns>The asynchronous subscribe many operation task.</returns>
		public Task SubscribeAllAsync()
		{
			// Same as passing true for both flags: one request holding both counters.
			return SubscribeManyAsync(
					true, // status changed
					true // controls changed
					);
		}

		/// <summary>
		/// Begins asynchronous operation to unsubscribe many events.
		/// </summary>
		/// <remarks>
		/// Using the UnsubscribeManyAsync method the caller has the advantage of
		/// specifying multiple events to a single unsubscribe request.  If no
		/// event is specified, no request is made.
		/// </remarks>
		/// <param name="statusChanged">Indicates whether this event should be unsubscribed from.</param>
		/// <param name="controlsChanged">Indicates whether this event should be unsubscribed from.</param>
		/// <returns>The asynchronous unsubscribe many operation task.</returns>
		public async Task UnsubscribeManyAsync(
				bool statusChanged = false,
				bool controlsChanged = false)
		{
			// Mirrors SubscribeManyAsync with isSubscribe false. Both events are combined into one
			// unsubscribe request.
			var request = new PRINOZO.FCP.Protocols.Piccolo.Generated.EnsManagerSubscriptionRequest<
					PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>(
					Protocols.Piccolo.Generated.SubscribeEventGroupIds.SmartReminders,
					false, // isSubscribe
					_subscribeCommand,
					_logger);

			if( statusChanged )
			{
				_logger?.Info($"Requesting unsubscribe for {StatusChanged.EventCode}.");

				request.AddSubscription(
						(PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<
						PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>) StatusChanged);
			}

			if( controlsChanged )
			{
				_logger?.Info($"Requesting unsubscribe for {ControlsChanged.EventCode}.");

				request.AddSubscription(
						(PRINOZO.FCP.Protocols.Piccolo.Generated.IEnsSubscriptionCounter<
						PRINOZO.FCP.Protocols.Piccolo.Generated.SmartRemindersGroupEventCode>) ControlsChanged);
			}

			// With both flags false, nothing is sent and the lock is never taken.
			if( !request.HasAny )
				return;

			using( await _lock.LockAsync().ConfigureAwait(false) )
			{
				await request.CommitAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Begins asynchronous operation to unsubscribe all events.
		/// </summary>
		/// <returns>The asynchronous unsubscribe many operation task.</returns>
		public Task UnsubscribeAllAsync()
		{
			return UnsubscribeManyAsync(
					true, // statusChanged
					true // controlsChanged
					);
		}


		// Properties (2)

		public PRINOZO.FCP.Protocols.Piccolo.Generated.ISmartRemindersStatusChangedEventManager StatusChanged
		{
			get
			{
				// Created on first read and kept in the field, so every later read returns the
				// same instance and its subscriber count.
				return ThreadSafe.LazyInit(
							ref _smartRemindersStatusChangedEventManager,
							() => new SmartRemindersStatusChangedEventManager(
									_subscribeCommand,
									_notifier,
									_lock,
									_logger) );
			}
		}

		public PRINOZO.FCP.Protocols.Piccolo.Generated.ISmartRemindersControlsChangedEventManager ControlsChanged
		{
			get
			{
				// Same lazy pattern as StatusChanged. The child shares this manager's command,
				// notifier, lock and logger.
				return ThreadSafe.LazyInit(
							ref _smartRemindersControlsChangedEventManager,
							() => new SmartRemindersControlsChangedEventManager(
									_subscribeCommand,
									_notifier,
									_lock,
									_logger) );
			}
		}
		#endregion Methods
	}
}
