/*
 * Code-behind for the receiver programming view; it only loads the XAML-defined content.
 */
using System.Windows.Controls;


namespace ProFit.Application.GlobalViews.Dialogs
{
    public partial class ProgramReceiverView : UserControl
    {
        #region Construction
        public ProgramReceiverView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
