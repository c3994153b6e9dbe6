/*
 * Builds the values shown in a report header. The view model is a MEF export with NonShared
 * creation, so each import gets its own instance. Its constructor reads everything once: patient
 * name, application version and session date from the injected IReportHeaderDataProvider, the
 * birth date from BirthDateManager, and the visibility flags and logo from the saved report-tab
 * preferences. The translated label strings serve as format strings for the Full* properties,
 * which put the value into slot {0}. ReportHeaderWpfImageProvider turns the saved logo option into
 * an image, or into null when no personal image can be loaded.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Preferences.UserPreferencesLogicCore.ReportHeaderImageProvider;
using ProFit.Framework.Preferences.UserPreferences;

namespace ProFit.Application.FittingViews.Reports.Header
{
    /// <summary>
    /// ViewModel for the Report control or report builder 
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ReportHeaderViewModel : PropertyChangedViewModel
    {
        #region Fields
        
        /// <summary>
        /// Backing field for Title; a null, empty or whitespace value makes the getter fall back to
        /// the translated application name.
        /// </summary>
        private string _title;
        #endregion Fields

        #region Ctor

        /// <summary>
        /// Constructor for the report view model
        /// </summary>
        [ImportingConstructor]
        public ReportHeaderViewModel(IReportHeaderDataProvider dataProvider)
        {
            // The birth date is filled in only when a non-default date came from the office
            // system; otherwise DateOfBirth stays null and FullDateOfBirth formats an empty slot.
            if (!BirthDateManager.IsUsingDefaultBirthdate && BirthDateManager.BirthDateCameFromOfficeSystem)
                DateOfBirth = BirthDateManager.GetBirthDate(false).ToShortDateString();
            
            // This is the current local date at construction, formatted with the current culture,
            // not the moment the report is actually printed.
            DatePrinted = DateTime.Today.ToShortDateString();

            // Null unless the saved option is Personal and that file exists and loads.
            ReportHeaderImage = ReportHeaderWpfImageProvider.GetReportHeaderImage();
            
            InspireVersion = dataProvider.ApplicationVersion;
            // Joined with a single space, so two empty or null names give " ".
            PatientName    = dataProvider.PatientFirstName + " " + dataProvider.PatientLastName;
            // ToLocalTime shifts the session time into the local zone before taking the date, so a
            // UTC time near midnight can show as the neighbouring day.
            DateSaved      = dataProvider.SessionDate.ToLocalTime().ToShortDateString();

            var preferences = new ReportTabUserPreferencesFacade();
            IncludePatientName        = preferences.ReportHeaderIncludePatientName;
            IncludePatientDateOfBirth = preferences.ReportHeaderIncludePatientDateOfBirth;
            // Both flags depend on the session-date preference, and UseDateOfTest decides which
            // one is set, so at most one is true; both display DateSaved under different labels.
            IncludeSessionDate        = preferences.ReportHeaderIncludeSessionDate && !dataProvider.UseDateOfTest;
            IncludeDateOfTest         = preferences.ReportHeaderIncludeSessionDate && dataProvider.UseDateOfTest;
            
            // The logo view model gets the same preferences facade that was read above.
            LogoViewModel             = new ReportHeaderLogoViewModel(preferences);

            PatientNameHeader  = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Header_Label_PatientName);
            DateOfBirthHeader  = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Header_Label_DateOfBirth);
            DateOfTestHeader    = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Header_Label_DateOfTest);
            DateOfSessionHeader = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Header_Label_DateOfSession);
        }
        #endregion Ctors

        #region Properties
        public String Title
        {
            get {
                // Whitespace counts as unset, so setting "  " still shows the application name.
                if (!string.IsNullOrWhiteSpace(_title))
                    return _title;
                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ApplicationName);
            }
            set { SetProperty(ref _title, value); }
        }

        public ImageSource ReportHeaderImage { get; private set; }

        public string PatientName { get; private set; }

        public string DateOfBirth { get; private set; }

        public string DatePrinted { get; private set; }

        public string InspireVersion { get; private set; }

        public string DateSaved { get; private set; }

        public ReportHeaderLogoViewModel LogoViewModel { get; private set; }

        public bool IncludePatientName { get; private set; }

        public bool IncludePatientDateOfBirth { get; private set; }

        public bool IncludeSessionDate { get; private set; }

        public bool IncludeDateOfTest { get; private set; }

        public string PatientNameHeader { get { return _patientNameHeader; } set { SetProperty(ref _patientNameHeader, value); } }

        public string DateOfBirthHeader { get { return _dateOfBirthHeader; } set { SetProperty(ref _dateOfBirthHeader, value); } }

        public string DateOfSessionHeader { get { return _dateOfSessionHeader; } set { SetProperty(ref _dateOfSessionHeader, value); } }

        public string DateOfTestHeader { get { return _dateOfTestHeader; } set { SetProperty(ref _dateOfTestHeader, value); } }

        public string FullPatientName
        {
            get
            {
                // PatientNameHeader is used as the format string, e.g. "Patient: {0}" with
                // PatientName "A B" gives "Patient: A B"; a label without {0} shows only the
                // label, and a label with unbalanced braces throws FormatException.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, PatientNameHeader, PatientName);
            }
        }

        public string FullDateOfBirth
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, DateOfBirthHeader, DateOfBirth);
            }
        }

        public string FullDateOfSession
        {
            get
            {
                // The session date and the date of test both format DateSaved; only the label
                // differs.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, DateOfSessionHeader, DateSaved);
            }
        }

        public string FullDateOfTest
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, DateOfTestHeader, DateSaved);
            }
        }
        #endregion

        #region Header fields

        /// <summary>
        /// Backing fields for the translated labels that the constructor assigns through the
        /// property setters.
        /// </summary>
        public string _patientNameHeader;
        
        public string _dateOfBirthHeader;

        public string _dateOfSessionHeader;

        public string _dateOfTestHeader;
        
        #endregion
    }

    /// <summary>
    /// WPF specific wrappers for retrieving the UI report data.
    /// </summary>
    public static class ReportHeaderWpfImageProvider
    {
        #region Public methods

        /// <summary>
        /// Returns the report header image (based on the current saved option)
        /// 
        /// Will return null if the image is not visible.
        /// </summary>
        public static ImageSource GetReportHeaderImage()
        {
            // A new facade is created on each call, so the current saved preferences are read
            // every time.
            var preferences = new ReportTabUserPreferencesFacade();
            return GetReportHeaderImage(preferences);
        }

        /// <summary>
        /// Returns the report header image based on the saved in the data provider.
        /// 
        /// Will return null if the image is not visible.
        /// </summary>
        public static ImageSource GetReportHeaderImage(IReportHeaderLogoDataProvider dataProvider)
        {
            // Only the Personal option yields an image; every other option returns null.
            if (dataProvider.ReportHeaderSelectedOption == ReportHeaderOptions.Personal)
                return GetPersonalImage(dataProvider.ReportHeaderPersonalImageFilePath);

            return null;
        }


        #endregion

        #region Private methods

        /// <summary>
        /// Returns the personal image from the specified file (if it exists)
        /// </summary>
        private static ImageSource GetPersonalImage(string personalLogoFileName)
        {
            try
            {
                // A null path throws on Trim, and an invalid path or a failed load throws as well;
                // the empty catch turns all of these into a null result.
                if (personalLogoFileName.Trim().Length > 0 &&
                    new System.IO.FileInfo(personalLogoFileName).Exists)
                {
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(personalLogoFileName));
                }
            }
            catch
            { }
            return null;
        }
        #endregion
    }
}
