/*
 * Code-behind for the dialog's WPF user control; it only loads the XAML layout.
 */
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Controls;

namespace ProFit.Framework.UnhandledExceptions
{
    public partial class ReportAProblemView : UserControl
    {
        public ReportAProblemView()
        {
            InitializeComponent();
        }
    }
}
