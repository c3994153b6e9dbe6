using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event IndicatorCompleted.
	/// </summary>
	/// <remarks>
	/// Notification that a UI indicator has completed.
	/// </remarks>
	public interface IUserInterfaceIndicatorCompletedEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event IndicatorCompleted.
		/// </summary>
		event EventHandler<IUiIndicatorCompletedV1Notification> IndicatorCompletedReceived;
	}
}
