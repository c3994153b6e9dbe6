/*
 * Code-behind for the additional configuration panel's XAML, which only loads its markup through
 * InitializeComponent.
 */
using ProFit.Controls.General.WPF;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UserControls.AdditionalConfigurationSection
{
    public partial class AdditionalConfigurationPanel : UserControl
    {
        #region Constructors
        public AdditionalConfigurationPanel()
        {
            InitializeComponent();
        }
        #endregion
    }
}
