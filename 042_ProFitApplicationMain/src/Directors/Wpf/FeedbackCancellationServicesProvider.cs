/*
 * Declares two MEF exports of IFeedbackCancellationServicesProvider. Both read the active feedback
 * intercept manager from the controller's fitting data manager. They differ only in FeatureName:
 * the first returns the winning translated synonym for the feedback canceller, and the second
 * returns an empty string.
 */
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingSummary;
using ProFit.Application.MVC;
using ProFit.Framework.Utils;

namespace ProFit.Application.Main.Directors.Wpf
{
    [Export(typeof(IFeedbackCancellationServicesProvider))]
    class FeedbackCancellationServicesProvider : IFeedbackCancellationServicesProvider
    {
        private readonly ProFitFittingController _controller;

        [ImportingConstructor]
        public FeedbackCancellationServicesProvider(ProFitFittingController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// This resolves through the controller on every access, so a replaced model or data
        /// manager is picked up without re-creating the provider.
        /// </summary>
        FittingDataManager FittingDataManager => _controller.Model.FittingDataManager;
        public IFeatureCommandExecutor FeedbackCancellationCommandExecutor => FittingDataManager.ActiveFeedbackInterceptManager;
        public string FeatureName => FittingDataManager.GetWinningTranslatedSynonym(Synonyms.FeedbackCanceller);
    }

    [Export(typeof(IFeedbackCancellationServicesProvider))]
    class NGFeedbackCancellationServicesProvider : IFeedbackCancellationServicesProvider
    {
        private readonly ProFitFittingController _controller;

        [ImportingConstructor]
        public NGFeedbackCancellationServicesProvider(ProFitFittingController controller)
        {
            _controller = controller;
        }

        FittingDataManager FittingDataManager => _controller.Model.FittingDataManager;
        public IFeatureCommandExecutor FeedbackCancellationCommandExecutor => FittingDataManager.ActiveFeedbackInterceptManager;
        /// <summary>
        /// Unlike the other provider, this one gives no translated name for the feature.
        /// </summary>
        public string FeatureName => string.Empty;
    }
}
