/*
 * Reports for each instrument whether AutoFit has been run on its side. It reads the sides stored
 * in the AutoFit result cache and shows translated on or off text.
 */
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingSummary.Status
{
    internal class AutoFitFeatureStatus : IFeatureStatus<AutoFitState, IFittingInstrument>
    {
        /// <summary>
        /// The parameter is an instrument despite its name; the label is the same for every
        /// instrument.
        /// </summary>
        public string GetName(IFittingInstrument vha)
        {
            return UITranslator.GetString(ProFitStringKeys.AutoFit_Label);
        }

        public ICommand GetNavigationCommand(FittingSummaryViewModel parentViewModel)
        {
            return parentViewModel.ViewModelContext.NavigationServices.NavigateToAutoFit;
        }

        public string GetStatus(IFittingInstrument fi)
        {
            // The state is Run when the cached AutoFit-enabled side includes this instrument's
            // side. For example, a cache covering only the left side shows Off for the right
            // instrument.
            AutoFitState state = fi.FittingDataManager.AutoFitManager.AutoFitResultCache.AutoFitEnabledSide
                .IsSideIncluded(fi.Side)
                ? AutoFitState.Run
                : AutoFitState.NotRun;
                
            switch (state)
            {
                case AutoFitState.Run:
                    return UITranslator.GetString(ProFitStringKeys.AutoFitOn);

                default:
                    return UITranslator.GetString(ProFitStringKeys.AutoFitOff);
            }
        }

        /// <summary>
        /// Support depends on the sides AutoFit can fit, not on whether it has run.
        /// </summary>
        public bool IsSupportedBy(IFittingInstrument fi)
        {
            return fi.FittingDataManager.AutoFitManager.FittingSupportedSides.IsSideIncluded(fi.Side);
        }
    }
}
