using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	/// <summary>
	/// Facade to the UserPreferences for SoundView Access Code.
	/// </summary>
	public class SoundViewAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
	{
		#region Constructor --------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public SoundViewAccessUserPreferencesFacade() { }

		#endregion Constructor -----------------------------------------

		#region Properties --------------------------------------------

		/// <summary>
		/// Gets and sets if the Audiometric Thresholds labels should be displayed in the SoundView section of Target tab.
		/// </summary>
		public bool DisplayAudiometricThresholds
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayAudiometricThresholdsForSoundView); }
			set
			{
				// Unlike the report header setters, these setters do not compare with the current
				// value, so every assignment stages a pending value even when it is unchanged.
				UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayAudiometricThresholdsForSoundView, value);
			}
		}

		/// <summary>
		/// Gets and sets if the Soft Target Response labels should be displayed in the SoundView section of Target tab.
		/// </summary>
		public bool DisplaySoftTargetResponse
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.DisplaySoftTargetResponseForSoundView); }
			set
			{
				UserPrefManager.SetPendingBoolPreference(UserPreference.DisplaySoftTargetResponseForSoundView, value);
			}
		}

		/// <summary>
		/// Gets and sets if the Average Target Response labels should be displayed in the SoundView section of Target tab.
		/// </summary>
		public bool DisplayAverageTargetResponse
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayAverageTargetResponseForSoundView); }
			set
			{
				UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayAverageTargetResponseForSoundView, value);
			}
		}

		/// <summary>
		/// Gets and sets if the Loud Target Response labels should be displayed in the SoundView section of Target tab.
		/// </summary>
		public bool DisplayLoudTargetResponse
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayLoudTargetResponseForSoundView); }
			set
			{
				UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayLoudTargetResponseForSoundView, value);
			}
		}

		/// <summary>
		/// Gets and sets if the Max Output labels should be displayed in the SoundView section of Target tab.
		/// </summary>
		public bool DisplayMaxOutput
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.DisplayMaxOutputForSoundView); }
			set
			{
				UserPrefManager.SetPendingBoolPreference(UserPreference.DisplayMaxOutputForSoundView, value);
			}
		}
		#endregion Properties --------------------------------------------
	}
}
