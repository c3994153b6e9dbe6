/*
 * Code-behind for the name conflict dialog. The constructor takes the view model and sets it as
 * DataContext after InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for UserNameConflictDialog.xaml
    /// </summary>
    public partial class UserNameConflictDialog : UserControl
    {
        public UserNameConflictDialog(UserNameConflictDialogViewModel model)
        {
            InitializeComponent();

            DataContext = model;
        }
    }
}
