/*
 * Code-behind for the targets control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for TargetView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class TargetView : UserControl
    {
        public TargetView()
        {
            InitializeComponent();
        }
    }
}
