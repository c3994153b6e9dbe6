/*
 * Code-behind that routes left-clicks on a product tile to its ProductControlViewModel. A click on
 * the favorites element toggles IsFavorite, and the view model's setter stores the change. A click
 * on the tile's grid opens the product's detail view.
 */
using ProFit.Application.MVC;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    /// <summary>
    /// Interaction logic for ProductControl.xaml
    /// </summary>
    public partial class ProductControl : UserControl
    {
        public ProductControl()
        {
            InitializeComponent();
        }

        private void favorites_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This cast assumes the DataContext is a ProductControlViewModel.
            var viewModel = (ProductControlViewModel)this.DataContext;
            viewModel.IsFavorite = !viewModel.IsFavorite;

        }

        private void favorites_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling further up the element tree, so
            // handlers on ancestor elements are skipped for this press.
            e.Handled = true;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // The pattern check lets clicks pass harmlessly when the DataContext is some other
            // object.
            if (DataContext is ProductControlViewModel vm)
            {
                vm.NavigateToDetailView();
            }
        }
    }
}
