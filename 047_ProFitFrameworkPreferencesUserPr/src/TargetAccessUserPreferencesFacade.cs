using System.Data;

using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
	/// <summary>
	/// Facade to the UserPreferences for Target Access Code.
	/// </summary>
	public class TargetAccessUserPreferencesFacade : CommonDelegateUserPreferencesFacade
	{
		#region Constructor --------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public TargetAccessUserPreferencesFacade() {}

		#endregion Constructor -----------------------------------------

		#region Properties --------------------------------------------

		//Soft
		/// <summary>
		/// Gets and sets the user's reference level for their 'Soft' Target.
		/// </summary>
		public int TargetLevelSoft
		{
			get { return UserPrefManager.GetIntPreference(UserPreference.TargetLevelSoft); }
			set { UserPrefManager.SetPendingIntPreference(UserPreference.TargetLevelSoft, value); }
		}

		/// <summary>
		/// Gets the options the user can select for their reference level for the 'Soft' Target.
		/// </summary>
		public DataTable TargetLevelSoftOptions
		{
			// The option list lives in a "TargetLevel" table of the preference's dataset, separate
			// from the staged int value.
			get { return UserPrefManager.GetDatasetPreference(UserPreference.TargetLevelSoft).Tables["TargetLevel"]; }
		}

		//Medium
		/// <summary>
		/// Gets and sets the user's reference level for their 'Medium' Target.
		/// </summary>
		public int TargetLevelMedium
		{
			get { return UserPrefManager.GetIntPreference(UserPreference.TargetLevelMedium); }
			set { UserPrefManager.SetPendingIntPreference(UserPreference.TargetLevelMedium, value); }
		}

		/// <summary>
		/// Gets the options the user can select for their reference level for the 'Medium' Target.
		/// </summary>
		public DataTable TargetLevelMediumOptions
		{
			get { return UserPrefManager.GetDatasetPreference(UserPreference.TargetLevelMedium).Tables["TargetLevel"]; }
		}

		//Loud
		/// <summary>
		/// Gets and sets the user's reference level for their 'Loud' Target.
		/// </summary>
		public int TargetLevelLoud
		{
			get { return UserPrefManager.GetIntPreference(UserPreference.TargetLevelLoud); }
			set { UserPrefManager.SetPendingIntPreference(UserPreference.TargetLevelLoud, value); }
		}

		/// <summary>
		/// Gets the options the user can select for their reference level for the 'Loud' Target.
		/// </summary>
		public DataTable TargetLevelLoudOptions
		{
			get { return UserPrefManager.GetDatasetPreference(UserPreference.TargetLevelLoud).Tables["TargetLevel"]; }
		}

		/// <summary>
		/// Gets the experience levels to show our users.
		/// </summary>
		/// <returns>DataTable containing experience levels.</returns>
		public DataTable ExperienceManagerLevelOptions
		{
			get { return GetFilteredExperienceManagerLevelOptions(); }
		}

		/// <summary>
		/// Get the DataTable for the Experience Manager options.
		/// </summary>
		/// <returns>filtered DataTable</returns>
		private DataTable GetFilteredExperienceManagerLevelOptions()
		{
			// The returned table is the one held by the preference dataset, not a copy, so changes
			// to it are seen by every holder of that table.
			DataTable dataTable = UserPrefManager.GetDatasetPreference(UserPreference.ExperienceManagerDefaultLevel).Tables["ExperienceLevel"];

			//Very important to do it this way since we don't want to copy the data table and introduce an observer/broadcaster failure.
			//Don't need to do anything here since the filtering/filtered view is maintained independently
			return dataTable;
		}

		/// <summary>
		/// Convert the int stored in the user preferences to a GainExperience value.
		/// </summary>
		/// <param name="experienceLevelPrefValue">int pref value to convert.</param>
		/// <returns>GainExperience value.</returns>
		private static GainExperience GetExperienceLevelFromIntPref(int experienceLevelPrefValue)
		{
			// Only 1, 2 and 3 are mapped; 0, negative or unknown stored values read as
			// Experienced.
			switch(experienceLevelPrefValue)
			{
			case 1:
				return GainExperience.Novice;
			case 2:
				return GainExperience.Familiar;
			case 3:
				return GainExperience.Experienced;
			default:
				return GainExperience.Experienced;
			}
		}

		/// <summary>
		/// Convert a GainExperience value to an int so we can stored in the user preferences.
		/// </summary>
		/// <param name="experience">GainExperience value to convert.</param>
		/// <returns>Int value.</returns>
		private static int ConvertGainExperienceToIntPref(GainExperience experience)
		{
			// This is the inverse of GetExperienceLevelFromIntPref; any other enum value is stored
			// as 3, so it reads back as Experienced.
			if(experience == GainExperience.Novice)
			{
				return 1;
			}
			else if(experience == GainExperience.Familiar)
			{
				return 2;
			}
			else if(experience == GainExperience.Experienced)
			{
				return 3;
			}
			else
			{
				return 3;
			}
		}

		/// <summary>
		/// Gets and sets the default Experience Manager Level.
		/// </summary>
		public GainExperience DefaultExperienceManagerLevel
		{
			get { return GetExperienceLevelFromIntPref(UserPrefManager.GetIntPreference(UserPreference.ExperienceManagerDefaultLevel));}
			set
			{
				int stageGainExperienceLevelIndex = ConvertGainExperienceToIntPref(value);
				UserPrefManager.SetPendingIntPreference(UserPreference.ExperienceManagerDefaultLevel, stageGainExperienceLevelIndex);
			}
		}

		/// <summary>
		/// A round trip through the enum clamps the value: setting 7 stores 3, and reading then
		/// gives 3.
		/// </summary>
		public int DefaultExperienceManagerLevelInt
		{
			get { return ConvertGainExperienceToIntPref(DefaultExperienceManagerLevel); }
			set { DefaultExperienceManagerLevel = GetExperienceLevelFromIntPref(value); }
		}

		/// <summary>
		/// Gets and sets whether or not the Experience Manager is used when fitting.
		/// </summary>
		public bool IsExperienceManagerEnabled
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.ApplyDefaultExperienceLevelAtBestFit); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.ApplyDefaultExperienceLevelAtBestFit, value); }
		}

		public bool EnableAutoAcclimatizationAltCurveMode
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.EnableAutoAcclimatizationAltCurveMode); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.EnableAutoAcclimatizationAltCurveMode, value); }
		}

		#region FittingFormulaFlags
		/// <summary>
		/// Gets and sets if the conflict message should be ignored when the default flag is shown.
		/// </summary>
		public bool IgnoreFittingFormulaConflictFlag
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.IgnoreFittingFormulaConflictFlag); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.IgnoreFittingFormulaConflictFlag, value); }
		}

		/// <summary>
		/// Gets and sets if the defaultFlag value is used when the flag is in conflict.
		/// </summary>
		public bool IgnoreFittingFormulaConflictFlagUseDefault
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.IgnoreFittingFormulaConflictFlagUseDefault); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.IgnoreFittingFormulaConflictFlagUseDefault, value); }
		}

		/// <summary>
		/// Gets and sets if the fitting formula is allowed to be IWFA.
		/// </summary>
		public bool FittingFormulaIWFA
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaWFA); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.FittingFormulaWFA, value); }
		}

		/// <summary>
		/// Gets and sets if the fitting formula is allowed to be DSL i/o 5.0
		/// </summary>
		public bool FittingFormulaDSLIO5
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaDSLIO5); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.FittingFormulaDSLIO5, value); }
		}

		/// <summary>
		/// Gets and sets if the fitting formula is allowed to be Genesis.
		/// </summary>
		public bool FittingFormulaGenesis
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaGenesis); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.FittingFormulaGenesis, value); }
		}

		/// <summary>
		/// Gets and sets if the fitting formula is allowed to be NALNL2.
		/// </summary>
		public bool FittingFormulaNALNL2
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaNALNL2); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.FittingFormulaNALNL2, value); }
		}

		/// <summary>
		/// Gets and sets if the fitting formula is allowed to be NALNL3.
		/// </summary>
		public bool FittingFormulaNALNL3
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaNALNL3); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.FittingFormulaNALNL3, value); }
		}

		/// <summary>
		/// Gets and sets if the fitting formula is allowed to be NALR.
		/// </summary>
		public bool FittingFormulaNALR
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.FittingFormulaNALR); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.FittingFormulaNALR, value); }
		}
		#endregion

		/// <summary>
		/// Gets and sets the adult fitting formula best fit default.
		/// </summary>
		public FittingFormulaName DefaultAdultFittingFormula
		{
			// The stored value is only the id; FittingFormulaName.FromId turns it back into a name
			// on each read.
			get { return FittingFormulaName.FromId(DefaultAdultFittingFormulaId); }
			set { DefaultAdultFittingFormulaId = value.Id; }
		}

		/// <summary>
		/// Gets and sets the adult fitting formula best fit default.
		/// </summary>
		public int DefaultAdultFittingFormulaId
		{
			get { return UserPrefManager.GetIntPreference(UserPreference.DefaultFittingFormula); }
			set { UserPrefManager.SetPendingIntPreference(UserPreference.DefaultFittingFormula, value); }
		}

		/// <summary>
		/// Gets and sets if the Reserve Gain should be automatically modified.
		/// </summary>
		public bool ModifyReserveGainWithoutPrompting
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.ModifyReserveGainWithoutPrompting); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.ModifyReserveGainWithoutPrompting, value); }
		}

		/// <summary>
		/// Gets the list of default fitting formula options
		/// </summary>
		public DataTable DefaultFittingFormulaOptions
		{
			get { return UserPrefManager.GetDatasetPreference(UserPreference.DefaultFittingFormula).Tables["FittingFormula"]; }
		}

		/// <summary>
		/// Gets the list of best fit allowed formula options
		/// </summary>
		public DataTable NonDefaultFittingFormulaOptions
		{
			get { return UserPrefManager.GetDatasetPreference(UserPreference.NonDefaultFittingFormula).Tables["FittingFormula"]; }
		}

		/// <summary>
		/// Gets the Multicuve Level as TargetLevelMedium if it is defined (> 0). Otherwise defaults to 65.
		/// </summary>
		public int MulticurveLevel
		{
			get
			{
				// A medium level of 0 or less counts as undefined. For example, 0 gives 65 and 70
				// gives 70.
				return TargetLevelMedium > 0 ? TargetLevelMedium : 65;
			}
		}
		#region InputStimulus

		/// <summary>
		/// Convert the int stored in the user preferences to the InputStimulusType value.
		/// </summary>
		/// <param name="inputStimulusPrefValue">int pref value to convert.</param>
		/// <returns>InputStimulusType.</returns>
		public InputStimulusType GetInputStimulusTypeFromIntPref(int inputStimulusPrefValue)
		{
			// Only 1 means Speech; 0 and every other stored value read as Tone.
			switch(inputStimulusPrefValue)
			{
			case 1:
				return InputStimulusType.Speech;
			default:
				return InputStimulusType.Sinusoid;
			}
		}

		/// <summary>
		/// Convert an InputStimulusType value to an int so we can stored in the user preferences.
		/// </summary>
		/// <param name="inputStimulusType">InputStimulusType value to convert.</param>
		/// <returns>Int value.</returns>
		private static int ConvertInputStimulusTypeToIntPref(InputStimulusType inputStimulusType)
		{
			// Tone is stored as 0. Enum values outside the two cases are stored as 1, so they read
			// back as Speech.
			switch(inputStimulusType)
			{
			case InputStimulusType.Speech:
				return 1;
			case InputStimulusType.Sinusoid:
				return 0;
			default:
				return 1;
			}
		}

		/// <summary>
		/// Gets and sets the default InputStimulus setting.
		/// </summary>
		public InputStimulusType TargetInputStimulus
		{
			// The stored int is converted on every read, so an out-of-range value in the
			// preferences still yields Tone.
			get { return GetInputStimulusTypeFromIntPref(UserPrefManager.GetIntPreference(UserPreference.TargetInputStimulus));}
			set { UserPrefManager.SetPendingIntPreference(UserPreference.TargetInputStimulus, ConvertInputStimulusTypeToIntPref(value)); }
		}

		/// <summary>
		/// Gets the options the user can select for their input stimulus setting.
		/// </summary>
		public DataTable TargetInputStimulusOptions
		{
			get { return UserPrefManager.GetDatasetPreference(UserPreference.TargetInputStimulus).Tables["InputStimulus"]; }
		}
		#endregion InputStimulus

		#region BinauralCorrection

		/// <summary>
		/// Gets and sets the BinauralCorrection setting.
		/// </summary>
		public int BinauralCorrection
		{
			get { return UserPrefManager.GetIntPreference(UserPreference.BinauralCorrection); }
			set { UserPrefManager.SetPendingIntPreference(UserPreference.BinauralCorrection, value); }
		}

		/// <summary>
		/// Gets the options the user can select for their BinauralCorrection setting.
		/// </summary>
		public DataTable BinauralCorrectionOptions
		{
			// Binaural and air-bone gap options both read a table named "Correction", each from
			// its own preference's dataset.
			get { return UserPrefManager.GetDatasetPreference(UserPreference.BinauralCorrection).Tables["Correction"]; }
		}
		#endregion BinauralCorrection

		#region AirboneGapCorrection

		/// <summary>
		/// Gets and sets the TargetAirboneGapCorrection setting.
		/// </summary>
		public int AirboneGapCorrection
		{
			get { return UserPrefManager.GetIntPreference(UserPreference.AirboneGapCorrection); }
			set { UserPrefManager.SetPendingIntPreference(UserPreference.AirboneGapCorrection, value); }
		}

		/// <summary>
		/// Gets the options the user can select for their AirboneGapCorrection setting.
		/// </summary>
		public DataTable AirboneGapCorrectionOptions
		{
			get { return UserPrefManager.GetDatasetPreference(UserPreference.AirboneGapCorrection).Tables["Correction"]; }
		}
		#endregion AirboneGapCorrection

		/// <summary>
		/// Gets and sets if the BestFit formula should change upon HL change.
		/// </summary>
		public bool BestFitFormulaChange
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.BestFitPerformedOnFittingFormulaChange); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.BestFitPerformedOnFittingFormulaChange, value); }
		}

		/// <summary>
		/// Gets and sets if streamed responses should be automatically target matched.
		/// </summary>
		public bool AutomaticallyTargetMatchStreamedResponses
		{
			get { return UserPrefManager.GetBoolPreference(UserPreference.AutomaticallyTargetMatchStreamedResponses); }
			set { UserPrefManager.SetPendingBoolPreference(UserPreference.AutomaticallyTargetMatchStreamedResponses, value); }
		}

		#endregion Properties ------------------------------------------
	}
}
