using System;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	/// <summary>
	/// Facade to the UserPreferences for the Report Tab.
	/// </summary>
	public class ReportTabUserPreferencesFacade : CommonDelegateUserPreferencesFacade, ReportHeaderImageProvider.IReportHeaderLogoDataProvider
	{
		#region Constructor --------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public ReportTabUserPreferencesFacade() {}

		#endregion Constructor -----------------------------------------

		#region Events -------------------------------------------------

		/// <summary>
		/// Event to pass on the Logo Pref change events.
		/// </summary>
		public event EventHandler LogoDataChanged;

		/// <summary>
		/// Event handler raise method.
		/// </summary>
		private void OnLogoDataChanged()
		{
            // The handler is read twice, so a subscriber removed between the test and the call on
            // another thread can leave a null invocation; copy it to a local first if that
            // matters.
            if (LogoDataChanged != null)
            {
                LogoDataChanged(this, EventArgs.Empty);
            }
		}

		#endregion Events ----------------------------------------------

		#region Properties --------------------------------------------

		/// <summary>
		/// Gets and sets if the report header should include a proFit header, custom header, or no header
		/// </summary>
		public ReportHeaderOptions ReportHeaderSelectedOption
		{
			get { return (ReportHeaderOptions) UserPrefManager.GetIntPreference(UserPreference.ReportHeaderSelectedOption); }
			set
			{
				// The compare reads the current value, which may already be a pending one, so
				// setting the same value twice raises LogoDataChanged only once.
				if (ReportHeaderSelectedOption == value)
					return;

				// The value is only staged as pending; saving or discarding the staged set happens
				// elsewhere.
				UserPrefManager.SetPendingIntPreference(UserPreference.ReportHeaderSelectedOption, (int)value);
				// Raised after staging, so a handler that reads the properties sees the new value.
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets the path to the custom logo that the user selected.
		/// </summary>
		public string ReportHeaderPersonalImageFilePath
		{
			get { return UserPrefManager.GetStringPreference(UserPreference.ReportHeaderImageFile); }
			set
			{
				// The path is compared in the invariant culture, so the event only fires when the
				// characters really differ.
				if (String.Equals(ReportHeaderPersonalImageFilePath, value, StringComparison.InvariantCulture))
					return;

				UserPrefManager.SetPendingStringPreference(UserPreference.ReportHeaderImageFile, value);

				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets the first line of text which is contents of the text box in "Custom Name and Address" option.
		/// </summary>
		public string ReportHeaderTextLine1
		{
			get { return UserPrefManager.GetStringPreference(UserPreference.ReportHeaderTextLine1); }
			set
			{
				// The text lines are compared in the current culture. Two strings that compare
				// equal there are treated as unchanged, and nothing is staged.
				if (String.Equals(ReportHeaderTextLine1, value, StringComparison.CurrentCulture))
					return;

				UserPrefManager.SetPendingStringPreference(UserPreference.ReportHeaderTextLine1, value);
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets the second line of text which is contents of the text box in "Custom Name and Address" option.
		/// </summary>
		public string ReportHeaderTextLine2
		{
			get { return UserPrefManager.GetStringPreference(UserPreference.ReportHeaderTextLine2); }
			set
			{
				if (String.Equals(ReportHeaderTextLine2, value, StringComparison.CurrentCulture))
					return;

				UserPrefManager.SetPendingStringPreference(UserPreference.ReportHeaderTextLine2, value);
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets the third line of text which is contents of the text box in "Custom Name and Address" option.
		/// </summary>
		public string ReportHeaderTextLine3
		{
			get { return UserPrefManager.GetStringPreference(UserPreference.ReportHeaderTextLine3); }
			set
			{
				if (String.Equals(ReportHeaderTextLine3, value, StringComparison.CurrentCulture))
					return;

				UserPrefManager.SetPendingStringPreference(UserPreference.ReportHeaderTextLine3, value);
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets the fourth line of text which is contents of the text box in "Custom Name and Address" option.
		/// </summary>
		public string ReportHeaderTextLine4
		{
			get { return UserPrefManager.GetStringPreference(UserPreference.ReportHeaderTextLine4); }
			set
			{
				if (String.Equals(ReportHeaderTextLine4, value, StringComparison.CurrentCulture))
					return;

				UserPrefManager.SetPendingStringPreference(UserPreference.ReportHeaderTextLine4, value);
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets if the report should include the Full Patient Name
		/// </summary>
		public bool ReportHeaderIncludePatientName
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.ReportHeaderIncludePatientName); }
			set
			{
				// Like every header setter, this returns early when the value is unchanged, so no
				// pending value is staged and no event is raised.
				if (ReportHeaderIncludePatientName == value)
					return;

				UserPrefManager.SetPendingBoolPreference(UserPreference.ReportHeaderIncludePatientName, value);
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets if the report should include the Patient's date of birth
		/// </summary>
		public bool ReportHeaderIncludePatientDateOfBirth
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.ReportHeaderIncludePatientDateOfBirth); }
			set
			{
				if (ReportHeaderIncludePatientDateOfBirth == value)
					return;

				UserPrefManager.SetPendingBoolPreference(UserPreference.ReportHeaderIncludePatientDateOfBirth, value);
				OnLogoDataChanged();
			}
		}

		/// <summary>
		/// Gets and sets if the report should include the Session's date
		/// </summary>
		public bool ReportHeaderIncludeSessionDate
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.ReportHeaderIncludeSessionDate); }
			set
			{
				if (ReportHeaderIncludeSessionDate == value)
					return;

				UserPrefManager.SetPendingBoolPreference(UserPreference.ReportHeaderIncludeSessionDate, value);
				OnLogoDataChanged();
			}
		}
		#endregion Properties --------------------------------------------
	}
}
