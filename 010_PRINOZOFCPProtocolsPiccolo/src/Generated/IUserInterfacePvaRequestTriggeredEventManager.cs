using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event PvaRequestTriggered.
	/// </summary>
	/// <remarks>
	/// Trigger notification.  Request from a hearing aid to the UI controller to relay the request to the phone that the PVA be brought to the foreground and present its user experience.
	/// </remarks>
	public interface IUserInterfacePvaRequestTriggeredEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event PvaRequestTriggered.
		/// </summary>
		event EventHandler<IUiPvaRequestTriggeredV1Notification> PvaRequestTriggeredReceived;
	}
}
