using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Group events for the UserInterface subsystem.
	/// </summary>
	/// <seealso cref="IUserInterfaceSubsystem"/>
	public interface IUserInterfaceEventsManager
	{
		/// <summary>
		/// Subscribe many events.
		/// </summary>
		/// <param name="statusChanged">Subscribe event StatusChanged</param>
		/// <param name="controlsChanged">Subscribe event ControlsChanged</param>
		/// <param name="featureCompleted">Subscribe event FeatureCompleted</param>
		/// <param name="indicatorCompleted">Subscribe event IndicatorCompleted</param>
		/// <param name="localUiEvent">Subscribe event LocalUiEvent</param>
		/// <param name="controlStateChanged">Subscribe event ControlStateChanged</param>
		/// <param name="pvaRequestTriggered">Subscribe event PvaRequestTriggered</param>
		Task SubscribeManyAsync(bool statusChanged = default, bool controlsChanged = default, bool featureCompleted = default, bool indicatorCompleted = default, bool localUiEvent = default, bool controlStateChanged = default, bool pvaRequestTriggered = default);
		/// <summary>
		/// Subscribe to all events.
		/// </summary>
		Task SubscribeAllAsync();
		/// <summary>
		/// Unsubscribe many events.
		/// </summary>
		/// <param name="statusChanged">Unsubscribe event StatusChanged</param>
		/// <param name="controlsChanged">Unsubscribe event ControlsChanged</param>
		/// <param name="featureCompleted">Unsubscribe event FeatureCompleted</param>
		/// <param name="indicatorCompleted">Unsubscribe event IndicatorCompleted</param>
		/// <param name="localUiEvent">Unsubscribe event LocalUiEvent</param>
		/// <param name="controlStateChanged">Unsubscribe event ControlStateChanged</param>
		/// <param name="pvaRequestTriggered">Unsubscribe event PvaRequestTriggered</param>
		Task UnsubscribeManyAsync(bool statusChanged = default, bool controlsChanged = default, bool featureCompleted = default, bool indicatorCompleted = default, bool localUiEvent = default, bool controlStateChanged = default, bool pvaRequestTriggered = default);
		/// <summary>
		/// Unsubscribe all events.
		/// </summary>
		Task UnsubscribeAllAsync();

		/// <summary>
		/// Manage event subscription for event StatusChanged
		/// </summary>
		IUserInterfaceStatusChangedEventManager StatusChanged { get; }

		/// <summary>
		/// Manage event subscription for event ControlsChanged
		/// </summary>
		IUserInterfaceControlsChangedEventManager ControlsChanged { get; }

		/// <summary>
		/// Manage event subscription for event FeatureCompleted
		/// </summary>
		IUserInterfaceFeatureCompletedEventManager FeatureCompleted { get; }

		/// <summary>
		/// Manage event subscription for event IndicatorCompleted
		/// </summary>
		IUserInterfaceIndicatorCompletedEventManager IndicatorCompleted { get; }

		/// <summary>
		/// Manage event subscription for event LocalUiEvent
		/// </summary>
		IUserInterfaceLocalUiEventEventManager LocalUiEvent { get; }

		/// <summary>
		/// Manage event subscription for event ControlStateChanged
		/// </summary>
		IUserInterfaceControlStateChangedEventManager ControlStateChanged { get; }

		/// <summary>
		/// Manage event subscription for event PvaRequestTriggered
		/// </summary>
		IUserInterfacePvaRequestTriggeredEventManager PvaRequestTriggered { get; }
	}
}
