/*
 * Code-behind for the tinnitus stimulus panel user control, which only loads its XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Tinnitus.StimulusSection;

public partial class TinnitusStimulusPanel : UserControl
{
    public TinnitusStimulusPanel()
    {
        InitializeComponent();
    }
}
