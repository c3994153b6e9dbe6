using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ProFit.Application.GlobalViews.AudiogramEditor.Accordion
{
    /// <summary>
    /// Interaction logic for AudiogramEditorAccordionContent.xaml.
    /// </summary>
    public partial class AudiogramEditorAccordionContent : UserControl
    {
        // ----------------------------------------------------------------------
        #region Constructors and Destructor
        // ----------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the AudiogramEditorAccordionContent class.
        /// </summary>
        public AudiogramEditorAccordionContent()
        {
            // Holds the body of one accordion section in the audiogram editor.
            InitializeComponent();
        }

        #endregion Constructors and Destructor
    }
}
