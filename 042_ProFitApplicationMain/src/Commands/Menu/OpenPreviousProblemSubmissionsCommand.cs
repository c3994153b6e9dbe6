/*
 * Variant of the report-a-problem command that reuses its dialog flow but starts at the
 * SubmissionContactDetails step. Starting there makes the base class title the dialog
 * ProblemSubmissions instead of ReportaProblem.
 */
using ProFit.Framework.UnhandledExceptions.ReportAProblem;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    using Framework.Components;
    using Resources.GlobalResources;

    internal class OpenPreviousProblemSubmissionsCommand : OpenReportAProblemCommand
    {        
        public OpenPreviousProblemSubmissionsCommand(UIActionCategory uiActionCategory) : base(uiActionCategory) {}

        protected override ReportAProblemStep InitialStep => ReportAProblemStep.SubmissionContactDetails;

        public override string Caption
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.PreviousProblemSubmissions);
            }
        }
    }
}
