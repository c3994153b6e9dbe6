/*
 * Shows the installation progress page, binding its XAML to the ProgressPageViewModel the caller
 * passes in.
 */
using ProFit.Framework.Components;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Setup
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Page
    {
        public ProgressPage(ViewModel.ProgressPageViewModel progressPageViewModel)
        {
            InitializeComponent();
            DataContext = progressPageViewModel;
        }
    }
}
