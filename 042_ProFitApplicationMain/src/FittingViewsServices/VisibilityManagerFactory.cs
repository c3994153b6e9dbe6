/*
 * Creates response, target and audiogram curve visibility managers for one side. Each method hands
 * the update client to that side's graphing data from the fitting controller, always passing false
 * as the second argument. The controller arrives through a MEF property import, so it must be set
 * before any factory method runs.
 */
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;

namespace ProFit.Application.Main.FittingViewsServices
{
    [Export(typeof(IVisibilityManagerFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisibilityManagerFactory : IVisibilityManagerFactory
    {
        /// <summary>
        /// Filled by the MEF container after construction; until then it holds its default of null.
        /// </summary>
        [Import]
        public ProFitFittingController FittingController { get; set; }

        public IResponseCurvesVisibilityManager CreateResponseCurveVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, FittingSide side)
        {
            return FittingController.GetGraphingDataForSide(side).CreateResponseCurvesVisibilityManager(updatesClient, false);
        }

        public ITargetCurvesVisibilityManager CreateTargetCurveVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient, FittingSide side)
        {
            return FittingController.GetGraphingDataForSide(side).CreateTargetCurvesVisibilityManager(updatesClient, false);
        }

        public IVisibilityManager CreateAudiogramCurveVisibilityManager(IAudiogramCurvesVisibilityUpdatesClient updatesClient, FittingSide side)
        {
            return FittingController.GetGraphingDataForSide(side).CreateAudiogramCurveVisibilityManager(updatesClient, false);
        }
    }
}
