/*
 * Code-behind for the environment selection view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Cloud.DatabaseEnvironmentSelection
{
    public partial class CloudDatabaseEnvironmentSelectionView : UserControl
    {
        public CloudDatabaseEnvironmentSelectionView()
        {
            InitializeComponent();
        }
    }
}
