/*
 * Builds a feature browser for each supported side of a fitting. Every IFeature component of that
 * side's virtual hearing aid is wrapped in a FeatureViewModel, sorted by name and handed to a
 * FittingFeaturesSideViewModel. The Left and Right properties read those side models from a pair,
 * and a LoggerViewModel is created alongside them.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Application.TechnicalToolbox.AudiologyFeatures;

namespace ProFit.Application.TechnicalToolbox
{
    public class FittingFeaturesViewModel : SideAwareViewModel
    {
        private readonly Pair<FittingFeaturesSideViewModel> _fittingFeaturesViewModels;
        private const string AllFeatures = "All Features";

        public override string Title
        {
            get { return "Fitting Features"; }
        }

        public FittingFeaturesSideViewModel RightFittingFeatures
        {
            get { return _fittingFeaturesViewModels[FittingSide.Right]; }
        }

        public FittingFeaturesSideViewModel LeftFittingFeatures
        {
            get { return _fittingFeaturesViewModels[FittingSide.Left]; }
        }

        public LoggerViewModel LoggingViewModel { get; }

        public FittingFeaturesViewModel(FittingModel fittingModel) : base(fittingModel)
        {
            _fittingFeaturesViewModels = new Pair<FittingFeaturesSideViewModel>();

            // Each side yielded by GetSingleSideIterator gets its own side model in the pair.
            foreach (var side in FittingModel.SupportedSide.GetSingleSideIterator())
            {
                // OrderBy is deferred. It is evaluated when FittingFeaturesSideViewModel copies
                // the sequence into its collection.
                var features = FittingModel.FittingInstruments[side].VirtualHearingAid
                    .GetComponentsOfType<IFeature>()
                    .Select(feature => (IFeatureViewModel)new FeatureViewModel(feature))
                    .OrderBy(featureViewModel => featureViewModel.Name);
                _fittingFeaturesViewModels[side] = new FittingFeaturesSideViewModel(features);
            }

            LoggingViewModel = new LoggerViewModel();
        }

        /// <summary>
        /// Returns at once when disposing is false. Otherwise it disposes the logger and each side
        /// model, tolerating null in each case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            LoggingViewModel?.Dispose();

            foreach (var viewModel in _fittingFeaturesViewModels)
            {
                viewModel?.Dispose();
            }
        }

        private static void ThrowException(Exception exception)
        {
            throw exception;
        }
    }
}
