/*
 * Reports the result of the self-check service of a fitting instrument as a fitting summary line,
 * keyed on the hearing aid controller rather than the virtual hearing aid. GetStatus walks a fixed
 * sequence of checks on the service and returns the first matching text: not run, baseline, failed
 * or passed. A missing service gives no text.
 */
namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    using System.Windows.Input;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Fitting.HearingAid;
    using PRINOZO.Fitting.Services.SelfCheck;
    using ProFit.Application.FittingLogicCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;
    using ProFitStringEnums;

    internal class SelfCheckStatus : IFeatureStatus<bool, IHearingAidController>
    {
        public string GetName(IHearingAidController vha)
        {
            return UITranslator.GetString(ProFitStringKeys.NM_CM_AHA_SELF_CHECK);
        }

        public ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            return parentViewModel.GetNavigationCommand(commands => commands.NavigateToPatientToolsSelfCheck);
        }

        public string GetStatus(IFittingInstrument fi)
        {
            var sc = fi.SelfDiagnosisSideManager.SelfCheckService;
            if (sc == null)
            {
                return null;
            }

            // Simulated data counts the same as no captured baseline, and this test comes before
            // any diagnostic result is examined.
            if (sc.IsDataSimulated || !sc.IsBaselineCaptured)
            {
                return UITranslator.GetString(ProFitStringKeys.NM_CM_NOT_RUN);
            }

            // At this point a baseline has been captured; no recorded attempt or a missing
            // diagnostic result still shows the baseline text.
            if (!sc.IsBaselineAttempted || sc.SelfCheckDiagnosticResult == null)
            {
                return UITranslator.GetString(ProFitStringKeys.NM_CM_BASELINE);
            }

            // The result is known to be non-null here because of the previous check.
            if (!(sc.SelfCheckDiagnosticResult.IsDiagnosticSuccessful))
            {
                return UITranslator.GetString(ProFitStringKeys.NM_CM_FAILED_STATUS);
            }

            return UITranslator.GetString(ProFitStringKeys.NM_CM_PASSED_STATUS);
        }

        public bool IsSupportedBy(IHearingAidController hac)
        {
            // The false argument is passed through unchanged; a null controller gives false.
            return hac?.IsComponentSupported<ISelfCheckService>(false) ?? false;
        }
    }
}
