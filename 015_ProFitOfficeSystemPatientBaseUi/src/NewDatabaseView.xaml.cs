/*
 * Code-behind for the new-database form: it puts focus in the name box once the control has
 * loaded, and makes Enter or Return in a text box move focus to the next element in tab order.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public partial class NewDatabaseView : UserControl
	{
		public NewDatabaseView()
		{
			InitializeComponent();
			Loaded += NewDatabaseView_Loaded;
		}

		private void NewDatabaseView_Loaded(object sender, RoutedEventArgs e)
		{
			TextBox_DatabaseName.Focus();
		}
		
		private  void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				UIElement elementWithFocus = sender as UIElement;
				if (elementWithFocus != null)
				{
					// MoveFocus with Next walks the tab order from the sender, so pressing Enter
					// in a text box acts like pressing Tab.
					elementWithFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    elementWithFocus.Focus();
				}
			}
		}
	}
}
