/*
 * Shows the license page, binding its XAML to the SetupViewModel passed in, so it shares that
 * instance's state with other holders.
 */
using ProFit.Framework.Components;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ProFit.Setup
{
    /// <summary>
    /// Interaction logic for LicensePage.xaml
    /// </summary>
    public partial class LicensePage : Page
    {
        public LicensePage(ViewModel.SetupViewModel pageViewModel)
        {
            InitializeComponent();
            DataContext = pageViewModel;
        }
    }
}
