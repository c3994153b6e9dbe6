/*
 * Code-behind for a user control. Its constructor only runs InitializeComponent to load the XAML
 * layout, and it defines no other members.
 */
using System.Windows;
using System.Windows.Controls;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Interaction logic for StimulusVolumeControlPanel.xaml
    /// </summary>
    public partial class StimulusVolumeControlPanel : UserControl
    {
        public StimulusVolumeControlPanel()
        {
            this.InitializeComponent();
        }
    }
}
