namespace ProFit.Framework.Components.Accessibility
{
    /// <summary>
    /// Automation ids and names the fitting views give their elements, each the id's own name.
    /// </summary>
    public static class AutomationIdentifiers
    {
        public const string ControlPanel_LockedByPresetDescription = nameof(ControlPanel_LockedByPresetDescription);
        public const string ControlPanel_Switch = nameof(ControlPanel_Switch);
        public const string UserControlsAccordionContent_BooleanAdjustmentsAccordionStackPanel = nameof(UserControlsAccordionContent_BooleanAdjustmentsAccordionStackPanel);
    }
}
