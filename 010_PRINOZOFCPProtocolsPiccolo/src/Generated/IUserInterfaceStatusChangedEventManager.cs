using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event StatusChanged.
	/// </summary>
	/// <remarks>
	/// Notification that the user interface status has changed.
	/// </remarks>
	public interface IUserInterfaceStatusChangedEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event StatusChanged.
		/// </summary>
		event EventHandler<IUiStatusChangedV1Notification> StatusChangedReceived;
	}
}
