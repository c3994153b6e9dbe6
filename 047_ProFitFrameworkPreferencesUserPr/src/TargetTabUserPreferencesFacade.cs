using PRINOZO.VirtualFitting.ComponentFramework.Data;

using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	/// <summary>
	/// Facade to the UserPreferences for the Target Tab.
	/// </summary>
	public class TargetTabUserPreferencesFacade : TargetAccessUserPreferencesFacade
	{
		#region Constructor --------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public TargetTabUserPreferencesFacade() {}

		#endregion Constructor -----------------------------------------

		#region Events -------------------------------------------------

		/// <summary>
		/// Event to pass on the ModifyReserveGainWithoutPrompting change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler ModifyReserveGainWithoutPromptingChanged
		{
			// Events only cover settings with a staged key; MulticurveLevel has none and changes
			// only when TargetLevelMedium does.
			add { getMyDelegate(UserPreference.ModifyReserveGainWithoutPrompting).m_handler += value; }
			remove { getMyDelegate(UserPreference.ModifyReserveGainWithoutPrompting).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the TargetLevelSoft change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler TargetLevelSoftChanged
		{
			add { getMyDelegate(UserPreference.TargetLevelSoft).m_handler += value; }
			remove { getMyDelegate(UserPreference.TargetLevelSoft).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the TargetLevelMedium change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler TargetLevelMediumChanged
		{
			add { getMyDelegate(UserPreference.TargetLevelMedium).m_handler += value; }
			remove { getMyDelegate(UserPreference.TargetLevelMedium).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the TargetLevelLoud change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler TargetLevelLoudChanged
		{
			add { getMyDelegate(UserPreference.TargetLevelLoud).m_handler += value; }
			remove { getMyDelegate(UserPreference.TargetLevelLoud).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the ExperienceLevelDefault change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler ExperienceLevelDefaultChanged
		{
			// The event name says ExperienceLevelDefault, but it is bound to the
			// ExperienceManagerLevelDefault key, the same one used by
			// DefaultExperienceManagerLevel and DefaultExperienceManagerLevelInt.
			add { getMyDelegate(UserPreference.ExperienceManagerDefaultLevel).m_handler += value; }
			remove { getMyDelegate(UserPreference.ExperienceManagerDefaultLevel).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the ExperienceLevelEnabled change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler ExperienceLevelEnabledChanged
		{
			add { getMyDelegate(UserPreference.ApplyDefaultExperienceLevelAtBestFit).m_handler += value; }
			remove { getMyDelegate(UserPreference.ApplyDefaultExperienceLevelAtBestFit).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the FittingFormulaIWFA change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler FittingFormulaIWFAChanged
		{
			add { getMyDelegate(UserPreference.FittingFormulaWFA).m_handler += value; }
			remove { getMyDelegate(UserPreference.FittingFormulaWFA).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the FittingFormulaDSLIO5 change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler FittingFormulaDSLIO5Changed
		{
			add { getMyDelegate(UserPreference.FittingFormulaDSLIO5).m_handler += value; }
			remove { getMyDelegate(UserPreference.FittingFormulaDSLIO5).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the FittingFormulaGenesis change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler FittingFormulaGenesisChanged
		{
			add { getMyDelegate(UserPreference.FittingFormulaGenesis).m_handler += value; }
			remove { getMyDelegate(UserPreference.FittingFormulaGenesis).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the FittingFormulaNALNL2 change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler FittingFormulaNALNL2Changed
		{
			add { getMyDelegate(UserPreference.FittingFormulaNALNL2).m_handler += value; }
			remove { getMyDelegate(UserPreference.FittingFormulaNALNL2).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the FittingFormulaNALNL3 change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler FittingFormulaNALNL3Changed
		{
			add { getMyDelegate(UserPreference.FittingFormulaNALNL3).m_handler += value; }
			remove { getMyDelegate(UserPreference.FittingFormulaNALNL3).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the FittingFormulaNALR change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler FittingFormulaNALRChanged
		{
			add { getMyDelegate(UserPreference.FittingFormulaNALR).m_handler += value; }
			remove { getMyDelegate(UserPreference.FittingFormulaNALR).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the DefaultFittingFormula change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler DefaultFittingFormulaChanged
		{
			// The event is bound to the DefaultAdultFittingFormula key, so it covers both
			// DefaultAdultFittingFormula and DefaultAdultFittingFormulaId.
			add { getMyDelegate(UserPreference.DefaultFittingFormula).m_handler += value; }
			remove { getMyDelegate(UserPreference.DefaultFittingFormula).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the TargetInputStimulus change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler TargetInputStimulusChanged
		{
			add { getMyDelegate(UserPreference.TargetInputStimulus).m_handler += value; }
			remove { getMyDelegate(UserPreference.TargetInputStimulus).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the BinauralCorrection change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler BinauralCorrectionChanged
		{
			add { getMyDelegate(UserPreference.BinauralCorrection).m_handler += value; }
			remove { getMyDelegate(UserPreference.BinauralCorrection).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the AirboneGapCorrection change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler AirboneGapCorrectionChanged
		{
			add { getMyDelegate(UserPreference.AirboneGapCorrection).m_handler += value; }
			remove { getMyDelegate(UserPreference.AirboneGapCorrection).m_handler -= value; }
		}

		/// <summary>
		/// Event to pass on the BestFitFormulaChange change events.
		/// </summary>
		public new event CommonDelegateUserPreferencesFacade.UserPreferenceChangedEventHandler BestFitFormulaChangeChanged
		{
			// Handlers attach to the per-key delegate from getMyDelegate, which other facades on
			// the same key may share.
			add { getMyDelegate(UserPreference.BestFitPerformedOnFittingFormulaChange).m_handler += value; }
			remove { getMyDelegate(UserPreference.BestFitPerformedOnFittingFormulaChange).m_handler -= value; }
		}
		#endregion Events ----------------------------------------------
	}
}
