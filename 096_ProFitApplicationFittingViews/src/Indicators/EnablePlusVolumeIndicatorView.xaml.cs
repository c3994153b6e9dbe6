/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout when constructed,
 * with no state or logic of its own.
 */
using System.Windows.Controls;
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Interaction logic for EnablePlusVolumeIndicatorView.xaml
    /// </summary>
    public partial class EnablePlusVolumeIndicatorView : UserControl
    {
        #region Constructors

        public EnablePlusVolumeIndicatorView()
        {
            InitializeComponent();
        }

        #endregion //Constructors
    }
}
