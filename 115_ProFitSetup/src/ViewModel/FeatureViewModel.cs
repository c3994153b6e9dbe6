/*
 * Backs the feature-selection page of the setup: it settles the install folder, gathers
 * operating-system warnings, builds the tree of selectable features from the setup XML, and
 * assembles the long system-requirements text. The constructor reads a previous install folder
 * from the 64-bit LocalMachine registry and falls back to AppSettings' default folder. FeatureList
 * turns the XML into FeatureItemViewModel nodes once, on first access, and the list and visibility
 * properties are derived from that cached tree. Setting InstallLocation forwards the path to the
 * shared Applications object, which the feature items also call back into when their checked state
 * changes.
 */
using Microsoft.Win32;
using RegistryKey = Microsoft.Win32.RegistryKey;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Translation;
using ProFit.Setup.Model;
using ProFitStringEnums;

namespace ProFit.Setup.ViewModel
{
    public class FeatureViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Setup XML whose root's Feature children form the feature tree; the items store their
        /// checked state back into these same elements.
        /// </summary>
        private readonly XDocument _xDoc;
        /// <summary>
        /// Starts from the registry or the default; the constructor assigns this field directly, so
        /// _app only learns the path through the InstallLocation setter.
        /// </summary>
        private string _installLocation;
        private readonly Applications _app;
        /// <summary>
        /// Built lazily by FeatureList; null until the first read.
        /// </summary>
        private List<FeatureItemViewModel> _list = null;

        public SetupViewModel SetupViewModel { get; set; }
        /// <summary>
        /// Filled only in the constructor and never cleared; the checks there add at most two
        /// messages.
        /// </summary>
        private readonly List<string> _warningMessages = new List<string>();

        public FeatureViewModel(XDocument xDoc, Applications app, SetupViewModel svm)
        {
            SetupViewModel = svm;
            const string INST_DIR = "InstallDir";
            _xDoc = xDoc;
            _app = app;
            // Fallback used whenever the registry gives no usable path.
            string defaultInstallDirectory = AppSettings.GetDefaultInstallationDirectory();

            try
            {
                // The 64-bit view is forced so the lookup reads the same registry view whether the
                // process runs as 32-bit or 64-bit.
                using (RegistryKey lmkey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey key = lmkey.OpenSubKey("SOFTWARE\\Zenrovio\\ProFit"))
                    {
                        // A missing key or value becomes an empty string, which the whitespace
                        // check below replaces with the default. A stored path containing the
                        // 32-bit Program Files folder, compared ignoring case, is also swapped for
                        // the default folder.
                        var installLocation = (key != null) ? (key.GetValue(INST_DIR) ?? string.Empty).ToString() : string.Empty;
                        // check for valid location and use it
                        _installLocation = installLocation.Contains(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.OrdinalIgnoreCase)
                                             ? defaultInstallDirectory : installLocation;
                    }
                }
            }
            catch
            {
                // Any exception while opening or reading the registry, such as denied access,
                // leaves the default folder in place.
                _installLocation = defaultInstallDirectory;
            }
            // Catches the empty string from a missing key or value, and any whitespace-only value.
            if (string.IsNullOrWhiteSpace(_installLocation))
            {
                _installLocation = defaultInstallDirectory;
            }

            // At most one operating-system message: the supported-OS warning takes the place of
            // the Windows 11 warning rather than adding to it.
            if(ProgramInstallRequirements.OSWarningNeeded())
            {
                _warningMessages.Add(InstallerTranslator.GetString(ProFitInstallerStringKeys.Warning_Supported_OS));
            }
            else if (!ProgramInstallRequirements.IsWindows11OrLater())
            {
                _warningMessages.Add(InstallerTranslator.GetString(ProFitInstallerStringKeys.Warning_Requirements_W11));
            }

            // Checked independently of the branch above, so a 32-bit system can get this message
            // alongside one of the operating-system warnings.
            if (!Environment.Is64BitOperatingSystem)
            {
                _warningMessages.Add(InstallerTranslator.GetString(ProFitInstallerStringKeys.Warning_Requirements_64BitOS));
            }
        }

        /// <summary>
        /// True when the constructor added at least one warning.
        /// </summary>
        public bool HasWarnings => _warningMessages.Any();

        public IEnumerable<string> WarningMessages => _warningMessages;

        /// <summary>
        /// The setter notifies InstallLocationDisplayed rather than InstallLocation, since that is
        /// the form shown to the user; the value is also pushed to _app.
        /// </summary>
        public string InstallLocation
        {
            get { return _installLocation; }
            set
            {
                _installLocation = value;
                _app.InstallLocation = _installLocation;
                OnPropertyChanged("InstallLocationDisplayed");
            }
        }

        public string InstallLocationDisplayed
        {
            get
            {
                // For these two manufacturer names only, choosing the default folder shows a
                // translated title instead of the path.
                if (SetupViewModel.Manufacturer.Name.Equals("SyleVo", StringComparison.Ordinal) || SetupViewModel.Manufacturer.Name.Equals("GallaVik", StringComparison.Ordinal))
                {
                    // Both paths lose trailing backslashes and are normalized with GetFullPath,
                    // then compared ignoring case, so C:\Apps\X\ matches c:\apps\x.
                    if(string.Equals(Path.GetFullPath(InstallLocation.TrimEnd('\\')), Path.GetFullPath(AppSettings.GetDefaultInstallationDirectory().TrimEnd('\\')), StringComparison.OrdinalIgnoreCase))
                        return InstallerTranslator.GetString(ProFitInstallerStringKeys.ME_Version_Title);
                }

                return InstallLocation;
            }
        }

        /// <summary>
        /// Returns a new list on each read with the top-level items that are not Collapsed;
        /// children are reached through each item's own FeatureList.
        /// </summary>
        public List<FeatureItemViewModel> DisplayFeatureList
        {
            get
            {
                var fList = FeatureList;
                var displayFeatureList = new List<FeatureItemViewModel>();

                foreach (var item in fList)
                {
                    if (!item.IsVisible.Equals("Collapsed", StringComparison.InvariantCultureIgnoreCase))
                    {
                        displayFeatureList.Add(item);
                    }
                }

                return displayFeatureList;
            }
        }

        /// <summary>
        /// Built once and cached, so later reads return the same item objects; the items still
        /// write their checked state into the same XML elements.
        /// </summary>
        public List<FeatureItemViewModel> FeatureList
        {
            get
            {
                if (_list == null)
                {
                    _list = new List<FeatureItemViewModel>();

                    BuildList(_xDoc.Root, _list, null);
                }

                return _list;
            }
        }

        /// <summary>
        /// Returns Hidden, not Collapsed, when no top-level item is visible; only top-level items
        /// are examined, and the comparison is an ordinal Equals.
        /// </summary>
        public string OptionalListVisible
        {
            get
            {
                // "Visible" or "Hidden"
                if (FeatureList.Any(x => x.IsVisible.Equals("Visible")))
                {
                    return "Visible";
                }
                else
                {
                    return "Hidden";
                }

            }
        }

        /// <summary>
        /// Rebuilt from the translator on each read, so it follows the current language. Lines are
        /// joined with \n, and a doubled \n leaves a blank line between sections.
        /// </summary>
        public string SystemRequirements
        {
            get
            {
                // Two sections are built back to back, each starting with the options-window
                // title, a prerequisite list and the required-component list, then voice,
                // language, optional, program-component and utility entries; the second adds extra
                // prerequisite, online-help and template-tool lines.
                return
                      InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_Title)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_Title)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_PreinstalledMicrosoftComponents)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_DotNETFramework)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_RequiredProFitComponents)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitInstaller)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFit)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitHIQ)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_RequiredProFitComponents_Message)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VerioSupport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VerioMessage)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoiceSupport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoiceMessage)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoicePrompt_English)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoicePrompt_Spanish)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_LanguageSupport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_LanguageMessage)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Language)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Optional)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Fit25)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProgramComponents)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitAcousticXML)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitEditors)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitEHRExport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitHIQSDKSourceCode)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitHTMLExport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitPrematurityCalculator)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Utilities)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_DatabaseManager)
                    + "\n"
                    + GetStringIfSupported(SetupViewModel.Manufacturer?.HasPatientBaseSupport ?? true, "Inspire_Setup_OptionsWindow_SystemRequirements_PatientBase")
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_TestBox)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_DataSeedingUtility)
                    + "\n"
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_Title)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_PreinstalledAdobe)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_AdobeAcrobatDC2022)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_Title)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_PreinstalledMicrosoftComponents)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_SQLServer)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VCRedist)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_RequiredProFitComponents)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitInstaller)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFit)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitVersion)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitHIQ)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_RequiredProFitComponents_Message)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineHelp)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Inspectors)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineGuide)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineVideos)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineCourse)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineLessons)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineSettings)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_TemplateTools)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitDESetup)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitWebApp)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoiceSupport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoiceMessage)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_VoicePrompt_English)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_32Bit64BitOption)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_LanguageSupport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_LanguageMessage)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Language)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Optional)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Fit25)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProgramComponents)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitAcousticXML)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitEditors)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitEHRExport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitHIQSDKSourceCode)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitHTMLExport)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_ProFitPrematurityCalculator)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_OnlineTutorials)
                    + "\n"
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_Utilities)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_DatabaseManager)
                    + "\n"
                    + GetStringIfSupported(SetupViewModel.Manufacturer?.HasPatientBaseSupport ?? true, "Inspire_Setup_OptionsWindow_SystemRequirements_PatientBase")
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_InspireEMRAndHiPatientBase)
                    + "\n"
                    + InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_OptionsWindow_SystemRequirements_InstallMovedMsg)
                    + "\n";
            }
        }

        /// <summary>
        /// Adds its own newline, so at the call sites the following \n leaves one blank line either
        /// way: after the patient-base line, or in its place when unsupported. A null Manufacturer
        /// counts as supported through ?? true.
        /// </summary>
        private string GetStringIfSupported(bool isSupported, string stringKey)
        {
            return !isSupported ? string.Empty : InstallerTranslator.GetString(stringKey) + "\n";
        }

        /// <summary>
        /// Walks the XML depth-first, creating one FeatureItemViewModel per candidate Feature
        /// element and nesting children under their parent item.
        /// </summary>
        private void BuildList(XElement element, List<FeatureItemViewModel> list, FeatureItemViewModel parentFivm)
        {
            foreach (var item in element.Elements("Feature"))
            {
                // Elements without InstallCandidate=true are skipped together with their whole
                // subtree, since the recursion only enters candidates.
                if (GetBoolAttribute(item, "InstallCandidate"))
                {
                    // custom fivm
                    var fivm = new FeatureItemViewModel(item, parentFivm, _app);
                    // The item is added only after its constructor, and so Init, has run; at that
                    // point it is not yet in its parent's list and has no children, so Init's
                    // downward cascade reaches nothing.
                    list.Add(fivm);

                    // Children go into the new item's own FeatureList, which its IsChecked cascade
                    // and CheckCheck then walk.
                    BuildList(item, fivm.FeatureList, fivm);                    
                }
            }
        }

        /// <summary>
        /// Same rule as the item's own helper: true only for an existing attribute equal to "true"
        /// ignoring case.
        /// </summary>
        private static bool GetBoolAttribute(XElement element, string attributeName)
        {
            return element.Attribute(attributeName) != null && element.Attribute(attributeName).Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
