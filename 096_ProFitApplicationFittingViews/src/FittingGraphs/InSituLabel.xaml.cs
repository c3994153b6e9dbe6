namespace ProFit.Application.FittingViews.FittingGraphs
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InSituLabel.xaml.cs
    /// </summary>
    public partial class InSituLabel : UserControl
    {
        /// <summary>
        /// Loads the in-ear label from its XAML.
        /// </summary>
        public InSituLabel()
        {
            InitializeComponent();
        }
    }
}
