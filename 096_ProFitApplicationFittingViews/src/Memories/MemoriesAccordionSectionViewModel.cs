/*
 * Represents one section of the memories accordion. It holds a display label, an automation id
 * passed to the base, the section kind that IsStandard and IsAdvanced test, and the owning
 * MemoriesViewModel that the section's content binds to.
 */
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.Memories
{
    public class MemoriesAccordionSectionViewModel : AccordionSectionViewModel
    {
        public MemoriesAccordionSectionViewModel(string label, string automationId,
            MemoriesAccordionSectionType sectionType, MemoriesViewModel viewModel, bool isSelected)
            : base(true, automationId)
        {
            Label = label;
            SectionType = sectionType;
            ViewModel = viewModel;
            IsSelected = isSelected;
            // Selection and expansion start from the same flag, so a section that starts selected
            // also opens expanded.
            IsExpanded = isSelected;
        }

        public string Label { get; }

        public MemoriesAccordionSectionType SectionType { get; }

        public bool IsStandard => SectionType == MemoriesAccordionSectionType.Standard;

        public bool IsAdvanced => SectionType == MemoriesAccordionSectionType.Advanced;

        public MemoriesViewModel ViewModel { get; }
    }
}
