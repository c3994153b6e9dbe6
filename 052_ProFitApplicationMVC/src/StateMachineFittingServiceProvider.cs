/*
 * Asks for a manual context refresh when committing changes only while the top-most view reports
 * it is of the TinnitusFittingWizard type. With no top-most view, the answer is false.
 */
using ProFit.Framework.Communications;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.MVC
{
    public class StateMachineFittingServiceProvider : IStateMachineFittingServices
    {
        public bool ManualRefreshContextWhenCommittingChanges => _manualRefreshViewTypes.Any(vt => AppController.Instance.TopMostView?.IsViewType(vt) ?? false);

        private readonly IList<FittingViewType> _manualRefreshViewTypes = new[]
        {
            FittingViewType.TinnitusFittingWizard
        };
    }
}
