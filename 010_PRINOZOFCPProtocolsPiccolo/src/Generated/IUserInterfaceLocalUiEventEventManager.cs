using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event LocalUiEvent.
	/// </summary>
	/// <remarks>
	/// Notification that a UI event has occurred.
	/// </remarks>
	public interface IUserInterfaceLocalUiEventEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event LocalUiEvent.
		/// </summary>
		event EventHandler<IUiLocalUiEventV1Notification> LocalUiEventReceived;
	}
}
