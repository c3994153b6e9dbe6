/*
 * Feature status contract: the support check and the name come from a container, the status text
 * comes from a fitting instrument, and the summary supplies a navigation command. The one-argument
 * form fixes the container to a virtual hearing aid.
 */
using System.Windows.Input;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal interface IFeatureStatus<T, in TComponentContainer>
    {
        bool IsSupportedBy(TComponentContainer vha);
        string GetName(TComponentContainer vha);
        string GetStatus(IFittingInstrument fi);
        ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel);
    }

    internal interface IFeatureStatus<T> : IFeatureStatus<T, IVirtualHearingAid>
    {
    }
}
