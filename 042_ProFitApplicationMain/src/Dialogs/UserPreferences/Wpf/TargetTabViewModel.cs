/*
 * Edits the Target tab of the user preferences dialog by loading values from a preferences facade
 * into bindable properties, tracking edits, and writing changed values back. Initialize copies
 * facade values into the properties, turning stored target levels and the experience level into
 * list positions through fixed lookup tables. ApplyChanges reverses those mappings, writes only
 * the values that differ, and then commits pending updates once through the preferences manager.
 * The fitting formula checkboxes drive a sorted list of selected formulas, and
 * DefaultFormulaSelectedIndex is a position in that list, so every checkbox change rebuilds the
 * list and finds the default's position again. Setters mark the tab dirty whenever SetProperty
 * reports a change, and Refresh re-raises notifications for all bound properties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using FittingFormulaItem = ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaItem;
using ProFitStringKeys = ProFitStringEnums.ProFitStringKeys;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// View model for the Target preferences tab; the parent dialog view model is handed to the
    /// base class.
    /// </summary>
    public class TargetTabViewModel : TabViewModelBase
    {
        /// <summary>
        /// Single facade created in the constructor; every read in Initialize and every write in
        /// ApplyChanges goes through this one instance.
        /// </summary>
        private readonly ProFit.Framework.Preferences.UserPreferencesLogicCore.TargetTabUserPreferencesFacade _targetTabFacade;
        /// <summary>
        /// Maps a soft-level list position to a stored level, with position 0 meaning -1; for
        /// example, position 3 maps to 50.
        /// </summary>
        private readonly Dictionary<int, int> _targetSoftIndexToPreference;
        /// <summary>
        /// Moderate-level positions 0 to 3, mapped to -1, 60, 65 and 70.
        /// </summary>
        private readonly Dictionary<int, int> _targetModerateIndexToPreference;
        /// <summary>
        /// Loud-level positions 0 to 5, mapped to -1 and then 75 through 95 in steps of 5.
        /// </summary>
        private readonly Dictionary<int, int> _targetLoudIndexToPreference;
        /// <summary>
        /// Backing fields for the bound properties, always assigned through the property setters so
        /// that IsDirty follows changes.
        /// </summary>
        private bool _applyDefaultAtBestFitSelected;
        private bool _enableAutoAcclimatizationAltCurveMode;
        private bool _performOnFFChangeSelected;
        private bool _automaticallyTargetMatchStreamedResponses;
        private int _softTargetLevelSelectedIndex;
        private int _moderateTargetLevelSelectedIndex;
        private int _loudTargetLevelSelectedIndex;
        private int _multicurveLevelSelectedValue;
        private int _targetInputStimulusSelectedIndex;
        private int _binauralCorrectionSelectedValue;
        private int _experienceLevelSelectedIndex;
        private int _defaultFormulaSelectedIndex;
        private bool _genesisSelected;
        private bool _nalnl2Selected;
        private bool _nalnl3Selected;
        private bool _dslv5Selected;
        private bool _nalrSelected;
        private bool _wfaSelected;
        /// <summary>
        /// Backing field for OpenDSLOptionsCommand; it stays null until that getter first runs.
        /// </summary>
        public ICommand _openDSLOptionsCommand;
        /// <summary>
        /// Selected formulas ordered by FittingFormulaComparer; DefaultFormulaSelectedIndex is a
        /// position in this order, so any change to the contents can move the default's position.
        /// </summary>
        private SortedList<FittingFormulaName, FittingFormulaItem> _sortedSelectedFittingFormulas = new SortedList<FittingFormulaName, FittingFormulaItem>(new ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaComparer());

        /// <summary>
        /// Builds the facade and the three level tables before Initialize, because Initialize looks
        /// up the facade's levels in those tables.
        /// </summary>
        public TargetTabViewModel(UserPreferencesViewModel parent) : base(parent)
        {
            this._targetTabFacade = new ProFit.Framework.Preferences.UserPreferencesLogicCore.TargetTabUserPreferencesFacade();
            this._targetSoftIndexToPreference = new Dictionary<int, int> { { 0, -1 }, { 1, 40 }, { 2, 45 }, { 3, 50 }, { 4, 55 } };
            this._targetModerateIndexToPreference = new Dictionary<int, int> { { 0, -1 }, { 1, 60 }, { 2, 65 }, { 3, 70 } };
            this._targetLoudIndexToPreference = new Dictionary<int, int> { { 0, -1 }, { 1, 75 }, { 2, 80 }, { 3, 85 }, { 4, 90 }, { 5, 95 } };
            this.Initialize();
        }

        /// <summary>
        /// Copies each edited value to the facade only when it differs from the facade's current
        /// value, then commits once at the end.
        /// </summary>
        public override bool ApplyChanges()
        {
            // The dictionary indexer throws KeyNotFoundException if the selected position is
            // outside 0 to 4; position 2, for example, compares and writes 45.
            if (this._targetTabFacade.TargetLevelSoft != this._targetSoftIndexToPreference[this.SoftTargetLevelSelectedIndex])
            {
                this._targetTabFacade.TargetLevelSoft = this._targetSoftIndexToPreference[this.SoftTargetLevelSelectedIndex];
            }
            if (this._targetTabFacade.TargetLevelMedium != this._targetModerateIndexToPreference[this.ModerateTargetLevelSelectedIndex])
            {
                this._targetTabFacade.TargetLevelMedium = this._targetModerateIndexToPreference[this.ModerateTargetLevelSelectedIndex];
            }
            if (this._targetTabFacade.TargetLevelLoud != this._targetLoudIndexToPreference[this.LoudTargetLevelSelectedIndex])
            {
                this._targetTabFacade.TargetLevelLoud = this._targetLoudIndexToPreference[this.LoudTargetLevelSelectedIndex];
            }
            // The facade stores the experience level starting at 1 while the list position starts
            // at 0, so position 0 is written as level 1.
            if (this._targetTabFacade.DefaultExperienceManagerLevelInt != this.ExperienceLevelSelectedIndex + 1)
            {
                this._targetTabFacade.DefaultExperienceManagerLevelInt = this.ExperienceLevelSelectedIndex + 1;
            }
            // With an empty list or a position of -1, the facade's default formula is left
            // unchanged; otherwise the position must be below Count for Values to succeed.
            if (this._sortedSelectedFittingFormulas.Count > 0
                && this.DefaultFormulaSelectedIndex >= 0
                && this._targetTabFacade.DefaultAdultFittingFormula != this._sortedSelectedFittingFormulas.Values[this.DefaultFormulaSelectedIndex].FittingFormula)
            {
                this._targetTabFacade.DefaultAdultFittingFormula = this._sortedSelectedFittingFormulas.Values[this.DefaultFormulaSelectedIndex].FittingFormula;
            }
            // The facade converts the stimulus list position into its stimulus type; the
            // comparison below then skips a write when the type is unchanged.
            var targetInputStimulusType = this._targetTabFacade.GetInputStimulusTypeFromIntPref(this.TargetInputStimulusSelectedIndex);
            if (this._targetTabFacade.TargetInputStimulus != targetInputStimulusType)
            {
                this._targetTabFacade.TargetInputStimulus = targetInputStimulusType;
            }
            if (this._targetTabFacade.BinauralCorrection != this.BinauralCorrectionSelectedValue)
            {
                this._targetTabFacade.BinauralCorrection = this.BinauralCorrectionSelectedValue;
            }
            // The ApplyDefaultAtBestFitSelected checkbox is stored as the facade's
            // IsExperienceManagerEnabled flag.
            if (this._targetTabFacade.IsExperienceManagerEnabled != this.ApplyDefaultAtBestFitSelected)
            {
                this._targetTabFacade.IsExperienceManagerEnabled = this.ApplyDefaultAtBestFitSelected;
            }
            if (this._targetTabFacade.EnableAutoAcclimatizationAltCurveMode != this.EnableAutoAcclimatizationAltCurveMode)
            {
                this._targetTabFacade.EnableAutoAcclimatizationAltCurveMode = this.EnableAutoAcclimatizationAltCurveMode;
            }
            // Each formula checkbox is copied separately into its own facade flag.
            if (this._targetTabFacade.FittingFormulaGenesis != this.GenesisSelected)
            {
                this._targetTabFacade.FittingFormulaGenesis = this.GenesisSelected;
            }
            if (this._targetTabFacade.FittingFormulaNALNL2 != this.NALNL2Selected)
            {
                this._targetTabFacade.FittingFormulaNALNL2 = this.NALNL2Selected;
            }
            if (this._targetTabFacade.FittingFormulaNALNL3 != this.NALNL3Selected)
            {
                this._targetTabFacade.FittingFormulaNALNL3 = this.NALNL3Selected;
            }
            if (this._targetTabFacade.FittingFormulaDSLIO5 != this.DSLv5Selected)
            {
                this._targetTabFacade.FittingFormulaDSLIO5 = this.DSLv5Selected;
            }
            if (this._targetTabFacade.FittingFormulaNALR != this.NALRSelected)
            {
                this._targetTabFacade.FittingFormulaNALR = this.NALRSelected;
            }
            if (this._targetTabFacade.FittingFormulaIWFA != this.WFASelected)
            {
                this._targetTabFacade.FittingFormulaIWFA = this.WFASelected;
            }
            if (this._targetTabFacade.BestFitFormulaChange != this.PerformOnFFChangeSelected)
            {
                this._targetTabFacade.BestFitFormulaChange = this.PerformOnFFChangeSelected;
            }
            if (this._targetTabFacade.AutomaticallyTargetMatchStreamedResponses != this.AutomaticallyTargetMatchStreamedResponses)
            {
                this._targetTabFacade.AutomaticallyTargetMatchStreamedResponses = this.AutomaticallyTargetMatchStreamedResponses;
            }
            // A single commit runs after all the facade setters have been called, even when none
            // of them changed a value.
            ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);

            // Returns true on every path.
            return true;
        }

        /// <summary>
        /// Reloads every property from the facade; both the constructor and RestoreToDefaults call
        /// it.
        /// </summary>
        public void Initialize()
        {
            // Rebuilds the list from DefaultFittingFormulas; SortedList.Add throws if two items
            // share the same FittingFormula key.
            this._sortedSelectedFittingFormulas.Clear();
            foreach (FittingFormulaItem fittingFormulaItem in ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.DefaultFittingFormulas.Values)
            {
                this._sortedSelectedFittingFormulas.Add(fittingFormulaItem.FittingFormula, fittingFormulaItem);
            }

            // Reverse lookup from stored level to list position: a stored 45 gives position 2 and
            // a stored -1 gives 0. First throws if the stored level is not in the table.
            this.SoftTargetLevelSelectedIndex = this._targetSoftIndexToPreference.Where(p => p.Value == this._targetTabFacade.TargetLevelSoft).First().Key;
            this.ModerateTargetLevelSelectedIndex = this._targetModerateIndexToPreference.Where(p => p.Value == this._targetTabFacade.TargetLevelMedium).First().Key;
            this.LoudTargetLevelSelectedIndex = this._targetLoudIndexToPreference.Where(p => p.Value == this._targetTabFacade.TargetLevelLoud).First().Key;
            // Converts the 1-based stored level into a 0-based list position, so level 1 becomes
            // position 0.
            this.ExperienceLevelSelectedIndex = this._targetTabFacade.DefaultExperienceManagerLevelInt - 1;
            this.TargetInputStimulusSelectedIndex = GetTargetStimulusIndex(this._targetTabFacade.TargetInputStimulus);
            this.BinauralCorrectionSelectedValue = this._targetTabFacade.BinauralCorrection;
            // IndexOfKey returns -1 when the stored default formula is not in the list.
            this.DefaultFormulaSelectedIndex = this._sortedSelectedFittingFormulas.IndexOfKey(this._targetTabFacade.DefaultAdultFittingFormula);
            // Falls back to the first entry only when the stored default is also absent from
            // AvailableFittingFormulas; if it is available, the position stays -1 so the retry
            // below can find it.
            if (this.DefaultFormulaSelectedIndex < 0
                && this._sortedSelectedFittingFormulas.Any()
                && !ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AvailableFittingFormulas.ContainsKey(this._targetTabFacade.DefaultAdultFittingFormula))
            {
                this.DefaultFormulaSelectedIndex = 0;
            }
            this.ApplyDefaultAtBestFitSelected = this._targetTabFacade.IsExperienceManagerEnabled;
            this.EnableAutoAcclimatizationAltCurveMode = this._targetTabFacade.EnableAutoAcclimatizationAltCurveMode;
            // These run after DefaultFormulaSelectedIndex is set, so FittingFormula_CheckedChanged
            // can see the default. Checking a formula through these setters can also add it to the
            // sorted list.
            this.GenesisSelected = this._targetTabFacade.FittingFormulaGenesis;
            this.NALNL2Selected = this._targetTabFacade.FittingFormulaNALNL2;
            this.NALNL3Selected = this._targetTabFacade.FittingFormulaNALNL3;
            this.DSLv5Selected = this._targetTabFacade.FittingFormulaDSLIO5;
            this.NALRSelected = this._targetTabFacade.FittingFormulaNALR;
            this.WFASelected = this._targetTabFacade.FittingFormulaIWFA;
            // Retries the lookup because the checkbox setters above may have added the stored
            // default formula to the list.
            if (this.DefaultFormulaSelectedIndex < 0)
            {
                this.DefaultFormulaSelectedIndex = this._sortedSelectedFittingFormulas.IndexOfKey(this._targetTabFacade.DefaultAdultFittingFormula);
            }
            this.PerformOnFFChangeSelected = this._targetTabFacade.BestFitFormulaChange;
            this.AutomaticallyTargetMatchStreamedResponses = this._targetTabFacade.AutomaticallyTargetMatchStreamedResponses;
            // Refresh re-raises notifications for every bound property, including those whose
            // value did not change during the reload.
            this.Refresh();
        }

        /// <summary>
        /// WhiteNoise gives position 1; PinkNoise and every other stimulus type give position 0.
        /// </summary>
        private static int GetTargetStimulusIndex(InputStimulusType stimulusType)
        {
            switch (stimulusType)
            {
                case InputStimulusType.WhiteNoise:
                    return 1;
                case InputStimulusType.PinkNoise:
                    return 0;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Re-reads the facade's current values through Initialize; this method resets nothing by
        /// itself.
        /// </summary>
        public override void RestoreToDefaults()
        {
            this.Initialize();
        }

        public override string DisplayName
        {
            get
            {
                // The tab title is the translated text for the Target string key.
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.Target);
            }
        }

        /// <summary>
        /// Raises change notification for each bound property by name; the names must match the
        /// property names exactly.
        /// </summary>
        private void Refresh()
        {
            this.OnPropertyChanged("ApplyDefaultAtBestFitSelected");
            this.OnPropertyChanged("EnableAutoAcclimatizationAltCurveMode");
            this.OnPropertyChanged("GenesisSelected");
            this.OnPropertyChanged("NALNL2Selected");
            this.OnPropertyChanged("NALNL3Selected");
            this.OnPropertyChanged("DSLv5Selected");
            this.OnPropertyChanged("NALRSelected");
            this.OnPropertyChanged("WFASelected");
            this.OnPropertyChanged("PerformOnFFChangeSelected");
            this.OnPropertyChanged("AutomaticallyTargetMatchStreamedResponses");
            this.OnPropertyChanged("SoftTargetLevelSelectedIndex");
            this.OnPropertyChanged("ModerateTargetLevelSelectedIndex");
            this.OnPropertyChanged("LoudTargetLevelSelectedIndex");
            this.OnPropertyChanged("ExperienceLevelSelectedIndex");
            this.OnPropertyChanged("DefaultFormulaSelectedIndex");
            this.OnPropertyChanged("MulticurveLevelSelectedValue");
            this.OnPropertyChanged("TargetInputStimulusSelectedIndex");
            this.OnPropertyChanged("BinauralCorrectionSelectedValue");
        }

        /// <summary>
        /// The setter replaces the whole list through SetProperty; the checkbox path instead
        /// assigns the field and raises the notification itself.
        /// </summary>
        public SortedList<FittingFormulaName, FittingFormulaItem> SortedSelectedFittingFormulas
        {
            get
            {
                return this._sortedSelectedFittingFormulas;
            }
            set
            {
                this.SetProperty(ref this._sortedSelectedFittingFormulas, value, "SortedSelectedFittingFormulas");
            }
        }

        /// <summary>
        /// Called from each formula checkbox setter, and the value it returns becomes the stored
        /// checkbox value. It refuses to uncheck the current default formula; otherwise it rebuilds
        /// the selected list and keeps the default selected.
        /// </summary>
        private bool FittingFormula_CheckedChanged(bool isChecked, FittingFormulaName fittingFormula)
        {
            int defaultIndex = this.DefaultFormulaSelectedIndex;
            // Saves the default formula's key before the list changes so its new position can be
            // found afterwards; when there is no default, the key is not used later.
            FittingFormulaName defaultFormula = defaultIndex >= 0 ? this._sortedSelectedFittingFormulas.Keys[defaultIndex] : fittingFormula;
            // Unchecking the formula that is currently the default is blocked: a message is shown
            // and the box stays checked.
            if (!isChecked
                && this.DefaultFormulaSelectedIndex >= 0
                && this._sortedSelectedFittingFormulas.Values[this.DefaultFormulaSelectedIndex].FittingFormula == fittingFormula)
            {
                ProFit.Controls.CustomMessageCore.SimpleCustomWpfMessageBox.Show(
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                  ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Prompt_DefaultFormulaMustBeEnabled),
                                  ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas[fittingFormula].ToString()),
                    ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Attention));

                // Returning true makes the caller store true, so the checkbox stays checked.
                return true;
            }
            else if (ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.ContainsKey(fittingFormula))
            {
                // Copies the list with the same comparer and edits the copy, so the property then
                // refers to a new list object.
                SortedList<FittingFormulaName, FittingFormulaItem> sortedList =
                    new SortedList<FittingFormulaName, FittingFormulaItem>(this._sortedSelectedFittingFormulas, new ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaComparer());
                if (isChecked)
                {
                    if (!sortedList.ContainsKey(fittingFormula))
                    {
                        sortedList.Add(fittingFormula, ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas[fittingFormula]);
                    }
                }
                else
                {
                    // SortedList.Remove returns false and changes nothing if the formula is not in
                    // the list.
                    sortedList.Remove(fittingFormula);
                }
                // Assigns the field directly; the notification below announces the new list.
                this._sortedSelectedFittingFormulas = sortedList;
            }
            this.OnPropertyChanged("SortedSelectedFittingFormulas");
            // Keeps the index pointing at the same default formula in the new order, once the view
            // holds the new list.
            if (defaultIndex >= 0)
            {
                // Example: with the list [A, B, C] and B as the default at position 1, checking a
                // formula that sorts before A gives [X, A, B, C], and the position becomes 2.
                this.DefaultFormulaSelectedIndex = this._sortedSelectedFittingFormulas.IndexOfKey(defaultFormula);
            }

            // Returning the requested state lets the caller store what the user chose.
            return isChecked;
        }

        public override UserPreferenceTab UserPreferenceType
        {
            get
            {
                return UserPreferenceTab.Target;
            }
        }

        /// <summary>
        /// Each setter follows the same pattern: SetProperty's result decides whether IsDirty is
        /// set, so assigning an equal value leaves IsDirty alone.
        /// </summary>
        public bool ApplyDefaultAtBestFitSelected
        {
            get
            {
                return this._applyDefaultAtBestFitSelected;
            }
            set
            {
                if (this.SetProperty(ref this._applyDefaultAtBestFitSelected, value, "ApplyDefaultAtBestFitSelected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool EnableAutoAcclimatizationAltCurveMode
        {
            get
            {
                return this._enableAutoAcclimatizationAltCurveMode;
            }
            set
            {
                if (this.SetProperty(ref this._enableAutoAcclimatizationAltCurveMode, value, "EnableAutoAcclimatizationAltCurveMode"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool PerformOnFFChangeSelected
        {
            get
            {
                return this._performOnFFChangeSelected;
            }
            set
            {
                if (this.SetProperty(ref this._performOnFFChangeSelected, value, "PerformOnFFChangeSelected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool AutomaticallyTargetMatchStreamedResponses
        {
            get
            {
                return this._automaticallyTargetMatchStreamedResponses;
            }
            set
            {
                if (this.SetProperty(ref this._automaticallyTargetMatchStreamedResponses, value, "AutomaticallyTargetMatchStreamedResponses"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int SoftTargetLevelSelectedIndex
        {
            get
            {
                return this._softTargetLevelSelectedIndex;
            }
            set
            {
                if (this.SetProperty(ref this._softTargetLevelSelectedIndex, value, "SoftTargetLevelSelectedIndex"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int ModerateTargetLevelSelectedIndex
        {
            get
            {
                return this._moderateTargetLevelSelectedIndex;
            }
            set
            {
                if (this.SetProperty(ref this._moderateTargetLevelSelectedIndex, value, "ModerateTargetLevelSelectedIndex"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int LoudTargetLevelSelectedIndex
        {
            get
            {
                return this._loudTargetLevelSelectedIndex;
            }
            set
            {
                if (this.SetProperty(ref this._loudTargetLevelSelectedIndex, value, "LoudTargetLevelSelectedIndex"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int MulticurveLevelSelectedValue
        {
            get
            {
                return this._multicurveLevelSelectedValue;
            }
            set
            {
                if (this.SetProperty(ref this._multicurveLevelSelectedValue, value, "MulticurveLevelSelectedValue"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int TargetInputStimulusSelectedIndex
        {
            get
            {
                return this._targetInputStimulusSelectedIndex;
            }
            set
            {
                if (this.SetProperty(ref this._targetInputStimulusSelectedIndex, value, "TargetInputStimulusSelectedIndex"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int BinauralCorrectionSelectedValue
        {
            get
            {
                return this._binauralCorrectionSelectedValue;
            }
            set
            {
                if (this.SetProperty(ref this._binauralCorrectionSelectedValue, value, "BinauralCorrectionSelectedValue"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public int ExperienceLevelSelectedIndex
        {
            get
            {
                return this._experienceLevelSelectedIndex;
            }
            set
            {
                if (this.SetProperty(ref this._experienceLevelSelectedIndex, value, "ExperienceLevelSelectedIndex"))
                {
                    this.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// A position in SortedSelectedFittingFormulas, with -1 meaning no default is selected;
        /// ApplyChanges reads Values at this position.
        /// </summary>
        public int DefaultFormulaSelectedIndex
        {
            get
            {
                return this._defaultFormulaSelectedIndex;
            }
            set
            {
                if (this.SetProperty(ref this._defaultFormulaSelectedIndex, value, "DefaultFormulaSelectedIndex"))
                {
                    this.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The stored value is whatever FittingFormula_CheckedChanged returns, not the raw value
        /// passed in, so an uncheck that is refused keeps this property true.
        /// </summary>
        public bool GenesisSelected
        {
            get
            {
                return this._genesisSelected;
            }
            set
            {
                if (this.SetProperty(ref this._genesisSelected, this.FittingFormula_CheckedChanged(value, FittingFormulaName.Genesis), "GenesisSelected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// True when AllFittingFormulas has a Genesis key; the other Supported properties below
        /// check their own formula name the same way.
        /// </summary>
        public bool GenesisFittingFormulaSupported
        {
            get
            {
                return ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.Keys.Cast<FittingFormulaName>().Any(ff => ff == FittingFormulaName.Genesis);
            }
        }

        public bool NALNL2Selected
        {
            get
            {
                return this._nalnl2Selected;
            }
            set
            {
                if (this.SetProperty(ref this._nalnl2Selected, this.FittingFormula_CheckedChanged(value, FittingFormulaName.NalNl2), "NALNL2Selected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool NALNL2FittingFormulaSupported
        {
            get
            {
                return ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.Keys.Cast<FittingFormulaName>().Any(ff => ff == FittingFormulaName.NalNl2);
            }
        }

        public bool NALNL3Selected
        {
            get
            {
                return this._nalnl3Selected;
            }
            set
            {
                if (this.SetProperty(ref this._nalnl3Selected, this.FittingFormula_CheckedChanged(value, FittingFormulaName.NalNl3), "NALNL3Selected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool NALNL3FittingFormulaSupported
        {
            get
            {
                return ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.Keys.Cast<FittingFormulaName>().Any(ff => ff == FittingFormulaName.NalNl3);
            }
        }

        public bool DSLv5Selected
        {
            get
            {
                return this._dslv5Selected;
            }
            set
            {
                if (this.SetProperty(ref this._dslv5Selected, this.FittingFormula_CheckedChanged(value, FittingFormulaName.Dslio5Rule), "DSLv5Selected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool DSLv5FittingFormulaSupported
        {
            get
            {
                return ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.Keys.Cast<FittingFormulaName>().Any(ff => ff == FittingFormulaName.Dslio5Rule);
            }
        }

        public bool NALRSelected
        {
            get
            {
                return this._nalrSelected;
            }
            set
            {
                if (this.SetProperty(ref this._nalrSelected, this.FittingFormula_CheckedChanged(value, FittingFormulaName.Nalr), "NALRSelected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool NALRFittingFormulaSupported
        {
            get
            {
                return ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.Keys.Cast<FittingFormulaName>().Any(ff => ff == FittingFormulaName.Nalr);
            }
        }

        public bool WFASelected
        {
            get
            {
                return this._wfaSelected;
            }
            set
            {
                if (this.SetProperty(ref this._wfaSelected, this.FittingFormula_CheckedChanged(value, FittingFormulaName.Wfa), "WFASelected"))
                {
                    this.IsDirty = true;
                }
            }
        }

        public bool WFAFittingFormulaSupported
        {
            get
            {
                return ProFit.Framework.Preferences.UserPreferencesLogicCore.FittingFormulaListManager.Instance.AllFittingFormulas.Keys.Cast<FittingFormulaName>().Any(ff => ff == FittingFormulaName.Wfa);
            }
        }

        /// <summary>
        /// True if any of Genesis, NALNL2, NALNL3 or DSLv5 is among AllFittingFormulas' keys.
        /// </summary>
        public bool NonLinearFittingFormulasSupported
        {
            get
            {
                return this.GenesisFittingFormulaSupported ||
                       this.NALNL2FittingFormulaSupported ||
                       this.NALNL3FittingFormulaSupported ||
                       this.DSLv5FittingFormulaSupported;
            }
        }

        /// <summary>
        /// True if NALR or WFA is among AllFittingFormulas' keys.
        /// </summary>
        public bool LinearFittingFormulasSupported
        {
            get
            {
                return this.NALRFittingFormulaSupported ||
                       this.WFAFittingFormulaSupported;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool BinauralCorrectionSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Passes the facade's soft-level option table straight through; its rows are expected to
        /// match the positions in _targetSoftIndexToPreference.
        /// </summary>
        public System.Data.DataTable SoftTargetLevelDataTable
        {
            get
            {
                return this._targetTabFacade.TargetLevelSoftOptions;
            }
        }

        /// <summary>
        /// Passes through the facade's moderate-level option table, which is paired with
        /// _targetModerateIndexToPreference.
        /// </summary>
        public System.Data.DataTable ModerateTargetLevelDataTable
        {
            get
            {
                return this._targetTabFacade.TargetLevelMediumOptions;
            }
        }

        /// <summary>
        /// Passes through the facade's loud-level option table, which is paired with
        /// _targetLoudIndexToPreference.
        /// </summary>
        public System.Data.DataTable LoudTargetLevelDataTable
        {
            get
            {
                return this._targetTabFacade.TargetLevelLoudOptions;
            }
        }

        /// <summary>
        /// Passes through the facade's stimulus option table, which is matched by
        /// GetTargetStimulusIndex and GetInputStimulusTypeFromIntPref.
        /// </summary>
        public System.Data.DataTable TargetInputStimulusDataTable
        {
            get
            {
                return this._targetTabFacade.TargetInputStimulusOptions;
            }
        }

        /// <summary>
        /// Passes through the facade's binaural correction options; the selected value is stored as
        /// it is, with no mapping.
        /// </summary>
        public System.Data.DataTable BinauralCorrectionDataTable
        {
            get
            {
                return this._targetTabFacade.BinauralCorrectionOptions;
            }
        }

        /// <summary>
        /// Passes through the facade's experience level options, whose positions sit one below the
        /// stored level.
        /// </summary>
        public System.Data.DataTable ExperienceLevelDataTable
        {
            get
            {
                return this._targetTabFacade.ExperienceManagerLevelOptions;
            }
        }

        /// <summary>
        /// Creates the command on first access and returns the same instance on every later access.
        /// </summary>
        public ICommand OpenDSLOptionsCommand
        {
            get
            {
                if (this._openDSLOptionsCommand == null)
                {
                    this._openDSLOptionsCommand = new DelegateCommand(this.OpenDSLOptions);
                }
                return this._openDSLOptionsCommand;
            }
        }

        /// <summary>
        /// Builds and shows the DSL settings dialog modally, then refreshes this tab.
        /// </summary>
        private void OpenDSLOptions(object parameter)
        {
            var dialog = new WPFDialog();
            var dslOptionsVm = new DSLPreferencesViewModel(dialog);
            var dslPreferencesView = new DSLPreferencesView();
            dslPreferencesView.DataContext = dslOptionsVm;
            dialog.Content = dslPreferencesView;
            dialog.Title = ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.DSLSettings);
            // ShowDialog blocks until the dialog closes, so the lines below run only after the
            // user is done with it.
            dialog.ShowDialog();

            // Re-raises every bound property and marks the tab dirty however the dialog was
            // closed, so ApplyChanges will run for this tab.
            this.Refresh();
            this.IsDirty = true;
        }
    }
}
