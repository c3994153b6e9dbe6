/*
 * Menu command that opens the report-a-problem dialog at an initial step chosen by a virtual
 * property. The data provider receives country, target audience and locale from general
 * preferences, plus whether the current office system is Noah4. The dialog title then follows the
 * view model's current step through an event handler.
 */
namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using ProFitStringEnums;
    using Resources.GlobalResources;
    using OfficeSystem;
    using Framework.UnhandledExceptions.ReportAProblem;
    using Framework.Preferences.UserPreferencesLogicCore;
    using Zenrovio.Shared.Framework.MVVM;

    internal class OpenReportAProblemCommand : ButtonCommandBase
    {
        public OpenReportAProblemCommand(UIActionCategory uiActionCategory) : base(uiActionCategory) { }

        public override string Caption
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.ReportaProblem);
            }
        }

        /// <summary>
        /// Subclasses override this to start at another step. The value also chooses the dialog's
        /// first title.
        /// </summary>
        protected virtual ReportAProblemStep InitialStep => ReportAProblemStep.ProblemDetails;

        public override void Execute(object parameter)
        {
            WPFDialog dialog = new WPFDialog()
            {
                Title = GetDialogTitleForState(InitialStep),
                Content = new ReportAProblemView(),
                RecenterOnResize = true,
                ShowSystemMenu = false
            };

            GeneralTabUserPreferencesFacade generalUserPreferenceFacade = new GeneralTabUserPreferencesFacade();
            // The using block disposes the view model only after ShowDialog returns. The close
            // command passed in does nothing but close the dialog.
            using (ReportAProblemViewModel viewModel = new ReportAProblemViewModel(new ProFitReportAProblemDataProvider(
                generalUserPreferenceFacade.Country,
                generalUserPreferenceFacade.TargetAudience,
                generalUserPreferenceFacade.Locale,
                OfficeSystemManager.CurrentRoot.OfficeSystemName == OfficeSystemName.Noah4), new DelegateCommand(_ => dialog.Close()),
                InitialStep))
            {
                // Keeps the title in step as the view model moves between steps. For example,
                // reaching SubmissionContactDetails switches the title to ProblemSubmissions.
                viewModel.CurrentStepChanged += (s, e) =>
                {
                    dialog.Title = GetDialogTitleForState(viewModel.CurrentStep.Step);
                };
                dialog.DataContext = viewModel;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Only SubmissionContactDetails has its own title; every other step maps to
        /// ReportaProblem.
        /// </summary>
        private string GetDialogTitleForState(ReportAProblemStep state)
        {
            if (state == ReportAProblemStep.SubmissionContactDetails)
            {
                return UITranslator.GetString(ProFitStringKeys.ProblemSubmissions);
            }
            return UITranslator.GetString(ProFitStringKeys.ReportaProblem);
        }
    }
}
