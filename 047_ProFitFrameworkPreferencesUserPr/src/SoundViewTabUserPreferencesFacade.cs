using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	/// <summary>
	/// Facade to the UserPreferences for the SoundView Tab.
	/// </summary>
	public class SoundViewTabUserPreferencesFacade : SoundViewAccessUserPreferencesFacade
	{
		#region Constructor --------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public SoundViewTabUserPreferencesFacade() { }

		#endregion Constructor -----------------------------------------

		#region Events -------------------------------------------------

		/// <summary>
		/// Event to pass on the DisplayAudiometricThresholds change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler DisplayAudiometricThresholdsChanged
		{
			// The event has no backing field; handlers are stored on the delegate kept for this
			// preference key, so add and remove must name the same key.
			add { getMyDelegate(UserPreference.DisplayAudiometricThresholdsForSoundView).m_handler += value; }
			remove { getMyDelegate(UserPreference.DisplayAudiometricThresholdsForSoundView).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the DisplaySoftTargetResponse change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler DisplaySoftTargetResponseChanged
		{
			// Each key has its own handler list, so subscribing here is not notified of changes to
			// the other SoundView labels.
			add { getMyDelegate(UserPreference.DisplaySoftTargetResponseForSoundView).m_handler += value; }
			remove { getMyDelegate(UserPreference.DisplaySoftTargetResponseForSoundView).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the DisplayAverageTargetResponse change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler DisplayAverageTargetResponseChanged
		{
			add { getMyDelegate(UserPreference.DisplayAverageTargetResponseForSoundView).m_handler += value; }
			remove { getMyDelegate(UserPreference.DisplayAverageTargetResponseForSoundView).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the DisplayLoudTargetResponse change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler DisplayLoudTargetResponseChanged
		{
			add { getMyDelegate(UserPreference.DisplayLoudTargetResponseForSoundView).m_handler += value; }
			remove { getMyDelegate(UserPreference.DisplayLoudTargetResponseForSoundView).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the DisplayMaxOutput change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler DisplayMaxOutputChanged
		{
			// It hides any inherited member of the same name with 'new', so a caller holding the
			// base type reaches the base member instead.
			add { getMyDelegate(UserPreference.DisplayMaxOutputForSoundView).m_handler += value; }
			remove { getMyDelegate(UserPreference.DisplayMaxOutputForSoundView).m_handler -= value; }
		}
		#endregion Events ----------------------------------------------
	}
}
