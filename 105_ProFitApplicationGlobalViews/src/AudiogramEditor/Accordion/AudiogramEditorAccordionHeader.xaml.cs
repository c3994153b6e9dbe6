using System.Windows.Controls.Primitives;

namespace ProFit.Application.GlobalViews.AudiogramEditor.Accordion
{
    /// <summary>
    /// Interaction logic for AudiogramEditorAccordionHeader.xaml.
    /// </summary>
    public partial class AudiogramEditorAccordionHeader : ToggleButton
    {
        // ----------------------------------------------------------------------
        #region Constructors and Destructor
        // ----------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the AudiogramEditorAccordionHeader class.
        /// </summary>
        public AudiogramEditorAccordionHeader()
        {
            // Toggle button that opens and closes one accordion section of the audiogram editor.
            InitializeComponent();
        }

        #endregion Constructors and Destructor
    }
}
