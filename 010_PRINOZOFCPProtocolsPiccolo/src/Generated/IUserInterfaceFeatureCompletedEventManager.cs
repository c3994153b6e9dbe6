using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Event manager for the group event FeatureCompleted.
	/// </summary>
	/// <remarks>
	/// Notification that a UI feature has completed.
	/// </remarks>
	public interface IUserInterfaceFeatureCompletedEventManager : IEnsEventManager
	{
		/// <summary>
		/// The group event code.
		/// </summary>
		UIGroupEventCode EventCode { get; }

		/// <summary>
		/// Event FeatureCompleted.
		/// </summary>
		event EventHandler<IUiFeatureCompletedV1Notification> FeatureCompletedReceived;
	}
}
