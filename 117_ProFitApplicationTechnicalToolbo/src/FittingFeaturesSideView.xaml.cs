/*
 * Code-behind that filters the feature tree by the text in the feature filter box, leaving each
 * match decision to IFeatureViewModel.IsMatch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ProFit.Application.TechnicalToolbox.AudiologyFeatures;

namespace ProFit.Application.TechnicalToolbox
{
    public partial class FittingFeaturesSideView : UserControl
    {
        public FittingFeaturesSideView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (fittingFeaturesTreeView.ItemsSource is not null)
            {
                // The filter is set on the default view of the root collection, so it applies to
                // top-level nodes. It stays unset if ItemsSource is null at load.
                CollectionViewSource.GetDefaultView(fittingFeaturesTreeView.ItemsSource).Filter = UserFilter;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(fittingFeaturesTreeView.ItemsSource).Refresh();
        }

        /// <summary>
        /// Empty or whitespace-only text accepts every item; otherwise the untrimmed text is passed
        /// to IsMatch.
        /// </summary>
        private bool  UserFilter(object item)
        {
            var featureViewModel = item as IFeatureViewModel;
            var filter = featureFilter.Text;

            //features filter
            return
                string.IsNullOrEmpty(filter.Trim()) ||
                featureViewModel.IsMatch(filter);
        }
    }
}
