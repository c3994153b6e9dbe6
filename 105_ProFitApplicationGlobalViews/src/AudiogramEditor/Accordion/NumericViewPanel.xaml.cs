using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.AudiogramEditor.Accordion
{
    /// <summary>
    /// Interaction logic for NumericViewPanel.xaml.
    /// </summary>
    public partial class NumericViewPanel : UserControl
    {
        // ----------------------------------------------------------------------
        #region Constants and Fields
        // ----------------------------------------------------------------------

        /// <summary>
        /// Identifies the <see cref="IsReport"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReportProperty =
            DependencyProperty.Register("IsReport", typeof (bool), typeof (NumericViewPanel), new PropertyMetadata(false));

        #endregion

        // ----------------------------------------------------------------------
        #region Constructors and Destructor
        // ----------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the NumericViewPanel class.
        /// </summary>
        public NumericViewPanel()
        {
            // IsReport defaults to false and has no change callback here, so it acts only through
            // bindings.
            InitializeComponent();
        }

        #endregion Constructors and Destructor

        // ----------------------------------------------------------------------
        #region Properties
        // ----------------------------------------------------------------------

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NumericViewPanel"/> is report.
        /// </summary>
        public bool IsReport
        {
            get
            {
                return (bool)this.GetValue(IsReportProperty);
            }

            set
            {
                this.SetValue(IsReportProperty, value);
            }
        }

        #endregion Properties
    }
}
