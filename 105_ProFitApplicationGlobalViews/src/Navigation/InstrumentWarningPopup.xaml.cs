/*
 * Code-behind for a user control that only loads its XAML-defined content in the constructor and
 * adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Navigation
{
    /// <summary>
    /// Interaction logic for InstrumentWarningPopup.xaml
    /// </summary>
    public partial class InstrumentWarningPopup : UserControl

    {
        #region Constructor

        public InstrumentWarningPopup()
        {
            InitializeComponent();
        }
    }

       #endregion
}
