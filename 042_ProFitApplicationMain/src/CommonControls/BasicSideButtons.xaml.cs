/*
 * Code-behind for a side-buttons user control: the second constructor loads the XAML and then
 * binds the given fitting view model as DataContext. The parameterless one leaves DataContext to
 * be inherited from a WPF parent or set later.
 */
using System.Windows.Controls;
using ProFit.Application.FittingViews;

namespace ProFit.Application.Main.CommonControls
{
    /// <summary>
    /// Interaction logic for BasicSideButtons.xaml
    /// </summary>
    public partial class BasicSideButtons : UserControl
    {
        #region Constructors
        public BasicSideButtons()
        {
            InitializeComponent();
        }

        public BasicSideButtons(FittingViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
        #endregion
    }
}
