/*
 * Describes one section of the tinnitus accordion and publishes which section is open through the
 * shared static TinnitusAccordionViewModel.AccordionSectionType. Selecting a section writes its
 * type there, and collapsing a section clears it.
 */
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Tinnitus
{
    public class TinnitusAccordionSectionViewModel : AccordionSectionViewModel
    {
        public TinnitusAccordionSectionViewModel(
            string label, 
            string automationId,
            TinnitusAccordionSectionType type, 
            TinnitusAccordionViewModel viewModel, 
            bool isSelected) 
            : base(true, automationId)
        {
            Label = label;
            SectionType = type;
            ViewModel = viewModel;
            IsSelected = isSelected;
            // A section created as selected also starts expanded.
            IsExpanded = isSelected;
        }

        public string Label { get; }
        
        public TinnitusAccordionSectionType SectionType { get; }
        
        public TinnitusAccordionViewModel ViewModel { get; }
        
        public bool IsFineTuning
        {
            get { return SectionType == TinnitusAccordionSectionType.FineTuning; }
        }

        public bool IsCopySettingsTargetMatch
        {
            get { return SectionType == TinnitusAccordionSectionType.CopySettingsTargetMatch; }
        }

        protected override bool OnSelected()
        {
            TinnitusAccordionViewModel.AccordionSectionType = this.SectionType;
            return base.OnSelected();
        }

        protected override void OnCollapsed()
        {
            // Clears the shared type only if it still names this section. Collapsing a section
            // after another one was selected therefore leaves the other section's type in place.
            if (TinnitusAccordionViewModel.AccordionSectionType == SectionType)
            {
                TinnitusAccordionViewModel.AccordionSectionType = null;
            }
            base.OnCollapsed();
        }
    }
}
