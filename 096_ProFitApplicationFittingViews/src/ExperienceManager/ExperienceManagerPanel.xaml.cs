/*
 * Code-behind for the experience-manager panel view, which does nothing beyond loading its XAML
 * markup.
 */
using System.Windows.Controls;


namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Interaction logic for ExperienceManagerPanel.xaml
    /// </summary>
    public partial class ExperienceManagerPanel : UserControl
    {
        public ExperienceManagerPanel()
        {
            this.InitializeComponent();
        }
    }
}
