/*
 * Holds one side's feature view models plus a fixed list of scope labels. On disposal it disposes
 * whichever features are disposable and empties the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ProFit.Application.TechnicalToolbox.AudiologyFeatures;

namespace ProFit.Application.TechnicalToolbox
{
    public class FittingFeaturesSideViewModel : ViewModelBase
    {
        public ObservableCollection<IFeatureViewModel> FilteredFittingFeatures { get; }

        private string _selectedFittingFeatureScope;
        public string SelectedFittingFeatureScope
        {
            get { return _selectedFittingFeatureScope; }
            set { SetProperty(ref _selectedFittingFeatureScope, value); }
        }

        /// <summary>
        /// Four fixed labels; the constructor selects the first one, "All Features".
        /// </summary>
        public ObservableCollection<string> FittingFeatureScopes { get; } = new(new[]
            { "All Features", "Instrument", "Memory", "Channel"});

        public FittingFeaturesSideViewModel(IEnumerable<IFeatureViewModel> fittingFeatures)
        {
            // Copies the sequence into the collection, so a deferred query, such as the sorted one
            // built by FittingFeaturesViewModel, is evaluated here once.
            FilteredFittingFeatures = new ObservableCollection<IFeatureViewModel>(fittingFeatures);
            SelectedFittingFeatureScope = FittingFeatureScopes.First();
        }

        protected override void Dispose(bool disposing)
        {
            // Only items implementing IDisposable are disposed; the collection is emptied
            // afterwards.
            foreach (var featureViewModel in FilteredFittingFeatures)
            {
                if (featureViewModel is IDisposable disposableFeatureVM)
                {
                    disposableFeatureVM.Dispose();
                }
            }
            FilteredFittingFeatures.Clear();
        }
    }
}
