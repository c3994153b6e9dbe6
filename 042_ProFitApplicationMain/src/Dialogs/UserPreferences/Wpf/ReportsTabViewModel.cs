/*
 * Backs the reports tab of the preferences dialog, where the user picks a report header: the
 * manufacturer logo, a personal image file, or up to four text lines. It also holds three flags
 * for patient name, date of birth and session date. Initialize loads every value from
 * ReportTabUserPreferencesFacade. The class is its own logo data provider: both
 * ReportHeaderLogoViewModel and ReportHeaderWpfImageProvider receive this instance, and setters
 * that affect the picture raise LogoDataChanged and HeaderImageSource notifications. ApplyChanges
 * first runs CheckEntries, which can fall back to the manufacturer logo and show an error. Only
 * when that passes does it copy all values to the facade and commit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;

using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider;
using ProFit.Application.FittingViews.Reports.Header;
using Zenrovio.Shared.Framework.MVVM;

using Microsoft.Win32;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// The view model behind the reports tab in the preferences dialog.
    /// </summary>
    public class ReportsTabViewModel : TabViewModelBase, 
        IReportHeaderLogoDataProvider
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ReportsTabViewModel class.
        /// </summary>
        /// <param name="parent">A reference to the view model that contains this tab.</param>
        public ReportsTabViewModel(UserPreferencesViewModel parent)
            : base(parent)
        {
            // Created before Initialize, which reads every starting value from it.
            _preferencesFacade = new ReportTabUserPreferencesFacade();

            this.BrowseCommand = new DelegateCommand(this.ExecuteBrowse);
            
            // Built before Initialize, so it already exists when the setters in Initialize start
            // raising LogoDataChanged.
            LogoViewModel = new ReportHeaderLogoViewModel(this);

            // Grabs the backend values and places them in the view model properties - used to restore the GUI to its default state.
            Initialize();
        }

        #endregion

        #region Implementation of TabViewModelBase

        public override UserPreferenceTab UserPreferenceType
        {
            get
            {
                return UserPreferenceTab.Reports;
            }
        }
        /// <summary>
        /// The text to use as a header in UI elements.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Prefs_Dialog_Tab_Report);
            }
        }

        /// <summary>
        /// Applies any changes the user has made to the backend configuration.
        /// </summary>
        public override bool ApplyChanges()
        {
            // A failed check returns before anything is written. CheckEntries has already shown
            // the error and switched the option back to ManufacturerLogo.
            if (!CheckEntries())
            {
                return false;
            }

            // Each value is copied whether or not it changed; the commit below then persists them
            // together.
            _preferencesFacade.ReportHeaderSelectedOption = ReportHeaderSelectedOption;
            _preferencesFacade.ReportHeaderPersonalImageFilePath = this.ReportHeaderPersonalImageFilePath;
            _preferencesFacade.ReportHeaderTextLine1 = this.ReportHeaderTextLine1;
            _preferencesFacade.ReportHeaderTextLine2 = this.ReportHeaderTextLine2;
            _preferencesFacade.ReportHeaderTextLine3 = this.ReportHeaderTextLine3;
            _preferencesFacade.ReportHeaderTextLine4 = this.ReportHeaderTextLine4;
            _preferencesFacade.ReportHeaderIncludePatientName = ReportHeaderIncludePatientName;
            _preferencesFacade.ReportHeaderIncludePatientDateOfBirth = ReportHeaderIncludePatientDateOfBirth;
            _preferencesFacade.ReportHeaderIncludeSessionDate = ReportHeaderIncludeSessionDate;

            // Nothing reaches the backend until this commit; the setters above only queue the
            // updates in the facade.
            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);
            return true;
        }

        /// <summary>
        /// Grabs the backend values and places them in the view model properties - used to restore the GUI to its default state.
        /// </summary>
        public void Initialize()
        {
            // Every setter in this class sets IsDirty to true unconditionally, so each call leaves
            // the tab dirty, including the call from the constructor. It also raises
            // LogoDataChanged once per option, path and text line.
            ReportHeaderSelectedOption = _preferencesFacade.ReportHeaderSelectedOption;
            this.ReportHeaderPersonalImageFilePath = _preferencesFacade.ReportHeaderPersonalImageFilePath;
            this.ReportHeaderTextLine1 = _preferencesFacade.ReportHeaderTextLine1;
            this.ReportHeaderTextLine2 = _preferencesFacade.ReportHeaderTextLine2;
            this.ReportHeaderTextLine3 = _preferencesFacade.ReportHeaderTextLine3;
            this.ReportHeaderTextLine4 = _preferencesFacade.ReportHeaderTextLine4;
            this.ReportHeaderIncludePatientName = _preferencesFacade.ReportHeaderIncludePatientName;
            this.ReportHeaderIncludePatientDateOfBirth = _preferencesFacade.ReportHeaderIncludePatientDateOfBirth;
            this.ReportHeaderIncludeSessionDate = _preferencesFacade.ReportHeaderIncludeSessionDate;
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
            // Reloads the stored values from the facade; see Initialize for the dirty and event
            // side effects.
            this.Initialize();
        }

        #endregion Implementation of TabViewModelBase

        #region Public Members

        /// <summary>
        /// The command to open the common dialog.
        /// </summary>
        public ICommand BrowseCommand
        {
            get;
            private set;
        }

        public ReportHeaderOptions ReportHeaderSelectedOption
        {
            get
            {
                return _reportHeaderSelectedOption;
            }
            set
            {
                // Does not OR the result of SetProperty into IsDirty, so assigning the same option
                // still marks the tab dirty.
                SetProperty(ref _reportHeaderSelectedOption,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderSelectedOption)));
                // HeaderImageSource is rebuilt on each read, so it is refreshed by hand whenever
                // an input to the image changes.
                OnPropertyChanged("HeaderImageSource");
                IsDirty = true;
                // Notifies logo data subscribers after the new option is stored, so they read the
                // updated value.
                OnLogoDataChanged();
            }
        }

        public ReportHeaderLogoViewModel LogoViewModel
        {
            get;
            private set;
        }

        public string ReportHeaderPersonalImageFilePath
        {
            get
            {
                return _reportHeaderPersonalImageFilePath;
            }
            set
            {
                SetProperty(ref _reportHeaderPersonalImageFilePath,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderPersonalImageFilePath)));
                // Many changes to a single property here so
                // need to check for changes manually. 
               
                IsDirty = true;
                // Raises LogoDataChanged but not HeaderImageSource; after a browse, ExecuteBrowse
                // refreshes every binding anyway.
                OnLogoDataChanged();
            }
        }

        /// <summary>
        /// Each of the four text lines follows the same pattern: store the value, mark dirty,
        /// refresh the preview image and notify logo data subscribers.
        /// </summary>
        public string ReportHeaderTextLine1
        {
            get
            {
                return _reportHeaderTextLine1;
            }
            set
            {
                SetProperty(ref _reportHeaderTextLine1,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderTextLine1)));
                IsDirty = true;
                // Refreshed after the store above, so the rebuilt image uses the new text.
                OnPropertyChanged("HeaderImageSource");
                OnLogoDataChanged();
            }
        }

        public string ReportHeaderTextLine2
        {
            get
            {
                return _reportHeaderTextLine2;
            }
            set
            {
                SetProperty(ref _reportHeaderTextLine2,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderTextLine2)));
                IsDirty = true;
                OnPropertyChanged("HeaderImageSource");
                OnLogoDataChanged();
            }
        }


        public string ReportHeaderTextLine3
        {
            get
            {
                return _reportHeaderTextLine3;
            }
            set
            {
                SetProperty(ref _reportHeaderTextLine3,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderTextLine3)));
                IsDirty = true;
                OnPropertyChanged("HeaderImageSource");
                OnLogoDataChanged();
            }
        }

        public string ReportHeaderTextLine4
        {
            get
            {
                return _reportHeaderTextLine4;
            }
            set
            {
                SetProperty(ref _reportHeaderTextLine4,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderTextLine4)));
                IsDirty = true;
                OnPropertyChanged("HeaderImageSource");
                OnLogoDataChanged();
            }
        }

        public ImageSource HeaderImageSource
        {
            get
            {
                // A new image is requested from the provider on every read, using this instance's
                // current option, path and text lines; nothing is cached here.
                return ReportHeaderWpfImageProvider.GetReportHeaderImage(this);
            }
        }

        /// <summary>
        /// The three include flags only mark the tab dirty; they raise no image refresh or
        /// LogoDataChanged.
        /// </summary>
        public bool ReportHeaderIncludePatientName
        {
            get
            {
                return _reportHeaderIncludePatientName;
            }
            set
            {
                SetProperty(ref _reportHeaderIncludePatientName,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderIncludePatientName)));
                // Set even when the value did not change.
                IsDirty = true;
            }
        }

        public bool ReportHeaderIncludePatientDateOfBirth
        {
            get
            {
                return _reportHeaderIncludePatientDateOfBirth;
            }
            set
            {
                SetProperty(ref _reportHeaderIncludePatientDateOfBirth,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderIncludePatientDateOfBirth)));
                IsDirty = true;
            }
        }

        public bool ReportHeaderIncludeSessionDate
        {
            get
            {
                return _reportHeaderIncludeSessionDate;
            }
            set
            {
                SetProperty(ref _reportHeaderIncludeSessionDate,
                    value,
                    ((ExpressionEvaluator<ReportsTabViewModel>)((m) => m.ReportHeaderIncludeSessionDate)));
                IsDirty = true;
            }
        }

        #endregion Public Members

        #region Helper Methods

        /// <summary>
        /// Opens in the user's Pictures folder with a filter limited to common image types.
        /// Cancelling the dialog leaves the current path untouched.
        /// </summary>
        private void ExecuteBrowse(object parameter)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // The localized description and the extension pattern are joined with the pipe
            // separator the file dialog filter expects.
            dialog.Filter = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Center_Logo_ImageFileFilter) + "|*.bmp;*.jpg;*.gif;*.png;*.ico;";

            if (dialog.ShowDialog() == true)
            {
                this.ReportHeaderPersonalImageFilePath = dialog.FileName;
                // A null property name tells bindings that every property changed, which also
                // refreshes HeaderImageSource after the new path.
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// The localized template has one placeholder, filled with what is missing. Example:
        /// PersonalLogo with a path that does not exist yields the template with that path; UseText
        /// with four blank lines yields it with the text-lines label. The ManufacturerLogo option
        /// always passes.
        /// </summary>
        private bool CheckEntries()
        {
            bool isOK = true;
            string outText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.App_ReportHeaderConfiguration_MissingField);

            if (ReportHeaderSelectedOption == ReportHeaderOptions.PersonalLogo)
            {
                // A blank or whitespace-only path is reported by its field name, not by the path
                // itself.
                if (string.IsNullOrWhiteSpace(this.ReportHeaderPersonalImageFilePath))
                {
                    outText = string.Format(CultureInfo.CurrentCulture, outText, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Center_Logo_Image));
                    isOK = false;
                }
                else if (!File.Exists(this.ReportHeaderPersonalImageFilePath))
                {
                    outText = string.Format(CultureInfo.CurrentCulture, outText, this.ReportHeaderPersonalImageFilePath);
                    isOK = false;
                }
            }
            else if (ReportHeaderSelectedOption == ReportHeaderOptions.UseText)
            {
                // The four trimmed lines are joined, so the result has length zero only when every
                // line is empty or whitespace; one non-blank line is enough to pass.
                bool areAllTextLinesEmpty = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}",
                    this.ReportHeaderTextLine1.Trim(), this.ReportHeaderTextLine2.Trim(), this.ReportHeaderTextLine3.Trim(), this.ReportHeaderTextLine4.Trim()).Length == 0;

                if (areAllTextLinesEmpty)
                {
                    outText = string.Format(CultureInfo.CurrentCulture, outText, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.App_ReportHeader_TextLines));
                    isOK = false;
                }
            }

            // Going through the option setter also marks the tab dirty and raises LogoDataChanged,
            // so the preview switches back to the manufacturer logo before the message appears.
            if (!isOK)
            {
                // Don't change the custom header to be the selected option until it passes all the above next set of checks!
                ReportHeaderSelectedOption = ReportHeaderOptions.ManufacturerLogo;
                SimpleCustomWpfMessageBox.Show(outText,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Application_ErrorTitle));
            }
            // Returns false only for the two failing cases above, which is what makes ApplyChanges
            // stop.
            return isOK;
        }


        /// <summary>
        /// Event raised to notify subscribers that an image-relevant (radiobutton) property value has changed so
        /// it's time to get a new image to show in the preview page.
        /// </summary>
        public event EventHandler LogoDataChanged;

        /// <summary>
        /// Fire an event for the ViewModel.LogoDataChanged method so the image is refreshed and redrawn in the View(preferences dialog)
        /// when a new radiobutton selection is made (e.g. "Manufacturer" to "Personal" or "Text").
        /// </summary>
        private void OnLogoDataChanged()
        {
            // Guards against raising the event when no handler is attached.
            if (LogoDataChanged != null)
            {
                LogoDataChanged(this, EventArgs.Empty);
            }
        }
        #endregion Helper Methods

        #region Members
        /// <summary>
        /// The only link to stored report settings: read in Initialize and written in ApplyChanges.
        /// </summary>
        private readonly ReportTabUserPreferencesFacade _preferencesFacade;
        private ReportHeaderOptions _reportHeaderSelectedOption;
        private string _reportHeaderPersonalImageFilePath;
        private string _reportHeaderTextLine1;
        private string _reportHeaderTextLine2;
        private string _reportHeaderTextLine3;
        private string _reportHeaderTextLine4;
        private bool _reportHeaderIncludePatientName;
        private bool _reportHeaderIncludePatientDateOfBirth;
        private bool _reportHeaderIncludeSessionDate;
        #endregion Members

    }
}
