namespace ProFit.Application.Main.FittingViewsServices
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using ProFit.Application.FittingViews;
    using ProFit.Application.FittingViews.FittingGraphs;
    using ProFit.Framework.Components;
    using PRINOZO.Common.ComponentFramework.Data;

    /// <summary>
    /// Non-shared, so each importer gets its own factory and its own cache of report graphing data
    /// per side.
    /// </summary>
    [Export(typeof(IVisibilityManagerFactory))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FittingReportVisibilityManagerFactory : IVisibilityManagerFactory
    {
        /// <summary>
        /// One ReportGraphingData per side, created lazily on first request and reused by all three
        /// visibility managers for that side.
        /// </summary>
        Dictionary<FittingSide, ReportGraphingData> GraphingData = new Dictionary<FittingSide, ReportGraphingData>();

        [Import]
        public ProFitFittingController FittingController { get; set; }

        #region IVisibilityManagerFactory Members

        /// <summary>
        /// Builds the graphing data for the side on first use, forced to Side.Both, then hands out
        /// a response-curve manager bound to it.
        /// </summary>
        public IResponseCurvesVisibilityManager CreateResponseCurveVisibilityManager(IResponseCurvesVisibilityUpdatesClient updatesClient, FittingSide side)
        {
            //Reports cannot be viewed monaural.  Direct call to set up side context since never in fitting and made it there by being 
            //loaded from memory.
            if(!GraphingData.ContainsKey(side))
                GraphingData.Add(side, new ReportGraphingData(FittingController, side.ForceMonaural(Side.Both)));

            // The second argument is true for all three managers this factory creates.
            return GraphingData[side].CreateResponseCurvesVisibilityManager(updatesClient, true);
        }

        /// <summary>
        /// Shares the cached graphing data with the response and audiogram managers for the same
        /// side.
        /// </summary>
        public ITargetCurvesVisibilityManager CreateTargetCurveVisibilityManager(ITargetCurvesVisibilityUpdatesClient updatesClient, FittingSide side)
        {
            //Reports cannot be viewed monaural.  Direct call to set up side context since never in fitting and made it there by being 
            //loaded from memory.
            if (!GraphingData.ContainsKey(side))
                GraphingData.Add(side, new ReportGraphingData(FittingController, side.ForceMonaural(Side.Both)));

            return GraphingData[side].CreateTargetCurvesVisibilityManager(updatesClient, true);
        }

        /// <summary>
        /// Same lazy creation as the other two methods, so whichever method runs first for a side
        /// builds its entry.
        /// </summary>
        public IVisibilityManager CreateAudiogramCurveVisibilityManager(IAudiogramCurvesVisibilityUpdatesClient updatesClient, FittingSide side)
        {
            //Reports cannot be viewed monaural.  Direct call to set up side context since never in fitting and made it there by being 
            //loaded from memory.
            if (!GraphingData.ContainsKey(side))
                GraphingData.Add(side, new ReportGraphingData(FittingController, side.ForceMonaural(Side.Both)));

            return GraphingData[side].CreateAudiogramCurveVisibilityManager(updatesClient, true);
        }

        #endregion

    }
}
