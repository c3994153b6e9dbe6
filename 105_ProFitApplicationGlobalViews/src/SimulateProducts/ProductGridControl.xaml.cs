/*
 * Code-behind for the product grid. It debounces resizing: each SizeChanged event resizes
 * _containingGrid at once and records the time. A 100 ms DispatcherTimer then waits until no
 * change has arrived for more than 100 ms before passing the final dimensions to the
 * ProductGridControlViewModel. The mouse wheel pages through products, and a click on a tile
 * border opens its detail view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProFit.Application.GlobalViews.SimulateProducts
{
    /// <summary>
    /// Interaction logic for ProductGridControl.xaml
    /// </summary>
    public partial class ProductGridControl : UserControl
    {
        private DispatcherTimer _resizeTimer;
        /// <summary>
        /// Static, so every ProductGridControl instance shares this value.
        /// </summary>
        private static DateTime _lastDragTime;

        public ProductGridControl()
        {
            InitializeComponent();
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _lastDragTime = DateTime.Now;

            ResizePanels();

            // A new timer is created only when none is running. A continuous drag keeps the
            // running timer alive, and it keeps ticking until the resizing goes quiet.
            if (_resizeTimer == null || !_resizeTimer.IsEnabled)
            {
                _resizeTimer = new DispatcherTimer();
                _resizeTimer.Tick += _resizeTimer_Tick;
                _resizeTimer.Interval = TimeSpan.FromMilliseconds(100);
                _resizeTimer.Start();
            }
        }

        private void _resizeTimer_Tick(object sender, EventArgs e)
        {
            // The comparison is strictly greater than, so a change at t=0 may be seen only on a
            // later tick, for example at t=200 ms rather than t=100 ms.
            if (DateTime.Now.Subtract(_lastDragTime) > TimeSpan.FromMilliseconds(100))
            {
                _resizeTimer.Stop();

                UpdateViewModelWithDimensions();
            }
        }

        private void UpdateViewModelWithDimensions()
        {
            if (DataContext is ProductGridControlViewModel viewModel)
            {
                // The height comes from the outer grid and the width from the containing grid. The
                // int casts drop any fractional pixels.
                viewModel.GridHeight = (int)_outerGrid.ActualHeight;
                viewModel.GridWidth = (int)_containingGrid.ActualWidth;
                viewModel.OnGridSizeChanged();
            }
        }

        private void ResizePanels()
        {
            _containingGrid.Width = _outerGrid.ActualWidth;
            _containingGrid.HorizontalAlignment = HorizontalAlignment.Left;
        }

        /// <summary>
        /// A positive wheel delta, which means scrolling up, passes true.
        /// </summary>
        private void _outerGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ((ProductGridControlViewModel)DataContext).IncrementPage(e.Delta > 0);
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // The clicked border's own DataContext identifies the tile, not the grid's
            // DataContext.
            if (((FrameworkElement)sender).DataContext is ProductControlViewModel vm)
            {
                vm.NavigateToDetailView();
            }
        }
    }
}
