/*
 * Code-behind for the per-side target control; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Interaction logic for TargetSideView.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public partial class TargetSideView : UserControl
    {
        public TargetSideView()
        {
            InitializeComponent();
        }
    }
}
