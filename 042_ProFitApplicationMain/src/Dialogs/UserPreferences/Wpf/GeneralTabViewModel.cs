/*
 * Backs the general preferences tab by copying stored settings from two preference facades into
 * bindable properties and writing back only the values that changed. Initialize loads the state
 * and splits the stored lock code into four one-character boxes. ApplyChanges first runs
 * CheckEntries, then pushes the differences to the facades, commits them through the preferences
 * manager and records whether a lock code is set. Setters mark the tab dirty, some on every
 * assignment and some only when SetProperty reports a change. RestoreToDefaults reruns Initialize
 * while the base class's restoring flag is set.
 */
using System.Windows.Media;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.DataTracking;
using ProFit.OfficeSystem;
using ProFit.Resources.GlobalResources;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Interop;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    public class GeneralTabViewModel : TabViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Source of most settings on this tab; it is read in Initialize and written in
        /// ApplyChanges.
        /// </summary>
        private readonly GeneralTabUserPreferencesFacade _generalTabFacade;
        /// <summary>
        /// Used only for the reserve-gain prompting setting, which this tab shows and saves.
        /// </summary>
        private readonly TargetTabUserPreferencesFacade _targetTabFacade;
        /// <summary>
        /// Selected graphical view as invariant-culture integer text, the same form that
        /// ApplyChanges parses back.
        /// </summary>
        private string _defaultGraphicalViewSelectedValue;
        private bool _enableOneWayMemoryLinking;
        private bool _displayThresholdSelected;
        private bool _displayShadingSelected;
        private bool _displayMaxOutputLineSelected;
        private bool _automaticallyMuteSelected;
        private bool _displayLRRLSelected;
        private bool _displayDownUpSelected;
        private bool _displaySprinklerIncreaseSelected;
        private bool _modifyReserveGainSelected;
        private bool _saveFastData;
        private bool _applyAutoGainAdjust;
        /// <summary>
        /// Backing flag for the On/Off choice; the view sees it only as translated text through
        /// DefaultAutoOnOffValue.
        /// </summary>
        private bool _defaultAutoOnOff;
        private bool _enableHardwareAcceleration;
        /// <summary>
        /// Each of the four lock-code fields holds one character of the code, first to last; empty
        /// means that position was not entered.
        /// </summary>
        private string _lockCode1;
        private string _lockCode2;
        private string _lockCode3;
        private string _lockCode4;

        #endregion Member Variables

        #region Constructors

        public GeneralTabViewModel(UserPreferencesViewModel parent)
            : base(parent)
        {
            _generalTabFacade = new GeneralTabUserPreferencesFacade();
            _targetTabFacade = new TargetTabUserPreferencesFacade();

            // Runs last so both facades exist before values are read from them.
            Initialize();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Tab caption, translated on each read.
        /// </summary>
        public override string DisplayName
        {
            get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.gee_TabTitle); }
        }

        #endregion Properties

        #region Member Functions

        /// <summary>
        /// Reads both facades into the tab's state. Most values go through the public setters,
        /// which call SetProperty and mark the tab dirty. The graphical view and auto On/Off fields
        /// are assigned directly and bypass the setters.
        /// </summary>
        public void Initialize()
        {
            _defaultGraphicalViewSelectedValue = _generalTabFacade.DefaultGraphicalView.ToString(CultureInfo.InvariantCulture);
            DisplayThresholdSelected = _generalTabFacade.DisplayThresholdsOnSplGraph;
            DisplayShadingSelected = _generalTabFacade.DisplayShadingOnSplGraph;
            DisplayMaxOutputLineSelected = _generalTabFacade.DisplayMaxOutputCurve;
            AutomaticallyMuteSelected = _generalTabFacade.MuteDevicesAutomatically;
            DisplayLRRLSelected = _generalTabFacade.DisplayLRRL;
            DisplayDownUpSelected = _generalTabFacade.DisplayDownUp;
            DisplaySprinklerIncreaseSelected = _generalTabFacade.DisplaySprinklerIncrease;
            ModifyReserveGainSelected = _targetTabFacade.ModifyReserveGainWithoutPrompting;
            EnableOneWayMemoryLinking = _generalTabFacade.EnableOneWayMemoryLinking;
            SaveFastData = _generalTabFacade.SaveFastData;
            ApplyAutoGainAdjust = _generalTabFacade.ApplyAutoGainAdjust;
            EnableHardwareAcceleration = _generalTabFacade.EnableHardwareAcceleration;
            _defaultAutoOnOff = _generalTabFacade.DefaultAutoOnOff;

            var hearingAidLockCode = _generalTabFacade.HearingAidLockCode;
            // A code counts only when it has at least four characters; null, empty or shorter
            // codes leave all four boxes empty.
            var hasCode = !string.IsNullOrEmpty(hearingAidLockCode) && hearingAidLockCode.Length >= 4;
            // Takes the last four characters, one per box, counted from the end. "1234" gives
            // boxes "1","2","3","4", and a longer "91234" gives the same boxes with its leading
            // "9" dropped.
            LockCode4 = hasCode ? hearingAidLockCode.Substring(hearingAidLockCode.Length - 1, 1) : string.Empty;
            LockCode3 = hasCode ? hearingAidLockCode.Substring(hearingAidLockCode.Length - 2, 1) : string.Empty;
            LockCode2 = hasCode ? hearingAidLockCode.Substring(hearingAidLockCode.Length - 3, 1) : string.Empty;
            LockCode1 = hasCode ? hearingAidLockCode.Substring(hearingAidLockCode.Length - 4, 1) : string.Empty;
        }

        /// <summary>
        /// Returns false without writing anything when CheckEntries rejects the lock code;
        /// otherwise it saves and returns true.
        /// </summary>
        public override bool ApplyChanges()
        {
            if (!CheckEntries())
                return false;

            // Each setting is written only when it differs from the stored value, so unchanged
            // settings cause no facade write.
            if (_generalTabFacade.DefaultGraphicalView != int.Parse(DefaultGraphicalViewSelectedValue, CultureInfo.InvariantCulture))
                _generalTabFacade.DefaultGraphicalView = int.Parse(DefaultGraphicalViewSelectedValue, CultureInfo.InvariantCulture);
            if (_generalTabFacade.DisplayThresholdsOnSplGraph != DisplayThresholdSelected)
                _generalTabFacade.DisplayThresholdsOnSplGraph = DisplayThresholdSelected;
            if (_generalTabFacade.DisplayShadingOnSplGraph != DisplayShadingSelected)
                _generalTabFacade.DisplayShadingOnSplGraph = DisplayShadingSelected;
            if (_generalTabFacade.DisplayMaxOutputCurve != DisplayMaxOutputLineSelected)
                _generalTabFacade.DisplayMaxOutputCurve = DisplayMaxOutputLineSelected;
            if (_generalTabFacade.MuteDevicesAutomatically != AutomaticallyMuteSelected)
                _generalTabFacade.MuteDevicesAutomatically = AutomaticallyMuteSelected;
            if (_generalTabFacade.DisplayLRRL != DisplayLRRLSelected)
                _generalTabFacade.DisplayLRRL = DisplayLRRLSelected;
            if (_generalTabFacade.DisplayDownUp != DisplayDownUpSelected)
                _generalTabFacade.DisplayDownUp = DisplayDownUpSelected;
            if (_generalTabFacade.DisplaySprinklerIncrease != DisplaySprinklerIncreaseSelected)
                _generalTabFacade.DisplaySprinklerIncrease = DisplaySprinklerIncreaseSelected;
            // The stored code is the four boxes joined in order: "1","2","3","4" become "1234",
            // and four empty boxes store an empty string.
            if (_generalTabFacade.HearingAidLockCode != LockCode1 + LockCode2 + LockCode3 + LockCode4)
                _generalTabFacade.HearingAidLockCode = LockCode1 + LockCode2 + LockCode3 + LockCode4;
            if (_targetTabFacade.ModifyReserveGainWithoutPrompting != ModifyReserveGainSelected)
                _targetTabFacade.ModifyReserveGainWithoutPrompting = ModifyReserveGainSelected;
            if (_generalTabFacade.EnableOneWayMemoryLinking != EnableOneWayMemoryLinking)
                _generalTabFacade.EnableOneWayMemoryLinking = EnableOneWayMemoryLinking;
            if (_generalTabFacade.SaveFastData != SaveFastData)
                _generalTabFacade.SaveFastData = SaveFastData;
            if (_generalTabFacade.ApplyAutoGainAdjust != ApplyAutoGainAdjust)
                _generalTabFacade.ApplyAutoGainAdjust = ApplyAutoGainAdjust;
            // A change to this setting is also applied at once to the running application, not
            // just stored.
            if (_generalTabFacade.EnableHardwareAcceleration != EnableHardwareAcceleration)
            {
                _generalTabFacade.EnableHardwareAcceleration = EnableHardwareAcceleration;
                UpdateHardwareAcceleration();
            }
            // Written unconditionally, unlike the settings above.
            _generalTabFacade.DefaultAutoOnOff = _defaultAutoOnOff;

            // Commits the pending writes made above. It runs before the tracking check, so that
            // check reads the code as just saved.
            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);

            // On every successful apply, an empty stored code is reported as disabled and any
            // other value as enabled.
            if (string.IsNullOrEmpty(_generalTabFacade.HearingAidLockCode))
            {
                TrackData.UserPreferencesHearingAidLockCodeDisabled();
            }
            else
            {
                TrackData.UserPreferencesHearingAidLockCodeEnabled();
            }

            return true;
        }

        /// <summary>
        /// Reloads every value from the facades and reapplies the render mode. The base-class flag
        /// stays set during the reload and is cleared in finally even if a step throws.
        /// </summary>
        public override void RestoreToDefaults()
        {
            try
            {
                _restoringToDefaults = true;
                Initialize();
                // Initialize sets these fields directly, so the notifications are raised here to make
                // the view show the reloaded selections.
                _defaultGraphicalViewSelectedValue = _generalTabFacade.DefaultGraphicalView.ToString(CultureInfo.InvariantCulture);
                OnPropertyChanged(nameof(DefaultGraphicalViewSelectedValue));
                OnPropertyChanged(nameof(DefaultAutoOnOffValue));
                // Brings the process render mode in line with the reloaded hardware acceleration
                // value.
                UpdateHardwareAcceleration();
            }
            finally
            {
                _restoringToDefaults = false;
            }
        }

        /// <summary>
        /// RenderOptions.ProcessRenderMode applies to the whole WPF process. SoftwareOnly turns off
        /// hardware rendering for every window, and Default lets WPF use it where available.
        /// </summary>
        private void UpdateHardwareAcceleration()
        {
            RenderOptions.ProcessRenderMode = EnableHardwareAcceleration ? RenderMode.Default : RenderMode.SoftwareOnly;
        }

        #endregion Member Functions

        #region Helper Functions

        /// <summary>
        /// Evaluated from the UI configuration on each access, so validation follows the current
        /// configuration.
        /// </summary>
        public bool LockCodeSupported
        {
            get
            {
                return
                    UIConfigurationManager.SupportsUIConfigurationFeature(
                        UIConfigurationFeature.SupportHAReWritableLockCode);
            }
        }
        #endregion Helper Functions

        #region Validation Members

        /// <summary>
        /// Validates the four lock-code boxes. It passes at once when lock codes are not supported
        /// or when all four boxes are empty. When all four are filled, an all-zero code such as
        /// "0","0","0","0" is rejected. When only some are filled, such as "1","","3","", the code
        /// is also rejected. On rejection every box is cleared and an error message is shown before
        /// false is returned.
        /// </summary>
        internal bool CheckEntries()
        {
            if (!LockCodeSupported)
                return true;
            bool lockcode1IsEmpty = string.IsNullOrEmpty(LockCode1);
            bool lockcode2IsEmpty = string.IsNullOrEmpty(LockCode2);
            bool lockcode3IsEmpty = string.IsNullOrEmpty(LockCode3);
            bool lockcode4IsEmpty = string.IsNullOrEmpty(LockCode4);

            // allEntered and noneEntered are both false on partial entry, but they can never both
            // be true.
            bool allEntered = !lockcode1IsEmpty && !lockcode2IsEmpty && !lockcode3IsEmpty && !lockcode4IsEmpty;
            bool noneEntered = lockcode1IsEmpty && lockcode2IsEmpty && lockcode3IsEmpty && lockcode4IsEmpty;

            if (allEntered || noneEntered)
            {
                if (allEntered)
                {
                    // Convert.ToInt32 parses each box as a number; the view's key filter keeps
                    // typed input to digits.
                    bool isZero1 = Convert.ToInt32(LockCode1, CultureInfo.InvariantCulture) == 0;
                    bool isZero2 = Convert.ToInt32(LockCode2, CultureInfo.InvariantCulture) == 0;
                    bool isZero3 = Convert.ToInt32(LockCode3, CultureInfo.InvariantCulture) == 0;
                    bool isZero4 = Convert.ToInt32(LockCode4, CultureInfo.InvariantCulture) == 0;
                    if (isZero1 && isZero2 && isZero3 && isZero4)
                    {
                        LockCode1 = string.Empty;
                        LockCode2 = string.Empty;
                        LockCode3 = string.Empty;
                        LockCode4 = string.Empty;

                        SimpleCustomWpfMessageBox.Show(
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.gee_ZeroLockCode) + Environment.NewLine +
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.com_TryAgain),
                            UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pro_ProFitTitle),
                            MessageBoxButtons.Ok, CustomMessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            else
            {
                LockCode1 = string.Empty;
                LockCode2 = string.Empty;
                LockCode3 = string.Empty;
                LockCode4 = string.Empty;

                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.gee_ZeroLockCode) + Environment.NewLine +
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.gee_InvalidCode),
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pro_ProFitTitle),
                    MessageBoxButtons.Ok, CustomMessageBoxIcon.Error);
            }
            // True for a full non-zero code or no code at all. False for partial entry; the
            // all-zero case has already returned.
            return allEntered || noneEntered;
        }
        #endregion Validation Members

        #region Data Properties

        /// <summary>
        /// Options for the graphical view selector, taken from the facade on each read.
        /// </summary>
        public DataTable DefaultGraphicalViewDataTable
        {
            get { return _generalTabFacade.DefaultGraphicalViewOptions; }
        }

        public string DefaultGraphicalViewSelectedValue
        {
            get { return _defaultGraphicalViewSelectedValue; }
            // Marks the tab dirty on every assignment, even when the value is unchanged. The same
            // holds for the other setters that assign IsDirty = true.
            set
            {
                SetProperty(ref _defaultGraphicalViewSelectedValue, value);
                IsDirty = true;
            }
        }

        public bool EnableOneWayMemoryLinking
        {
            get
            {
                return _enableOneWayMemoryLinking;
            }
            set
            {
                SetProperty(ref _enableOneWayMemoryLinking, value);
                IsDirty = true;
            }
        }

        public bool DisplayThresholdSelected
        {
            get
            { return _displayThresholdSelected; }
            set
            {
                SetProperty(ref _displayThresholdSelected, value);
                IsDirty = true;
            }
        }

        public bool DisplayShadingSelected
        {
            get
            { return _displayShadingSelected; }
            set
            {
                SetProperty(ref _displayShadingSelected, value);
                IsDirty = true;
            }
        }

        public bool DisplayMaxOutputLineSelected
        {
            get
            { return _displayMaxOutputLineSelected; }
            set
            {
                SetProperty(ref _displayMaxOutputLineSelected, value);
                IsDirty = true;
            }
        }

        public bool AutomaticallyMuteSelected
        {
            get
            { return _automaticallyMuteSelected; }
            set
            {
                SetProperty(ref _automaticallyMuteSelected, value);
                IsDirty = true;
            }
        }

        public bool DisplayLRRLSelected
        {
            get
            { return _displayLRRLSelected; }
            set
            {
                SetProperty(ref _displayLRRLSelected, value);
                IsDirty = true;
            }
        }

        public bool DisplayDownUpSelected
        {
            get
            { return _displayDownUpSelected; }
            set
            {
                SetProperty(ref _displayDownUpSelected, value);
                IsDirty = true;
            }
        }

        public bool DisplaySprinklerIncreaseSelected
        {
            get
            { return _displaySprinklerIncreaseSelected; }
            set
            {
                SetProperty(ref _displaySprinklerIncreaseSelected, value);
                IsDirty = true;
            }
        }

        public bool ModifyReserveGainSelected
        {
            get
            { return _modifyReserveGainSelected; }
            set
            {
                SetProperty(ref _modifyReserveGainSelected, value);
                IsDirty = true;
            }
        }

        public bool SaveFastData
        {
            get { return _saveFastData; }
            set
            {
                // SetProperty's result marks the tab dirty only when the value actually changes,
                // and |= keeps an earlier dirty state set.
                IsDirty |= SetProperty(ref _saveFastData, value);
            }
        }

        public bool ApplyAutoGainAdjust
        {
            get { return _applyAutoGainAdjust; }
            set
            {
                IsDirty |= SetProperty(ref _applyAutoGainAdjust, value);
            }
        }

        /// <summary>
        /// Yields the translated On text, then the Off text; DefaultAutoOnOffValue maps between
        /// these strings and the stored flag.
        /// </summary>
        public IEnumerable<string> DefaultAutoOnOffChoices
        {
            get
            {
                yield return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.util_On);
                yield return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.util_Off);
            }
        }

        public string DefaultAutoOnOffValue
        {
            get
            {
                return _defaultAutoOnOff ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.util_On) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.util_Off);
            }
            set
            {
                // Text matching the translated On string, ignoring case, sets the flag to true.
                // Every other value, including the Off string, sets it to false.
                IsDirty |= SetProperty(ref _defaultAutoOnOff, value.Equals(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.util_On), StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool EnableHardwareAcceleration
        {
            get { return _enableHardwareAcceleration; }
            set
            {
                SetProperty(ref _enableHardwareAcceleration, value);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Translated tooltip text for the hardware acceleration option.
        /// </summary>
        public string EnableHardwareAccelerationToolTip
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.gee_EnableHardwareAccelerationComment);
            }
        }

        /// <summary>
        /// One of the four lock-code characters. The view moves focus from box to box, and
        /// ApplyChanges joins the boxes in order.
        /// </summary>
        public string LockCode1
        {
            get
            { return _lockCode1; }
            set
            {
                SetProperty(ref _lockCode1, value);
                IsDirty = true;
            }
        }

        public string LockCode2
        {
            get
            { return _lockCode2; }
            set
            {
                SetProperty(ref _lockCode2, value);
                IsDirty = true;
            }
        }

        public string LockCode3
        {
            get
            { return _lockCode3; }
            set
            {
                SetProperty(ref _lockCode3, value);
                IsDirty = true;
            }
        }

        public string LockCode4
        {
            get
            { return _lockCode4; }
            set
            {
                SetProperty(ref _lockCode4, value);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Queried from the current office system root on each read, not cached.
        /// </summary>
        public bool OfficeSystemSupportsFastData
        {
            get { return OfficeSystemManager.CurrentRoot.SupportsFastData; }
        }
        #endregion Data Properties
    }
}
