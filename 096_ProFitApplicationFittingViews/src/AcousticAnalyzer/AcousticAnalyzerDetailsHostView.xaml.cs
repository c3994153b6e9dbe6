using ProFit.Framework.Undo;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Interaction logic for AcousticAnalyzerDetailsHostView.
    /// </summary>
    public partial class AcousticAnalyzerDetailsHostView : UserControl
    {
        private ContentControl _ContentPanel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcousticAnalyzerDetailsHostView"/> class.
        /// </summary>
        public AcousticAnalyzerDetailsHostView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the content panel to use for display.
        /// </summary>
        public ContentControl ContentPanel
        {
            get
            {
                return _ContentPanel;
            }

            set
            {
                // The previous panel is detached first so the same control is never held by two
                // parents, and reassigning the same panel does not add it twice.
                if (_ContentPanel != null)
                {
                    this.ContentContainer.Children.Remove(_ContentPanel);
                }

                _ContentPanel = value;

                if (_ContentPanel != null)
                {
                    // The panel spans both rows and columns of the 2x2 container so it fills the
                    // whole area under the program tabs.
                    Grid.SetRow(_ContentPanel, 0);
                    Grid.SetColumn(_ContentPanel, 0);
                    Grid.SetRowSpan(_ContentPanel, 2);
                    Grid.SetColumnSpan(_ContentPanel, 2);

                    // NaN clears any fixed size so the panel stretches to the container.
                    _ContentPanel.Width = double.NaN;
                    _ContentPanel.Height = double.NaN;

                    this.ContentContainer.Children.Add(_ContentPanel);
                }
            }
        }
    }
}
