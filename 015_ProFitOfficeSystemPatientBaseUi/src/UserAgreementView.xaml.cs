/*
 * Code-behind for the user agreement view; mouse-wheel movement over the scroll viewer scrolls its
 * content directly.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public partial class UserAgreementView : UserControl
	{
		public UserAgreementView()
		{
			InitializeComponent();
		}

		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Subtracting the delta scrolls up when the wheel turns away from the user; one notch
			// with a delta of 120 moves the offset up by 120.
			ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset - e.Delta);
		}
	}
}
