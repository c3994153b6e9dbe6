using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PRINOZO.Common.Logging;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using Zenrovio.Shared.Framework.MVVM;

using ProFitStringEnums;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// The view model for the help about window.
    /// </summary>
    public class AboutViewModel : PropertyChangedViewModel
    {

        /// <summary>
        /// Caches for the translated strings returned further down. Null means the text has not
        /// been loaded yet, so each string is translated on its first read and then reused; a
        /// lookup that returned null would simply run again on the next read.
        /// </summary>
        private String _manufacturerAddress;
        private String _programName;
        private String _euAddress;
        private String _switzerlandAddress;

        #region Constructor

        public AboutViewModel()
        {
            CloseCommand = new DelegateCommand(ExecuteClose);
            LogDirectoryCommand = new DelegateCommand(ExecuteLogDirectory);

            // Only a setting whose text equals "true" ignoring case (for example "True" or "TRUE")
            // enables the log directory entry. A missing setting (null) or any other text, such as
            // "yes" or "1", leaves it false.
            var isActiveFlag = AppConfigSettings.GetAppSettingFromAnywhere("ShowTechnicalToolbox");
            if (isActiveFlag != null)
            {
                if (isActiveFlag.ToLowerInvariant().Equals("true"))
                {
                    IsLogDirectoryAvailable = true;
                }
                else
                {
                    IsLogDirectoryAvailable = false;
                }
            }
            else
            {
                IsLogDirectoryAvailable = false;
            }
        }

        /// <summary>
        /// Set only in the constructor and raises no change notification, so a later change to the
        /// setting does not reach an already created instance.
        /// </summary>
        public bool IsLogDirectoryAvailable { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// The command to display the log directory.
        /// </summary>
        private DelegateCommand _logDirectoryCommand;
        public DelegateCommand LogDirectoryCommand
        {
            get => _logDirectoryCommand;
            set => SetProperty(ref _logDirectoryCommand, value);
        }
        /// <summary>
        /// UseShellExecute hands the folder path to the shell, which opens it instead of trying to
        /// start it as an executable. The handler ignores its parameter and does not consult
        /// IsLogDirectoryAvailable.
        /// </summary>
        private void ExecuteLogDirectory(Object obj)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(AppPathManager.LogFilesDirectory)
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// The close command property.
        /// </summary>
        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand
        {
            get => _closeCommand;
            set => SetProperty(ref _closeCommand, value);
        }

        /// <summary>
        /// This event is triggered when the close command is executed.
        /// </summary>
        public event EventHandler CloseCommandExecuted;

        /// <summary>
        /// Executes the close command.
        /// </summary>
        /// <param name="obj">Passed parameter.</param>
        private void ExecuteClose(Object obj)
        {
            //invoke method to send event
            FireCloseCommandExecuted();
        }

        /// <summary>
        /// This method fires the close command executed event.
        /// </summary>
        private void FireCloseCommandExecuted()
        {
            // The null-conditional invoke turns closing into a no-op when nobody has subscribed.
            CloseCommandExecuted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Gets the logo image used on the about window
        /// </summary>
        public DrawingGroup Logo => (DrawingGroup)System.Windows.Application.Current.TryFindResource("toolbarLogo");

        /// <summary>
        /// The copyright text.
        /// </summary>
        public String CopyrightText
        {
            get
            {
                ProFitStringKeys copyrightKey;

                var currentAudiences = TranslationContext.CurrentTargetAudience;
                if (currentAudiences.Contains("SyleVo"))
                {
                    // Special copyright line.
                    copyrightKey = ProFitStringKeys.PFAboutSyleVoCopyright;
                }
                else
                {
                    copyrightKey = ProFitStringKeys.PFAboutCopyright;
                }

                // The current year from the local clock fills placeholder {0} in the translated
                // text. Invariant culture keeps the number's formatting independent of the UI
                // culture, so the year 2030 prints as "2030" in every language.
                var year = DateTime.Now.Year;
                return string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(copyrightKey), year);
            }
        }

        /// <summary>
        /// The version of ProFit executable.
        /// </summary>
        public String ProFitVersion => VersionNumberProvider.ProFitDisplayVersion;

        /// <summary>
        /// The version number provider for the executable.
        /// </summary>
        private VersionNumberProvider _versionNumberProvider;

        /// <summary>
        /// The shared provider instance is fetched on first use and kept in the field, so every
        /// later read reuses that same reference.
        /// </summary>
        private VersionNumberProvider VersionNumberProvider => _versionNumberProvider ?? (_versionNumberProvider = VersionNumberProvider.Instance);

        /// <summary>
        /// The version of the office system as displayed.
        /// </summary>
        public string OfficeSystemVersionLabel => string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.ABOUT_ViewModel_OfficeSystemVersion), OfficeSystemManager.CurrentRoot.OfficeSystemDisplayName);

        /// <summary>
        /// The version of the office system.
        /// </summary>
        public String OfficeSystemVersion => OfficeSystemManager.CurrentRoot.Version;

        /// <summary>
        /// The program launch mode description.
        /// </summary>
        public String LaunchMode => PFSVersionManager.Instance.VersionDisplayText;

        /// <summary>
        /// Gets the target audience description
        /// </summary>
        public String TargetAudience
        {
            get
            {
                // Get the name
                var targAud = VersionNumberProvider.TargetAudience;
                // Returns the Description of the first audience whose Name equals the provider's
                // current audience. == is an ordinal, case-sensitive comparison, and if two
                // entries share a name the first one in the list wins.
                return UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetTargetAudienceList().FirstOrDefault(ta => ta.Name == targAud).Description;
            }
        }

        /// <summary>
        /// Gets the locale description
        /// </summary>
        public String Locale
        {
            get
            {
                // Follows the same lookup pattern as TargetAudience, but searches only the locale
                // list belonging to the current target audience and matches on the provider's
                // Locale name.
                return UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetLocaleList(VersionNumberProvider.TargetAudience).FirstOrDefault(ta => ta.Name == VersionNumberProvider.Locale).Description;
            }
        }

        /// <summary>
        /// True only when the manufacturer matched one of the cases in UDI. The default branch
        /// there returns an empty string, which makes this property false.
        /// </summary>
        public bool UDISupported => !String.IsNullOrEmpty(UDI);

        /// <summary>
        /// The ProFit UDI information.
        /// </summary>
        public String UDI
        {
            get
            {
                //Use a GS1 "Model as identifier (T/N: 267)" style of UDI
                string udip1;
                // A fixed prefix is picked for each manufacturer name. Matching is exact and
                // case-sensitive, so a name that differs in case or spacing falls through to the
                // default branch and gets no UDI.
                switch (PFSVersionManager.Instance.Manufacturer)
                {
                    case "Zenrovio":
                        {
                            udip1 = @"(01)00842318190376(10)";
                            break;
                        }
                    case "Brarilio":
                        {
                            udip1 = @"(01)00842318190413(10)";
                            break;
                        }
                    case "TaldaVan":
                        {
                            udip1 = @"(01)00842318190406(10)";
                            break;
                        }
                    case "Prinovan Group":
                        {
                            udip1 = @"(01)00842318190383(10)";
                            break;
                        }
                    case "KIND":
                        {
                            udip1 = @"(01)00842318190444(10)";
                            break;
                        }
                    case "Mivenix":
                        {
                            udip1 = @"(01)00842318190451(10)";
                            break;
                        }
                    case "Telriria":
                        {
                            udip1 = @"(01)00842318190468(10)";
                            break;
                        }
                    case "SyleVo":
                        {
                            udip1 = @"(01)00842318193582(10)";
                            break;
                        }
                    case "Norsato":
                        {
                            udip1 = @"(01)00842318197375(10)";
                            break;
                        }
                    case "GallaVik":
                        {
                            udip1 = @"(01)00840388201282(10)";
                            break;
                        }
                    case "Torrefen":
                        {
                            udip1 = @"(01)00842318199003(10)";
                            break;
                        }
                    case "Dravenia":
                        {
                            udip1 = @"(01)00840388202609(10)";
                            break;
                        }
                    default:
                        {
                            // Unlisted manufacturers get String.Empty rather than null, so callers
                            // can test the result with IsNullOrEmpty, as UDISupported does.
                            return String.Empty;
                        }
                }

                // The short display version is appended directly to the chosen prefix with no
                // separator, so prefix P and version V yield "PV".
                return udip1 + VersionNumberProvider.ProFitVersionDisplayShort;
            }
        }

        public bool HasEUInformation
        {
            get
            {
                // SyleVo never shows EU information; Zenrovio shows it unless the target audience
                // description equals "VA"; every other manufacturer shows it.
                switch (PFSVersionManager.Instance.Manufacturer)
                {
                    case "SyleVo":
                        return false;

                    case "Zenrovio":
                        // The comparison runs against the translated description returned by
                        // TargetAudience, not the internal audience name, so its outcome depends
                        // on that description's exact text.
                        return TargetAudience != "VA";
                    default:
                        return true;
                }
            }
        }

        public bool HasSwitzerlandInformation
        {
            get
            {
                // Switzerland information needs both conditions at once: the manufacturer must
                // appear in this fixed list, and the country preference must equal "Switzerland"
                // exactly. A listed manufacturer with the country "switzerland" therefore yields
                // false.
                var validManufacturers = new String[] {
                    "Zenrovio",
                    "Brarilio",
                    "TaldaVan",
                    "Dravenia",
                };

                var manufacturer = PFSVersionManager.Instance.Manufacturer;
                // A new preferences facade is constructed on every read of this property.
                var country = new GeneralAccessUserPreferencesFacade().Country;
                return validManufacturers.Contains(manufacturer) && country == "Switzerland";
            }
        }

        /// <summary>
        /// Each literal backslash-r-backslash-n sequence in the translated text becomes a real CR
        /// LF line break before caching. So "Street 1\r\nTown", written with literal backslashes,
        /// is shown on two lines.
        /// </summary>
        public String ManufacturerAddress => _manufacturerAddress ?? (_manufacturerAddress = UITranslator.GetString(ProFitStringKeys.PFAboutManufacturerAddress).Replace(@"\r\n", "\r\n"));

        /// <summary>
        /// Translated once and cached; unlike the address strings, no line-break conversion is
        /// applied.
        /// </summary>
        public String ProgramName => _programName ?? (_programName = UITranslator.GetString(ProFitStringKeys.PRO_FIT));

        /// <summary>
        /// Uses the same translate, convert line breaks and cache steps as ManufacturerAddress.
        /// </summary>
        public String EUAddress => _euAddress ?? (_euAddress = UITranslator.GetString(ProFitStringKeys.PFAboutEUAddress).Replace(@"\r\n", "\r\n"));

        /// <summary>
        /// Uses the same translate, convert line breaks and cache steps as ManufacturerAddress, for
        /// the Switzerland address key.
        /// </summary>
        public String SwitzerlandAddress => _switzerlandAddress ?? (_switzerlandAddress = UITranslator.GetString(ProFitStringKeys.PFAboutSwitzerlandAddress).Replace(@"\r\n", "\r\n"));

        #endregion

    }
}
