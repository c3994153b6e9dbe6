/*
 * Code-behind for the license agreement view; it only builds the XAML-defined content and adds no
 * logic.
 */
using ProFit.Framework.Components;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Dialogs
{
    /// <summary>
    /// Interaction logic for EndUserLicenseAgreementView.xaml
    /// </summary>
    public partial class EndUserLicenseAgreementView : UserControl
    {
		public EndUserLicenseAgreementView()
		{
            InitializeComponent();
		}
    }
}
