using System;
using System.Collections.Generic;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;

namespace ProFit.RemoteProgramming
{
	/// <summary>
	///     A manager class for determining which <see cref="DatabaseEnvironment" /> should be used
	///     to set up cloud services.
	/// </summary>
	public class CloudDatabaseEnvironmentManager : ICloudDatabaseEnvironmentManager
	{
		#region Fields

		/// <summary>
		/// Starts as whatever the constructor picks from the "CloudEnvironment" app setting; after
		/// that only the setter changes it, and the setter raises the change event.
		/// </summary>
		private DatabaseEnvironment _selectedCloudDatabaseEnvironment;
		/// <summary>
		/// Left null until AvailableCloudDatabaseEnvironments is first read, then filled once and
		/// reused.
		/// </summary>
		private IReadOnlyList<DatabaseEnvironment> _availableCloudDatabaseEnvironments;

		#endregion Fields

		#region Properties

		/// <summary>
		///     Determines the default <see cref="DatabaseEnvironment"/> to use based on
		///     the current <see cref="PreferredCloudDatabaseEnvironment"/> setting.  This
		///     determines the default to use when we're not told explicitly, and we're not
		///     being told not to allow ourselves to be explicit (see <see cref="ICloudDatabaseEnvironmentManager.IsCloudDatabaseEnvironmentUserConfigurable"/>).
		/// </summary>
		private DatabaseEnvironment DefaultDatabaseEnvironment
		{
			get
			{
				/// This allows for a user preference to override the default 
				/// database environment use in production (China or Engage).
				string preferredCloudDatabase = UserPreferencesManagerProxy.Manager.GetStringPreference(Framework.Preferences.UserPreferences.UserPreference.PreferredCloudDatabase);
				// The preference check is a plain case-sensitive substring test, so any value
				// containing "China" chooses China production and every other value, including an
				// empty one, chooses Engage production.
				if (preferredCloudDatabase.Contains("China"))
				{
					return DatabaseEnvironment.ChinaProduction;
				}
				else
				{
					return DatabaseEnvironment.EngageProduction;
				}
			}
		}

		/// <summary>
		///     Updateable to let us know (once we've determined this way or another) whether
		///     <see cref="SelectedCloudDatabaseEnvironment"/> can be explicitly set to a value
		///     other than <see cref="DefaultDatabaseEnvironment"/>.
		/// </summary>
		public bool IsCloudDatabaseEnvironmentUserConfigurable { get; } = true;

		#endregion Properties

		#region Constructors

		/// <summary>
		///     Initialize a <see cref="CloudDatabaseEnvironmentManager"/>, initialize
		///     <see cref="SelectedCloudDatabaseEnvironment"/> based on the current
		///     configuration.
		/// </summary>
		public CloudDatabaseEnvironmentManager()
		{
			// The cast means the setting must be a string or null; a value of another type throws
			// InvalidCastException here. Matching is exact and case-sensitive, so "engage-stage"
			// is handled by the default branch.
			switch (AppConfigSettings.GetAppSettingFromAnywhere("CloudEnvironment"))
			{
				/// Without any setting, use the default and don't let the user choose.
				case null:
					// Only a missing setting locks the choice: the default is used and the user
					// may not pick another environment.
					_selectedCloudDatabaseEnvironment = DefaultDatabaseEnvironment;
					IsCloudDatabaseEnvironmentUserConfigurable = false;
					break;
				/// If we don't see a supported value, use the default.
				default:
					// An unrecognised value still falls back to the default, but unlike the null
					// case the user may still choose an environment.
					_selectedCloudDatabaseEnvironment = DefaultDatabaseEnvironment;
					break;
				case "Engage-Development":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.EngageDevelopment;
					break;
				case "Engage-Integration":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.EngageIntegration;
					break;
				case "Engage-QualityAssurance":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.EngageQualityAssurance;
					break;
				case "Engage-Stage":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.EngageStage;
					break;
				case "Engage-Production":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.EngageProduction;
					break;
				case "China-Development":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.ChinaDevelopment;
					break;
				case "China-Integration":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.ChinaIntegration;
					break;
				case "China-Stage":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.ChinaStage;
					break;
				case "China-Production":
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.ChinaProduction;
					break;
				/// This is our way of telling this class that we want to allow the user
				/// to be explicit -- typically this means a DEBUG build, though it could
				/// also be set explicitly in Configuration > User, ... Add the key-value
				/// pair of "CloudEnvironment"="Prompt" for User (Obviously only for
				/// testing/debugging purposes).
				case "Prompt":
					// Prompt is selected as the environment itself and is not in
					// AvailableCloudDatabaseEnvironments, so whatever reads it has to ask the user
					// for a real environment.
					_selectedCloudDatabaseEnvironment = DatabaseEnvironment.Prompt;
					break;
			}
		}
		#endregion Constructors

		#region ICloudDatabaseEnvironment Members

		/// <summary>
		///     Returns <see cref="_availableCloudDatabaseEnvironments"/>.  If it's null,
		///     we'll create it before returning it.
		/// </summary>
		public IReadOnlyList<DatabaseEnvironment> AvailableCloudDatabaseEnvironments
		{
			get
			{
				// Prompt is not included here, and the order of this list is the order callers get
				// back.
				_availableCloudDatabaseEnvironments = _availableCloudDatabaseEnvironments ?? new List<DatabaseEnvironment>
				{
					DatabaseEnvironment.EngageDevelopment,
					DatabaseEnvironment.EngageIntegration,
					DatabaseEnvironment.EngageQualityAssurance,
					DatabaseEnvironment.EngageStage,
					DatabaseEnvironment.EngageProduction,
					DatabaseEnvironment.ChinaDevelopment,
					DatabaseEnvironment.ChinaIntegration,
					DatabaseEnvironment.ChinaStage,
					DatabaseEnvironment.ChinaProduction
				};

				return _availableCloudDatabaseEnvironments;
			}
		}

		/// <summary>
		///     Returns the currently selected value of <see cref="DatabaseEnvironment"/> that cloud
		///     services should encapsulate.
		/// </summary>
		public DatabaseEnvironment SelectedCloudDatabaseEnvironment
		{
			get { return _selectedCloudDatabaseEnvironment; }
			set
			{
				if (value != _selectedCloudDatabaseEnvironment)
				{
					_selectedCloudDatabaseEnvironment = value;
					// Raised only on a real change, so assigning the current value again notifies
					// nobody.
					SelectedCloudDatabaseEnvironmentChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		///     Returns the display text of <see cref="SelectedCloudDatabaseEnvironment"/>.
		/// </summary>
		public string SelectedCloudDatabaseEnvironmentFullName
		{
			// The name shown comes from the enum's display text, not from the "CloudEnvironment"
			// setting string.
			get { return EnumExtensions.GetDisplayText(SelectedCloudDatabaseEnvironment); }
		}

		/// <summary>
		///     Raised when <see cref="SelectedCloudDatabaseEnvironment"/> is changed and it wasn't changed to the same thing.
		/// </summary>
		public event EventHandler SelectedCloudDatabaseEnvironmentChanged;

		#endregion ICloudDatabaseEnvironment Members
	}
}
