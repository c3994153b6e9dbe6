/*
 * Builds the rows of requirement results shown before installing. Each row is a RequirementItem
 * whose check runs as it is added and whose content is a translated TextBlock. The constructor
 * adds rows in a fixed order: office system, Noah4 version (only when Noah4 is installed),
 * PatientBase version (only when a manufacturer supports PatientBase), operating system, program
 * version and administrator rights. A forced run leaves the list empty. The not-met content for
 * the first three rows mixes translated text with hyperlinks, which open through the shell when
 * clicked. The checks match those combined in ProgramInstallRequirements.Met.
 */
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Model;
using ProFit.Setup.Translation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace ProFit.Setup.ViewModel
{
    public class RequirementsList : INotifyPropertyChanged
    {
        /// <summary>
        /// It is set in the constructor before any row is built, because
        /// CreateOfficeSystemRequirementNotMetContent reads it to decide on the second link.
        /// </summary>
        private readonly bool _isPatientBaseSupported;

        /// <summary>
        /// Order is: lead-in text, the first link, then, if PatientBase is supported, middle text
        /// and a second link, and finally closing text. The spaces between pieces are added here in
        /// code, not in the translated strings.
        /// </summary>
        private object CreateOfficeSystemRequirementNotMetContent()
        {
            var textBlock = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap
            };

            textBlock.Inlines.Add(new Run(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetLineOne) + " "));

            var hyperlink = new Hyperlink(new Run(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetLink1)))
            {
                NavigateUri = new Uri("https://www.himsa.com/"),
                ToolTip = new ToolTip { Content = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetLink1ToolTipText), Style = null }
            };

            // A Hyperlink outside a navigation host does not navigate by itself, so every link
            // sends RequestNavigate to the shared handler.
            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            textBlock.Inlines.Add(hyperlink);

            // The second link and its text appear only when a manufacturer supports PatientBase,
            // because only then does PatientBase also meet the office-system requirement.
            if (_isPatientBaseSupported)
            {
                textBlock.Inlines.Add(new Run(" " + InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetMiddleText) + " "));

                var hyperlink2 = new Hyperlink(new Run(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetLink2)))
                {
                    NavigateUri = new Uri("https://patientbase.example/"),
                    ToolTip = new ToolTip { Content = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetLink2ToolTipText), Style = null }
                };

                hyperlink2.RequestNavigate += Hyperlink_RequestNavigate;
                textBlock.Inlines.Add(hyperlink2);
            }

            textBlock.Inlines.Add(new Run(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemErrorRequirementsNotMetLineLast)));

            return textBlock;
        }

        /// <summary>
        /// Not-met text for an outdated Noah4: the message, a link, and then the installed version
        /// placed into a translated template.
        /// </summary>
        private object CreateNoah4VersionRequirementNotMetContent()
        {
            var textBlock = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap
            };

            var part1 = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Noah4ErrorRequirementsNotMet) + " ";
            textBlock.Inlines.Add(new Run(part1));

            var hyperlink = new Hyperlink(new Run(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Noah4ErrorRequirementsNotMetLink)))
            {
                NavigateUri = new Uri("https://www.himsa.com/"),
                ToolTip = new ToolTip { 
                    Content = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Noah4ErrorRequirementsNotMetLinkToolTipText), 
                    Style = null 
                }
            };

            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            textBlock.Inlines.Add(hyperlink);

            // GetInstalledNoahVersion returns empty when the office-system check failed, and the
            // template then shows no version.
            var part3 = " " + string.Format(
                CultureInfo.CurrentCulture,
                InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Noah4InstalledVersionFormat),
                ProgramInstallRequirements.GetInstalledNoahVersion());
            textBlock.Inlines.Add(new Run(part3));

            return textBlock;
        }

        /// <summary>
        /// Not-met text for an outdated PatientBase: the message, a link, and then a template
        /// filled with the minimum and installed versions.
        /// </summary>
        private object CreatePatientBaseVersionRequirementNotMetContent()
        {
            var textBlock = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap
            };

            var part1 = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Noah4ErrorRequirementsNotMet) + " ";
            textBlock.Inlines.Add(new Run(part1));

            var hyperlink = new Hyperlink(new Run(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.PatientBaseErrorRequirementsNotMetLink)))
            {
                NavigateUri = new Uri("https://patientbase.example/"),
                ToolTip = new ToolTip
                {
                    Content = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.PatientBaseErrorRequirementsNotMetLinkToolTipText),
                    Style = null
                }
            };

            hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            textBlock.Inlines.Add(hyperlink);

            // The minimum version is argument 0 and the installed version argument 1; a null
            // installed version formats as empty text.
            var part3 = " " + string.Format(
                CultureInfo.CurrentCulture,
                InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.PatientBaseInstalledVersionFormat),
                OfficeSystem.MinPatientBaseVersion,
                OfficeSystem.PatientBaseInstalledVersion);
            textBlock.Inlines.Add(new Run(part3));

            return textBlock;
        }

        /// <summary>
        /// Opens the link's absolute URI with shell execution so the system's default handler opens
        /// it. Setting Handled stops the event from routing further.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
            e.Handled = true;
        }

        /// <summary>
        /// Backing list for RequirementsDataList; in this class, rows are added only in the
        /// constructor.
        /// </summary>
        private List<RequirementItem> requirementsDataList_ = new();
        /// <summary>
        /// Its methods are passed below as the check delegates, each run once when its
        /// RequirementItem is built.
        /// </summary>
        private AllProgramInstallRequirements allProgramRequirements = new();

        public RequirementsList()
        {
            // Reads the same manufacturer data that OfficeSystem uses for
            // IsPatientBaseSupportedByManufacturers.
            var manufacturersData = new ManufacturersData();
            _isPatientBaseSupported = manufacturersData.DoAnyManufacturersHavePatientBaseSupport;

            // As in ProgramInstallRequirements.Met, a forced run skips all checks, so no rows are
            // added.
            if (!ProgramArgumentMode.Instance.IsForced)
            {
                // The not-met content is built even when the check passes, because RequirementItem
                // takes both contents up front.
                RequirementsDataList.Add(
                    new RequirementItem(
                        allProgramRequirements.OfficeSystemRequirement,
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OfficeSystemRequirementsMetText),
                            TextWrapping = TextWrapping.Wrap
                        },
                        CreateOfficeSystemRequirementNotMetContent()
                    )
                );

                // This row is left out when Noah4 is absent, since Noah4VersionRequirement then
                // always passes.
                if (ProgramInstallRequirements.IsNoah4Installed())
                {
                    RequirementsDataList.Add(
                        new RequirementItem(
                            allProgramRequirements.Noah4VersionRequirement,
                            new TextBlock()
                            {
                                Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Noah4RequirementsMetText),
                                TextWrapping = TextWrapping.Wrap
                            },
                            CreateNoah4VersionRequirementNotMetContent()
                        )
                    );
                }

                // This row depends on manufacturer support, not on whether PatientBase is
                // installed. If PatientBase is not installed, the check still passes, because
                // PatientBaseNeedsUpdate returns false.
                if (_isPatientBaseSupported)
                {
                    RequirementsDataList.Add(
                        new RequirementItem(
                            allProgramRequirements.PatientBaseVersionRequirement,
                            new TextBlock()
                            {
                                Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.PatientBaseRequirementsMetText),
                                TextWrapping = TextWrapping.Wrap
                            },
                            CreatePatientBaseVersionRequirementNotMetContent()
                        )
                    );
                }

                // Running OperatingSystemRequirement also stores the service-pack number in
                // ProgramArgumentMode.
                RequirementsDataList.Add(
                    new RequirementItem(
                        allProgramRequirements.OperatingSystemRequirement,
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OperatingSystemRequirementsMetText),
                            TextWrapping = TextWrapping.Wrap
                        },
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.OperatingSystemErrorRequirementsLine1),
                            TextWrapping = TextWrapping.Wrap
                        }
                    )
                );

                // Fails only when the version being installed is older than the previous one.
                RequirementsDataList.Add(
                    new RequirementItem(
                        allProgramRequirements.VersionRequirement,
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.VersionRequirementsMetText),
                            TextWrapping = TextWrapping.Wrap
                        },
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.VersionRequirementsErrorLine1),
                            TextWrapping = TextWrapping.Wrap
                        }
                    )
                );
                // The admin row reads the flag ProgramArgumentMode already holds instead of
                // checking rights itself.
                RequirementsDataList.Add(
                    new RequirementItem(
                        () =>
                        {
                            return ProgramArgumentMode.Instance.IsAdmin;
                        },
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.AdminRequirementsMetText),
                            TextWrapping = TextWrapping.Wrap
                        },
                        new TextBlock()
                        {
                            Text = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.AdminRequirementsErrorLine1),
                            TextWrapping = TextWrapping.Wrap
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy.
        /// </summary>
        public List<RequirementItem> RequirementsDataList
        {
            get { return requirementsDataList_; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
    }
}
