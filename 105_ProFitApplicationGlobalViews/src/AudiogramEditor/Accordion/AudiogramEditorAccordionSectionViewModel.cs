using ProFit.Controls.General.WPF;

namespace ProFit.Application.GlobalViews.AudiogramEditor.Accordion
{
    /// <summary>
    /// Viewmodel for sections shown in an accordion control.
    /// </summary>
    public class AudiogramEditorAccordionSectionViewModel : AccordionSectionViewModel
    {
        // ----------------------------------------------------------------------
        #region Instance Fields
        // ----------------------------------------------------------------------

        private AudiogramEditorViewType _viewType;

        #endregion Instance Fields

        // ----------------------------------------------------------------------
        #region Constructors and Destructor
        // ----------------------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the AudiogramEditorAccordionSectionViewModel class.
        /// </summary>
        /// <param name="editorVM">Audiogram editor viewmodel.</param>
        /// <param name="label">Display label.</param>
        /// <param name="viewType">View type.</param>
        /// <param name="allowUserCollapsing">Allow collapse indicator when expanded</param>
        /// <param name="automationID">Automation ID</param>
        public AudiogramEditorAccordionSectionViewModel(AudiogramEditorViewModel editorVM, string label,
            AudiogramEditorViewType viewType, bool allowUserCollapsing, string automationID) 
            : base(allowUserCollapsing, automationID)
        {
            // The view type is fixed at construction; the Is… flags below are read-only and raise
            // no change notification.
            AudiogramEditorViewModel = editorVM;
            Label = label;
            _viewType = viewType;
        }

        #endregion Constructors and Destructor

        // ----------------------------------------------------------------------
        #region Properties
        // ----------------------------------------------------------------------

        /// <summary>
        /// Gets the label.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Gets the indicator for the numeric view setting.
        /// </summary>
        public bool IsNumericView
        {
            // Exactly one of IsNumericView, IsSpeechTesting and IsNotes is true for those three
            // view types; any other type leaves all of them false.
            get { return _viewType == AudiogramEditorViewType.Numeric; }
        }

        /// <summary>
        /// Gets the indicator for the speech testing setting.
        /// </summary>
        public bool IsSpeechTesting
        {
            get { return _viewType == AudiogramEditorViewType.Speech; }
        }

        /// <summary>
        /// Gets the indicator for the Notes view setting.
        /// </summary>
        public bool IsNotes
        {
            get { return _viewType == AudiogramEditorViewType.Notes; }
        }

        /// <summary>
        /// Gets the audiogram editor viewmodel.
        /// </summary>
        public AudiogramEditorViewModel AudiogramEditorViewModel { get; private set; }

        #endregion Properties
    }
}
