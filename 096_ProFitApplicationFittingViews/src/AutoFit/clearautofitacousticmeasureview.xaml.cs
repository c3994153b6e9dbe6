/*
 * Code-behind for the dialog that clears the AutoFit acoustic measure. It only loads its XAML
 * layout.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace ProFit.Application.FittingViews.AutoFit
{
    /// <summary>
    /// Interaction logic for ClearAutoFitAcousticMeasureView.xaml
    /// </summary>
    public partial class ClearAutoFitAcousticMeasureView
    {
        public ClearAutoFitAcousticMeasureView()
        {
            InitializeComponent();
        }
    }
}
