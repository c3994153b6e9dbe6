using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	/// <summary>
	/// Facade to the UserPreferences for usage data tracking.
	/// </summary>
	public class TrackUsageDataUserPreferencesFacade : CommonDelegateUserPreferencesFacade
	{
		#region Constructor --------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public TrackUsageDataUserPreferencesFacade() {}

		#endregion Constructor -----------------------------------------

		#region Properties --------------------------------------------

		/// <summary>
		/// Gets if the IsTrackUsageDataUserPrefAvailable pref is available.
		/// </summary>
		public bool IsTrackUsageDataUserPrefAvailable { get { return true; } }

		/// <summary>
		/// Gets and sets the user's preference for 'TrackUsageData'.
		/// </summary>
		public bool TrackUsageData
		{
			// Read from the user preference manager; the setter only stages the new value.
			get { return UserPrefManager.GetBoolPreference(UserPreference.TrackUsageData); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.TrackUsageData, value); }
		}

		#endregion Properties ------------------------------------------

		#region Events -------------------------------------------------

		/// <summary>
		/// Event to pass on the TrackUsageData change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler TrackUsageDataChanged
		{
			// Subscribers are told of changes through the per-key delegate for TrackUsageData;
			// this facade raises nothing itself.
			add { getMyDelegate(UserPreference.TrackUsageData).m_handler += value; }
			remove { getMyDelegate(UserPreference.TrackUsageData).m_handler -= value; }
		}
		#endregion Events ----------------------------------------------
	}
}
