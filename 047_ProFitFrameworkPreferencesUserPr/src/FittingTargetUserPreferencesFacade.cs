/*
 * Watches target- and formula-related user preferences and raises FittingTargetsChanged whenever
 * any monitored one changes, after the base change handling. It also gives lazily created access
 * to the target and DSL v5 preference facades, each built once per instance of this facade.
 */
using System.Collections.Generic;
using Shared.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class FittingTargetUserPreferencesFacade : UserPreferencesFacade
	{
		#region Events
        /// <summary>
        /// Fired when a fitting target is changed
        /// </summary>
        public delegate void FittingTargetsChangedEventHandler();

		private WeakMulticastDelegate<FittingTargetsChangedEventHandler> _FittingTargetsChanged;

		[WeakEvent("_FittingTargetsChanged")]
		public event FittingTargetsChangedEventHandler FittingTargetsChanged
		{
			add { WeakMulticastDelegate<FittingTargetsChangedEventHandler>.Add(ref _FittingTargetsChanged, value); }
			remove { WeakMulticastDelegate<FittingTargetsChangedEventHandler>.Remove(ref _FittingTargetsChanged, value); }
		}

		#endregion Events

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public FittingTargetUserPreferencesFacade()
		{
            // Each preference added here triggers the same argument-less event, so handlers must
            // reread whatever values they need.
            UserPreferencesToMonitor.Add(UserPreference.AdvancedPitchTarget);
            UserPreferencesToMonitor.Add(UserPreference.RememberMostRecentAdvancedPitchSetting);
            UserPreferencesToMonitor.Add(UserPreference.LoudnessTarget);					
			//The following line is already in UserPreferencesToMonitor but here it is being added to differentialize TargetUserPreferencesFacade and its related code
			UserPreferencesToMonitor.Add(UserPreference.FittingFormulaWFA);
			UserPreferencesToMonitor.Add(UserPreference.FormulaDSL);
			UserPreferencesToMonitor.Add(UserPreference.FormulaNALR);
			UserPreferencesToMonitor.Add(UserPreference.DefaultFormula);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5ButtonValue);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5DefaultValue);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5NALButtonValue);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5NALDefaultValue);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5PassivEarSidedButtonValue);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5PassivEarSidedDefaultValue);
            UserPreferencesToMonitor.Add(UserPreference.FormulaDSLv5PermanentSidedButtonValue);
            UserPreferencesToMonitor.Add(UserPreference.ShowFFNL2);
            UserPreferencesToMonitor.Add(UserPreference.ShowFFNL3);
		}
		#endregion Constructor
		#region private Methods
		/// <summary>
		/// Nothing is raised when no handler is subscribed.
		/// </summary>
		private void FireFittingTargetsChanged()
		{
            if (_FittingTargetsChanged != null)
                _FittingTargetsChanged.Invoke();
		}
		#endregion

		#region protected Methods
		/// <summary>
		/// The base handling runs first, so subscribers are told only after it has finished.
		/// </summary>
		protected override void OnMonitoredPreferencesChanged()
		{
			base.OnMonitoredPreferencesChanged();
			FireFittingTargetsChanged();
		}
		#endregion

        #region public properties
        private TargetAccessUserPreferencesFacade m_TargetPrefs;
        public TargetAccessUserPreferencesFacade TargetPrefs
        {
            get
            {
                // Built on first access and reused by later reads on this instance; separate
                // instances get separate target facades.
                if (m_TargetPrefs == null)
                {
                    m_TargetPrefs = new TargetAccessUserPreferencesFacade();
                }
                return m_TargetPrefs;
            }
        }

        private DSLv5AccessUserPreferencesFacade m_DSLv5Prefs;
        public DSLv5AccessUserPreferencesFacade DSLv5Prefs
        {
            get
            {
                // Built on first access and reused by later reads on this instance, the same way
                // as TargetPrefs.
                if (m_DSLv5Prefs == null)
                {
                    m_DSLv5Prefs = new DSLv5AccessUserPreferencesFacade();
                }
                return m_DSLv5Prefs;
            }
        }
        #endregion
	}
}
