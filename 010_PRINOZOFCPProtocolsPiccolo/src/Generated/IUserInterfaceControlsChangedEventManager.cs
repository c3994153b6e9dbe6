using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event ControlsChanged.
	/// </summary>
	/// <remarks>
	/// Notification that one or more user interface controls have changed.
	/// </remarks>
	public interface IUserInterfaceControlsChangedEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event ControlsChanged.
		/// </summary>
		event EventHandler<IUiControlsChangedV1Notification> ControlsChangedReceived;
		/// <summary>
		/// Event ControlsChanged/a.
		/// </summary>
		event EventHandler<IUiControlsChangedV1aNotification> ControlsChangedV1aReceived;
	}
}
