/*
 * Holds the state of a lock-code entry dialog: which of the left, right or shared entry groups
 * show, which entries are valid, and the expected codes. The constructor stores the fitting type
 * to report on success and runs RefreshView, which fills the expected codes and Show flags. OK
 * tracks the click, then ValidateEntry compares the typed boxes with the expected codes, and
 * CloseCommandExecuted is raised with that fitting type only on success. Cancel raises it with
 * null, and the reset command raises it with ResetToFactorySettings.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Communications;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Linq;
using System.Windows.Input;
using ProFit.DataTracking;

namespace ProFit.Application.FittingViews.HearingAidLockCode
{
    public class HearingAidLockCodeEntryViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Expected code for each side; empty when the pair does not include that side.
        /// </summary>
        private string _rightConnectedLockCode;
        private string _leftConnectedLockCode;

        bool _showLeft;
        bool _showRight;
        bool _showBinaural;

        /// <summary>
        /// These start true so no entry reads as invalid before the first OK. A side whose boxes
        /// are never all filled keeps its last value.
        /// </summary>
        bool _isLeftValid = true;
        bool _isRightValid = true;
        bool _isBinauralValid = true;

        private string _instructionText;

        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _setToFactorySettingsCommand;

        /// <summary>
        /// Reported through CloseCommandExecuted when OK passes validation.
        /// </summary>
        private FittingType _targetFittingType;

        public HearingAidLockCodeEntryViewModel(FittingType targetFittingType, IReadOnlyPair<string> lockCodes)
        {
            _targetFittingType = targetFittingType;
            RefreshView(lockCodes);
        }

        /// <summary>
        /// Can run again with new codes. It resets the Show flags, the instruction and the expected
        /// codes, but leaves the valid flags and typed boxes alone.
        /// </summary>
        public void RefreshView(IReadOnlyPair<string> lockCodes)
        {
            bool needsToRetryBilateral = false;
            bool showR = lockCodes.SupportedSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Right);
            bool showL = lockCodes.SupportedSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Left);

            string rightCode = showR ? lockCodes.Right : string.Empty;
            string leftCode = showL ? lockCodes.Left : string.Empty;
            // Example: a binaural pair with both codes equal asks for one shared code and hides
            // both side groups. With different codes, each included side keeps its own group.
            if (lockCodes.SupportedSide == FittingSide.Binaural && rightCode == leftCode)
            {
                needsToRetryBilateral = true;
                showR = false;
                showL = false;
            }

            ShowLeft = showL;
            ShowRight = showR;
            ShowBinaural = needsToRetryBilateral;

            // The three checks are independent. If no group shows, InstructionText keeps its
            // previous value, which is null after construction.
            if (ShowLeft && !ShowRight) InstructionText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceLockCode_EnterLockCode_Left);
            if (ShowRight && !ShowLeft) InstructionText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceLockCode_EnterLockCode_Right);
            if (ShowBinaural || (ShowRight && ShowLeft)) InstructionText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceLockCode_EnterLockCode_Binaural);

            _rightConnectedLockCode = rightCode;
            _leftConnectedLockCode = leftCode;
        }

        #region Visibility Properties

        public bool ShowLeft
        {
            get
            {
                return _showLeft;
            }
            set
            {
                SetProperty(ref _showLeft, value, nameof(ShowLeft));
            }
        }

        public bool IsLeftValid
        {
            get
            {
                return _isLeftValid;
            }
            set
            {
                SetProperty(ref _isLeftValid, value, nameof(IsLeftValid));
            }
        }

        public bool ShowRight
        {
            get
            {
                return _showRight;
            }
            set
            {
                SetProperty(ref _showRight, value, nameof(ShowRight));
            }
        }

        public bool IsRightValid
        {
            get
            {
                return _isRightValid;
            }
            set
            {
                SetProperty(ref _isRightValid, value, nameof(IsRightValid));
            }
        }

        public bool ShowBinaural
        {
            get
            {
                return _showBinaural;
            }
            set
            {
                SetProperty(ref _showBinaural, value, nameof(ShowBinaural));
            }
        }

        public bool IsBinauralValid
        {
            get
            {
                return _isBinauralValid;
            }
            set
            {
                SetProperty(ref _isBinauralValid, value, nameof(IsBinauralValid));
            }
        }

        #endregion

        public string InstructionText
        {
            get
            {
                return _instructionText;
            }
            set
            {
                SetProperty(ref _instructionText, value, nameof(InstructionText));
            }
        }

        /// <summary>
        /// Plain auto-properties filled by the view; they raise no change notification and are read
        /// only by ValidateEntry.
        /// </summary>
        public string LeftHearingAidLockCode1 { get; set; }
        public string LeftHearingAidLockCode2 { get; set; }
        public string LeftHearingAidLockCode3 { get; set; }
        public string LeftHearingAidLockCode4 { get; set; }
        public string RightHearingAidLockCode1 { get; set; }
        public string RightHearingAidLockCode2 { get; set; }
        public string RightHearingAidLockCode3 { get; set; }
        public string RightHearingAidLockCode4 { get; set; }
        public string BinauralHearingAidLockCode1 { get; set; }
        public string BinauralHearingAidLockCode2 { get; set; }
        public string BinauralHearingAidLockCode3 { get; set; }
        public string BinauralHearingAidLockCode4 { get; set; }

        #region Commands

        /// <summary>
        /// The click is tracked before validation, so failed attempts are recorded too.
        /// </summary>
        private void ExecuteOK(object parameter)
        {
            TrackData.TrackHearingAidLockCodeButtonClicked("OK");
            if (ValidateEntry())
            {
                FireCloseCommandExecuted(_targetFittingType);
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Created on first access and reused after that.
                return _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOK));
            }
        }


        private void ExecuteCancel(object parameter)
        {
            TrackData.TrackHearingAidLockCodeButtonClicked("Cancel");
            FireCloseCommandExecuted(null);
        }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancel));
            }
        }

        private void ExecuteSetToFactorySettings(object parameter)
        {
            TrackData.TrackHearingAidLockCodeButtonClicked("Reset to Full-on Gain");
            // Closing with ResetToFactorySettings skips the code check entirely.
            FireCloseCommandExecuted(FittingType.ResetToFactorySettings);
        }

        public ICommand SetToFactorySettingsCommand
        {
            get
            {
                return _setToFactorySettingsCommand ?? (_setToFactorySettingsCommand = new DelegateCommand(ExecuteSetToFactorySettings));
            }
        }

        #endregion

        /// <summary>
        /// The argument is the fitting type to continue with, or null when the dialog was
        /// cancelled.
        /// </summary>
        public event EventHandler<FittingType?> CloseCommandExecuted;

        private void FireCloseCommandExecuted(FittingType? newFittingType)
        {
            if (CloseCommandExecuted != null)
            {
                CloseCommandExecuted(this, newFittingType);
            }
        }

        /// <summary>
        /// The blocks run in order, and earlier ones change ShowRight and ShowLeft, so later blocks
        /// see the updated flags. wasValid ends with the value from the last block that set it, and
        /// stays false if none did.
        /// </summary>
        private bool ValidateEntry()
        {
            bool wasValid = false;

            // Each side's four boxes are joined with no separator, so "1","2","3","4" gives
            // "1234", which is compared exactly with the expected code.
            string[] rightCode = new string[] { RightHearingAidLockCode1, RightHearingAidLockCode2, RightHearingAidLockCode3, RightHearingAidLockCode4 };
            string[] leftCode = new string[] { LeftHearingAidLockCode1, LeftHearingAidLockCode2, LeftHearingAidLockCode3, LeftHearingAidLockCode4 };

            if (ShowRight && ShowLeft)
            {
                // A side is checked only when all four boxes are non-empty; otherwise its valid
                // and Show flags stay as they were.
                if (!rightCode.Any(string.IsNullOrEmpty))
                {
                    IsRightValid = string.Join("", rightCode) == _rightConnectedLockCode;
                    // A matched side is hidden so only a failing side stays shown for another try.
                    ShowRight = !IsRightValid;
                }

                if (!leftCode.Any(string.IsNullOrEmpty))
                {
                    IsLeftValid = string.Join("", leftCode) == _leftConnectedLockCode;
                    ShowLeft = !IsLeftValid;
                }

                // Uses both flags, so a side that was not checked counts with its previous value.
                wasValid = IsRightValid && IsLeftValid;
            }
            // After the block above, a wrong right code with a matched left leaves ShowRight true
            // and ShowLeft false. This block then checks the right code again and sets wasValid to
            // that result alone.
            if (ShowRight && !ShowLeft)
            {
                if (!rightCode.Any(string.IsNullOrEmpty))
                {
                    IsRightValid = string.Join("", rightCode) == _rightConnectedLockCode;
                    wasValid = IsRightValid;
                    ShowRight = !IsRightValid;
                }
            }
            if (ShowLeft && !ShowRight)
            {
                if (!leftCode.Any(string.IsNullOrEmpty))
                {
                    IsLeftValid = string.Join("", leftCode) == _leftConnectedLockCode;
                    wasValid = IsLeftValid;
                    ShowLeft = !IsLeftValid;
                }
            }

            if (ShowBinaural)
            {
                string[] binuaralCode = new string[] { BinauralHearingAidLockCode1, BinauralHearingAidLockCode2, BinauralHearingAidLockCode3, BinauralHearingAidLockCode4 };
                if (!binuaralCode.Any(string.IsNullOrEmpty))
                {
                    string enteredBinauralCode = string.Join("", binuaralCode);
                    // The shared code must equal both expected codes, which RefreshView made equal
                    // before showing this group. This result replaces wasValid.
                    IsBinauralValid = enteredBinauralCode == _rightConnectedLockCode && enteredBinauralCode == _leftConnectedLockCode;
                    wasValid = IsBinauralValid;
                    ShowBinaural = !IsBinauralValid;
                }
            }

            // False when no block set a result, such as when no group was shown.
            return wasValid;
        }
    }
}
