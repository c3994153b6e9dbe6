/*
 * Backs the information tab of the preferences dialog. Initialize copies four things into the
 * properties the view binds to: the usage-tracking flag, the On Demand link, the updater flag and,
 * when the renewal code feature is on, the current license status. A renewal code and account
 * number typed by the user are applied through ExecuteActivate, called either by ActivateCommand
 * or from ApplyChanges; it replaces the shared _renewalStatus and clears both inputs.
 * CurrentExpirationDate, CurrentRenewalCode and InvalidMessage all read that shared status.
 * ApplyChanges refuses to save when a pending activation fails; otherwise it writes changed
 * settings through the two facades, commits them and stores the updater flag.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFit.Framework.Components.LicenseRenewal;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Controls.CustomMessageCore;
using ProFit.Application.GlobalViews.RenewalCode;
using ProFit.OfficeSystem;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// The view model behind the information tab of the preferences dialog.
    /// </summary>
    public class InformationTabViewModel : TabViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the InformationTabViewModel class.
        /// </summary>
        /// <param name="parent">A reference to the view model that contains this tab.</param>
        public InformationTabViewModel(UserPreferencesViewModel parent)
            : base(parent)
        {

            // Both facades must exist before Initialize runs below, because Initialize reads its
            // starting values from them.
            _trackUsageDataFacade = new TrackUsageDataUserPreferencesFacade();
            _onDemandFacade = new OnDemandUserPreferencesFacade();

            // The same ExecuteActivate is also called directly from ApplyChanges, so a code the
            // user typed but never activated is still tried on apply.
            ActivateCommand = new DelegateCommand(ExecuteActivate);

            // Loading through the property setters ORs each change into IsDirty, so a backend
            // value that differs from the field default can already mark the tab dirty here.
            Initialize();
        }

        #endregion //Constructors

        #region public methods

        /// <summary>
        /// Applies any changes the user has made to the backend configuration.
        /// </summary>
        public override bool ApplyChanges()
        {
            // Both inputs are captured first because ExecuteActivate always clears RenewalCode and
            // AccountNumber, and the check below still needs what the user entered.
            string accountNumber = AccountNumber;
            string renewalCode = RenewalCode;
            
            if (!string.IsNullOrEmpty(RenewalCode))
            {
                // ExecuteActivate itself returns without doing anything unless both the code and
                // the account number are non-empty, so a code alone is silently ignored.
                ExecuteActivate(null);
            }

            // Only a real activation attempt, with both values present, can block the apply; with
            // either one empty the method goes on to save the other settings.
            if (!string.IsNullOrEmpty(renewalCode) && !string.IsNullOrEmpty(accountNumber))
            {
                // IsValid now reflects the activation that just ran, because ExecuteActivate sets
                // it from the returned status.
                if(!IsValid)
                {
                    ShowAcceptText = false;
                    // The message box is shown only when this tab is not the selected one.
                    if(!IsSelected)
                    {
                        SimpleCustomWpfMessageBox.Show(InvalidMessage);
                    }
                    // Returning false here leaves the usage, On Demand and updater settings
                    // unwritten and nothing committed.
                    return false;
                }
                ShowAcceptText = true;
            }

  
            // Since the usage data setting applies immediately, do not set the 
            // data using the commit option.  If we did that, the setting would
            // not be set if the user hit cancel.
            if (_trackUsageDataFacade.TrackUsageData != TrackUsageDataSelected)
            {
                _trackUsageDataFacade.TrackUsageData = TrackUsageDataSelected;
            }

            // The link is written only when the installation offers the preference and the value
            // actually changed, so an unavailable preference is never touched.
            if (_onDemandFacade.IsOnDemandUrlUserPrefAvailable 
                && _onDemandFacade.OnDemandUrl != AudiologyOnDemandLink)
            {
                _onDemandFacade.OnDemandUrl = AudiologyOnDemandLink;
            }
            
            // Commits whatever the facades queued. The updater flag is stored right after this,
            // outside the commit, through UpdaterSettingsFiles.
            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);

            //Update Inspire up to date settings
            UpdaterSettingsFiles.UpdaterSettings.AllowUpdaterToKeepProFitUpToDate = KeepInspireUpToDateSelected;
           
            return true;
        }

        /// <summary>
        /// The text to use as a header in UI elements.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Preferences_DialogTitle_Information);
            }
        }

        /// <summary>
        /// The associated enumeration member of UserPreferenceTab that this tab is designed to handle.
        /// It might not make sense for every tab to have a corresponding UserPreferenceTab, so
        /// some tabs will just return UserPreferenceTab.None.
        /// </summary>
        public override UserPreferenceTab UserPreferenceType
        {
            get
            {
                return UserPreferenceTab.Shipping;
            }
        }

        /// <summary>
        /// Grabs the backend values and places them in the view model properties - used to restore the GUI to its default state.
        /// </summary>
        public void Initialize()
        {
            // Also called by RestoreToDefaults, so restoring means reloading the stored backend
            // values, not resetting fields to fixed constants.
            TrackUsageDataSelected = _trackUsageDataFacade.TrackUsageData;

            AudiologyOnDemandLink = _onDemandFacade.OnDemandUrl;

            KeepInspireUpToDateSelected = UpdaterSettingsFiles.UpdaterSettings.AllowUpdaterToKeepProFitUpToDate.Value;

            // With the renewal feature turned off, _renewalStatus is not refreshed here.
            if (IsRenewalCodeEnabled)
            {
                _renewalStatus = RenewalCodeManager.GetLicenseStatus();
            }

            // Starts every load in the valid state, so an earlier failed activation no longer
            // shows as invalid.
            IsValid = true;
        }

        /// <summary>
        /// Restores all configuration data to its defaults.
        /// </summary>
        /// <remarks>
        /// This will also have the side effect of causing the 
        /// IsDirty member to return true.
        /// </remarks>
        public override void RestoreToDefaults()
        {
            Initialize();
        }

        #endregion //public methods

        #region public properties

        #region Track Usage Data

        /// <summary>
        /// Whether usage data will be gathered and sent to Zenrovio.
        /// </summary>
        public bool TrackUsageDataSelected
        {
            get
            {
                return _trackUsageDataSelected;
            }
            set
            {
                // Because of the OR, once the tab is dirty, setting the value back does not clear
                // IsDirty.
                IsDirty |= SetProperty(ref _trackUsageDataSelected, value, "TrackUsageDataSelected");
            }
        }

        /// <summary>
        /// Whether the system supports tracking usage data.
        /// </summary>
        public bool TrackUsageDataAvailable
        {
            get
            {
                return _trackUsageDataFacade.IsTrackUsageDataUserPrefAvailable;
            }
        }

        public bool IsUpdaterSupported
        {
            get
            {
                return UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.UpdaterSupported);
            }
        }

        public string UpdaterApplicationName
        {
            get
            {
                // Fills the single placeholder of the localized template with the configured
                // updater name; the template is formatted in the current culture.
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Info_UserPreferences_KeepUpToDate), ProFit.Framework.Configuration.UpdaterConfiguration.UpdaterName);
            }
        }

        public bool KeepInspireUpToDateSelected
        {
            get
            {
                return _keepInspireUpToDateSelected;
            }
            set
            {
                IsDirty |= SetProperty(ref _keepInspireUpToDateSelected, value, "KeepInspireUpToDateSelected");
            }
        }


        #endregion // Track Usage data

        #region Update On Demand Page

        /// <summary>
        /// Whether this installation supports a custom 
        /// website link.
        /// </summary>
        public bool SupportsCustomAudiologyOnDemandLink
        {
            get
            {
                return _onDemandFacade.IsOnDemandUrlUserPrefAvailable;
            }
        }

        /// <summary>
        /// The user-specified site for On Demand Audiology.
        /// </summary>
        public string AudiologyOnDemandLink
        {
            get
            {
                return _audiologyOnDemandLink;
            }
            set
            {
                IsDirty |= SetProperty(ref _audiologyOnDemandLink, value, "AudiologyOnDemandLink");
            }
        }

        #endregion // Update ondemand page

        #region Renewal Code

        public bool IsRenewalCodeEnabled
        {
            get
            {
                // Evaluated on every read, so it follows the configuration at the moment the view
                // asks.
                return UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.RenewalCode);
            }
        }

        public string CurrentExpirationDate
        {
            get
            {
                // Shows only the date part, in the current culture's short date format.
                return _renewalStatus.RenewalDate.Date.ToShortDateString();
            }
        }

        public string CurrentRenewalCode
        {
            get
            {
                return _renewalStatus.RenewalCode;
            }
        }

        public string RenewalCode
        {
            get
            {
                return _renewalCode;
            }
            set
            {
                // Unlike the settings above, typing a code does not mark the tab dirty; only a
                // successful activation does.
                SetProperty(ref _renewalCode, value, "RenewalCode");
            }
        }

        public string AccountNumber
        {
            get
            {
                return _accountNumber;
            }
            set
            {
                SetProperty(ref _accountNumber, value, "AccountNumber");
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                SetProperty(ref _isValid, value, "IsValid");
            }
        }

        public bool ShowAcceptText
        {
            get
            {
                return _showAcceptText;
            }
            set
            {
                SetProperty(ref _showAcceptText, value, "ShowAcceptText");
            }
        }

        /// <summary>
        /// Computed from _renewalStatus on every read, so ExecuteActivate raises its change
        /// notification by hand. The account-number and renewal-code failures share one message,
        /// and Unknown yields an empty string, because Unknown is the success case in
        /// ExecuteActivate.
        /// </summary>
        public string InvalidMessage
        {
            get
            {
                switch (_renewalStatus.WhyInvalid)
                {
                    case RenewalInvalidState.AccountNumberInvalid:
                    case RenewalInvalidState.RenewalCodeInvalid:
                        return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Info_Prefs_RenewalCodeNotMatchingInstall), ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                    case RenewalInvalidState.ExpirationDateCannotBeMoreThanTwoYears:
                        return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Info_RenewalCode_TermTooLong), ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                    case RenewalInvalidState.TrialPeriodEnded:
                        return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.System_Restricted), ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString());
                    case RenewalInvalidState.Unknown:
                    default:
                        return string.Empty;
                }
            }
        }

        public string InstructionsText
        {
            get
            {
                // Uses ManufacturerName, whereas InvalidMessage formats Manufacturer.ToString().
                return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Info_RenewalCode_Instructions), ManufacturerInfos.Instance.ProFitManufacturerInfo.ManufacturerName);
            }
        }

        #endregion //Renewal code


        /// <summary>
        /// Bound to ExecuteActivate in the constructor.
        /// </summary>
        public ICommand ActivateCommand
        {
            get;
            private set;
        }

        #endregion //public properties

        #region Helper Methods

       
        /// <summary>
        /// Example: with code and account both entered, ApplyUpdatedLicense returns a new status.
        /// If its WhyInvalid is Unknown, the tab becomes valid and dirty and the expiration date
        /// and code are refreshed; any other reason marks it invalid and refreshes InvalidMessage.
        /// The inputs are cleared either way.
        /// </summary>
        private void ExecuteActivate(object parameter)
        {
            if(string.IsNullOrEmpty(RenewalCode) || string.IsNullOrEmpty(AccountNumber))
            {
                return;
            }

            // The returned status replaces the shared one, so all three status-based getters now
            // describe this attempt.
            _renewalStatus = RenewalCodeManager.ApplyUpdatedLicense(RenewalCode, AccountNumber);           
            
            if (_renewalStatus.WhyInvalid == RenewalInvalidState.Unknown)
            {
                IsValid = true;
                ShowAcceptText = true;

                // Marks the tab dirty so the parent dialog treats the successful activation as a
                // pending change.
                IsDirty = true;
                // These two getters have no backing field, so their change must be raised here for
                // the view to show the new license.
                OnPropertyChanged("CurrentExpirationDate");
                OnPropertyChanged("CurrentRenewalCode");
            }
            else
            {
                IsValid = false;
                ShowAcceptText = false;
                OnPropertyChanged("InvalidMessage");
            }
            // Cleared after every attempt, so ApplyChanges can only retry a code through the
            // values it captured before calling this.
            RenewalCode = string.Empty;
            AccountNumber = string.Empty;
            // Raises IsValid once more, so listeners are notified even when the attempt ended with
            // the same validity as before.
            OnPropertyChanged("IsValid");
        }
        
        #endregion

        #region private members

        private readonly TrackUsageDataUserPreferencesFacade _trackUsageDataFacade;
        private readonly OnDemandUserPreferencesFacade _onDemandFacade;

        /// <summary>
        /// Written by Initialize and ExecuteActivate, read by CurrentExpirationDate,
        /// CurrentRenewalCode and InvalidMessage.
        /// </summary>
        ProFit.Framework.Components.LicenseRenewal.RenewalLicenseStatus _renewalStatus;

        private bool _trackUsageDataSelected;
        private bool _keepInspireUpToDateSelected;
        private string _audiologyOnDemandLink;
        /// <summary>
        /// Holds the user's input only until the next activation attempt, which sets it back to
        /// empty.
        /// </summary>
        private string _renewalCode;
        private string _accountNumber;
        private bool _isValid;
        private bool _showAcceptText;

        #endregion //private members
    }
}
