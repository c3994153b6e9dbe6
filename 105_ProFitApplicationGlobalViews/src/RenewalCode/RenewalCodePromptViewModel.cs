/*
 * Drives a dialog that asks for an account number and a renewal code to renew the license. OK
 * passes both strings to RenewalCodeManager.ApplyUpdatedLicense and keeps the returned status. It
 * closes the window only when that status reports no invalid state; otherwise it shows an error
 * worded from the status's WhyInvalid. Cancel chooses a DialogResult from the current status and
 * may warn first. The owner must set PerformClose before either command runs, and reads
 * DialogResult after the window closes.
 */
using System;
using System.Globalization;
using System.Windows.Input;

using ProFit.Framework.Components;
using ProFit.Framework.Components.LicenseRenewal;
using ProFit.OfficeSystem;
using ProFit.Controls.CustomMessageCore;
using Zenrovio.Shared.Framework.MVVM;
using static ProFitStringEnums.ProFitStringKeys;
using Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.RenewalCode
{
    public class RenewalCodePromptViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// Starts as the status passed in and is replaced by each OK attempt, so DaysRemainingText,
        /// RegistrationHasExpired, ErrorMessage and the Cancel branch all read the latest attempt's
        /// status.
        /// </summary>
        RenewalLicenseStatus _renewalStatus;
        DelegateCommand _okCommand;
        DelegateCommand _cancelCommand;

        string _accountNumber;
        string _renewalCode;

        bool _isErrorMessageVisible;

        #region constructor

        public RenewalCodePromptViewModel(RenewalLicenseStatus renewalStatus)
        {
            _renewalStatus = renewalStatus;
        }

        #endregion constructor


        #region properites

        /// <summary>
        /// used to close the window that this ViewModel is associated to
        /// </summary>
        public Action PerformClose { get; set; }

        /// <summary>
        /// get the result from any input on this prompt
        /// </summary>
        public DialogResult DialogResult { get; private set; }

        #endregion properties


        #region commands

        #region OK
        public ICommand OKCommand
        {
            get { return _okCommand ?? (_okCommand = new DelegateCommand(ExecuteOK)); }
        }

        private void ExecuteOK(object parameter)
        {
            // The renewal code is passed first and the account number second; either may still be
            // null if the user typed nothing.
            _renewalStatus = RenewalCodeManager.ApplyUpdatedLicense(RenewalCode, AccountNumber);

            if (_renewalStatus.WhyInvalid == RenewalInvalidState.None)
            {
                IsErrorMessageVisible = false;
                DialogResult = DialogResult.OK;
                PerformClose();
            }
            else
            {
                // Setting this to true raises ErrorMessage, which then reads WhyInvalid from the
                // status just stored above.
                IsErrorMessageVisible = true;
            }
        }
        #endregion OK


        #region Cancel
        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancel)); }
        }

        /// <summary>
        /// Licensed and past the renewal date, or unlicensed and outside the grace period, warns
        /// and returns Cancel. Licensed within the renewal date, or unlicensed within the grace
        /// period, returns No with no message. Cancel therefore results exactly when
        /// RegistrationHasExpired is true.
        /// </summary>
        private void ExecuteCancel(object parameter)
        {
            //Need to figure out why registation is invalid
            if (_renewalStatus.HasLicense)
            {
                if (!_renewalStatus.IsWithinRenewalDate)
                {
                    string cancelMessage = string.Format(System.Globalization.CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_CancelMessage),
                                                             ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                    // The warning is shown before DialogResult is set and before PerformClose, so
                    // it appears while the prompt is still open.
                    SimpleCustomWpfMessageBox.Show(cancelMessage, UITranslator.GetString(RenewalCodePrompt_Title), MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning);
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    DialogResult = DialogResult.No;
                }
            }
            else
            {
                if (!_renewalStatus.IsInGracePeriod)
                {
                    string cancelMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_NewInstallCancelMessage),
                                                            ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                    SimpleCustomWpfMessageBox.Show(cancelMessage, UITranslator.GetString(RenewalCodePrompt_Title), MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning);
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    DialogResult = DialogResult.No;
                }
            }

            // Every branch reaches this call, so Cancel always closes the dialog, while OK closes
            // it only on success.
            PerformClose();
        }
        #endregion Cancel


        #endregion commands


        #region viewable properties

        #region Title 
        public string Title
        {
            get
            {
                return UITranslator.GetString(RenewalCodePrompt_Title);
            }
        }
        #endregion Title

        #region InstructionsText 
        public string InstructionsText
        {
            get
            {
                // This format receives ManufacturerName, whereas the cancel and error texts
                // receive Manufacturer.ToString().
                return String.Format(CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_EnterRenewalCode),
                                         ManufacturerInfos.Instance.ProFitManufacturerInfo.ManufacturerName);
            }
        }
        #endregion InstructionsText 


        #region DaysRemainingText
        public string DaysRemainingText
        {
            get
            {
                // DaysRemaining is formatted with the invariant culture, so its number formatting
                // does not follow the user's locale.
                return String.Format(CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_DaysLeftInRegistration), _renewalStatus.DaysRemaining);
            }
        }
        #endregion DaysRemainingText


        #region RegistrationHasExprired
        public bool RegistrationHasExpired
        {
            get
            {
                // Example: HasLicense true with IsWithinRenewalDate false gives true whatever
                // IsInGracePeriod is; HasLicense false with IsInGracePeriod true gives false.
                // IsWithinRenewalDate matters only with a license, and IsInGracePeriod only
                // without one.
                return (_renewalStatus.HasLicense && !_renewalStatus.IsWithinRenewalDate) ||
                       (!_renewalStatus.HasLicense && !_renewalStatus.IsInGracePeriod);
            }
        }
        #endregion RegistrationHasExpired


        #region AccountNumber
        public string AccountNumber
        {
            get { return _accountNumber; }
            // Neither input setter touches IsErrorMessageVisible, so a shown error stays visible
            // while the user edits, until the next OK.
            set { SetProperty(ref _accountNumber, value);  }
        }
        #endregion AccountNumber

        #region RenewalCode
        public string RenewalCode
        {
            get { return _renewalCode; }
            set { SetProperty(ref _renewalCode, value); }
        }
        #endregion RenewalCode


        #region IsErrorMessageVisible
        public bool IsErrorMessageVisible
        {
            get { return _isErrorMessageVisible; }
            set
            {
                // ErrorMessage is computed, so this is its only change notification, and it fires
                // only when visibility actually changes.
                if (SetProperty(ref _isErrorMessageVisible, value))
                {
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }
        #endregion IsErrorMessageVisible


        #region ErrorMessage
        public string ErrorMessage
        {
            get
            {
                string errorMessage;

                // Invalid and missing account numbers share one message, while BadAccountNumber
                // gets its own; None and any state not listed give an empty string.
                switch (_renewalStatus.WhyInvalid)
                {
                    case RenewalInvalidState.InvalidAccountNumber:
                    case RenewalInvalidState.MissingAccountNumber:
                        errorMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_InvalidRenewalCode),
                            ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                        break;
                    case RenewalInvalidState.BadAccountNumber:
                        errorMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_AccountNumber),
                            ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                        break;
                    case RenewalInvalidState.ExpiredRenewalCode:
                        errorMessage = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(RenewalCodePrompt_ExpiredCode),
                            ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                        break;
                    case RenewalInvalidState.None:
                    default:
                        errorMessage = string.Empty;
                        break;
                }

                return errorMessage;
            }
        }
        #endregion ErrorMessage

        #endregion viewable properties
    }
}
