/*
 * Loads the tinnitus accordion view from XAML and supplies its view model, which MEF builds from a
 * fitting context and three panel view models (stimulus, fine tuning, copy settings / target
 * match). On each activation the view model subscribes to the copy panel's copy-completed event
 * and forwards it to the stimulus panel. It then builds a fresh accordion with one section per
 * panel, opening the one named by the static AccordionSectionType, and sets IsReadOnly when any
 * supported instrument reports read-only tinnitus support. On deactivation it unsubscribes, calls
 * the base, then disposes and clears the accordion, so every activation starts from a new one.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Tinnitus
{
    /// <summary>
    /// Interaction logic for TinnitusAccordionView.xaml
    /// </summary>
    public partial class TinnitusAccordionView : UserControl
    {
        public TinnitusAccordionView()
        {
            this.InitializeComponent();
        }
    }

    /// <summary>
    /// NonShared means MEF creates a separate instance for each import instead of reusing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class TinnitusAccordionViewModel : AdjustmentFittingViewModel
    {
        #region Member Variables
        private ProFit.Controls.General.WPF.AccordionViewModel _accordionViewModel;
        private bool _isReadOnly;
        /// <summary>
        /// Because it is static, every instance shares the remembered section, and the value
        /// outlives SetInactive. If it is null, none of the three comparisons in SetupAccordion is
        /// true, so every section gets false.
        /// </summary>
        public static TinnitusAccordionSectionType? AccordionSectionType { get; set; } = TinnitusAccordionSectionType.Stimulus;
        #endregion

        #region Construction
        [ImportingConstructor]
        public TinnitusAccordionViewModel(
            IFittingViewModelContext context,
            StimulusSection.TinnitusStimulusPanelViewModel stimulusPanelViewModel,
            FineTuningSection.TinnitusFineTuningPanelViewModel fineTuningPanelViewModel,
            CopySettingsTargetMatchSection.TinnitusCopySettingsTargetMatchPanelViewModel copySettingsTargetMatchPanelViewModel)
            : base(context)
        {
            this.TinnitusStimulusPanelViewModel = stimulusPanelViewModel;
            this.TinnitusFineTuningPanelViewModel = fineTuningPanelViewModel;
            this.TinnitusCopySettingsTargetMatchPanelViewModel = copySettingsTargetMatchPanelViewModel;
        }

        protected override void SetActive()
        {
            // The handler is attached only while active and removed in SetInactive. A second
            // SetActive without SetInactive in between would attach it twice.
            this.TinnitusCopySettingsTargetMatchPanelViewModel.CopyCompleted += OnTinnitusCopySettingsTargetMatchPanelViewModelCopyCompleted;

            // The accordion has to be rebuilt here because SetInactive disposes and clears the
            // previous one.
            this.SetupAccordion();

            // if any intruments are in "ReadOnly" mode, set the View to ReadOnly
            this.IsReadOnly = SupportedInstruments.Any(fi => fi.TinnitusManager.TinnitusSupport == SupportLevel.ReadOnly);

            base.SetActive();
        }

        protected override void SetInactive()
        {
            this.TinnitusCopySettingsTargetMatchPanelViewModel.CopyCompleted -= OnTinnitusCopySettingsTargetMatchPanelViewModelCopyCompleted;
            base.SetInactive();

            // The null-conditional covers SetInactive being called before any SetActive, or twice
            // in a row.
            this.AccordionViewModel?.Dispose();
            // Clearing through the property setter, not the field, lets SetProperty report the
            // change, so bindings let go of the disposed accordion.
            this.AccordionViewModel = null;
        }


        private void OnTinnitusCopySettingsTargetMatchPanelViewModelCopyCompleted(object sender, CopySettingsTargetMatchSection.TinnitusCopySettingsTargetMatchPanelViewModel.CopyCompletedEventArgs e)
        {
            // pass info along to stimulus model
            this.TinnitusStimulusPanelViewModel.OnCopyComplete(e);
        }

        #endregion

        #region Binding Properties

        public StimulusSection.TinnitusStimulusPanelViewModel TinnitusStimulusPanelViewModel { get; }

        public FineTuningSection.TinnitusFineTuningPanelViewModel TinnitusFineTuningPanelViewModel { get; }

        public CopySettingsTargetMatchSection.TinnitusCopySettingsTargetMatchPanelViewModel TinnitusCopySettingsTargetMatchPanelViewModel { get; }


        /// <summary>
        /// Indicates that certain controls in the view should be readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // SetProperty stores the value and signals the change to bindings, so the view
                // updates its read-only controls.
                this.SetProperty(ref _isReadOnly, value);
            }
        }

        public ProFit.Controls.General.WPF.AccordionViewModel AccordionViewModel
        {
            get { return _accordionViewModel; }
            set
            {
                SetProperty(ref _accordionViewModel, value);
            }
        }
        #endregion

        #region Setup Stuff

        /// <summary>
        /// Adds three sections in a fixed order: Stimulus, FineTuning, CopySettingsTargetMatch.
        /// Each gets its translated name, the nameof of its string key, its section type, this view
        /// model, and a flag that is true only when the type matches AccordionSectionType. For
        /// example, with AccordionSectionType set to FineTuning, only the second section gets true.
        /// </summary>
        private void SetupAccordion()
        {
            ProFit.Controls.General.WPF.AccordionViewModel accordion = new ProFit.Controls.General.WPF.AccordionViewModel();

            accordion.AddItem(new TinnitusAccordionSectionViewModel(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Section_TinnitusStimulusName),
                nameof(ProFitStringEnums.ProFitStringKeys.Section_TinnitusStimulus),
                TinnitusAccordionSectionType.Stimulus,
                this,
                AccordionSectionType == TinnitusAccordionSectionType.Stimulus)
                );
            accordion.AddItem(new TinnitusAccordionSectionViewModel(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Section_TinnitusFineTuningName),
                nameof(ProFitStringEnums.ProFitStringKeys.Section_TinnitusFineTuning),
                TinnitusAccordionSectionType.FineTuning,
                this,
                AccordionSectionType == TinnitusAccordionSectionType.FineTuning)
                );
            accordion.AddItem(new TinnitusAccordionSectionViewModel(
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Section_TinnitusCopySettingsTargetMatchName),
                nameof(ProFitStringEnums.ProFitStringKeys.Section_TinnitusCopySettingsTargetMatch),
                TinnitusAccordionSectionType.CopySettingsTargetMatch,
                this,
                AccordionSectionType == TinnitusAccordionSectionType.CopySettingsTargetMatch)
                );

            // The accordion is assigned only after all three items are added, so bindings see one
            // complete accordion.
            this.AccordionViewModel = accordion;
        }
        #endregion
    }
}
