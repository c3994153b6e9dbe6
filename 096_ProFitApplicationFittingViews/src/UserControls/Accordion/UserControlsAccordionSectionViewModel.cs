/*
 * View model for one section of the user-controls accordion. It records which
 * UserControlAccordionSectionType the section shows and exposes one boolean per type for the XAML
 * to switch on. It also keeps UserControlsViewModel.AccordionSectionType in step with the section
 * that is open: selecting a section writes its type there, and collapsing it clears the value.
 */
using ProFit.Controls.General.WPF;

namespace ProFit.Application.FittingViews.UserControls.Accordion
{
  public class UserControlsAccordionSectionViewModel : AccordionSectionViewModel
  {
    public UserControlAccordionSectionType SectionType { get; }

    public UserControlsAccordionSectionViewModel(string label, string automationId, UserControlAccordionSectionType type, UserControlsViewModel viewModel, bool isSelected)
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

    public bool IsVCReserveGainStepSize => SectionType == UserControlAccordionSectionType.VCReserveGainStepSize;

    public bool IsTinnitusReserveOutputStepSize => SectionType == UserControlAccordionSectionType.TinnitusReserveOutputStepSize;

    public bool IsAdditionalConfigurationOptions => SectionType == UserControlAccordionSectionType.AdditionalConfigurationOptions;

    public bool IsBooleanAdjustments => SectionType == UserControlAccordionSectionType.BooleanAdjustments;
    public bool IsContextualUIAdjustments => SectionType == UserControlAccordionSectionType.ContextualUIAdjustments;

    public bool IsPowerOnDelay => SectionType == UserControlAccordionSectionType.PowerOnDelay;

    public UserControlsViewModel ViewModel { get; }

    /// <summary>
    /// The shared value is cleared only if it still names this section's type, so collapsing a
    /// section does not erase the selection another section has made since.
    /// </summary>
    protected override void OnCollapsed()
    {
      if (UserControlsViewModel.AccordionSectionType == SectionType)
      {
        UserControlsViewModel.AccordionSectionType = null;
      }

      base.OnCollapsed();
    }

    /// <summary>
    /// Records this section as the active one before the base selection logic runs.
    /// </summary>
    protected override bool OnSelected()
    {
      UserControlsViewModel.AccordionSectionType = SectionType;
      return base.OnSelected();
    }
  }
}
