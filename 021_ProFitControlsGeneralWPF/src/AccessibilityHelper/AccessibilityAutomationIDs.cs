namespace ProFit.Controls.General.WPF.AccessibilityHelper
{
    /// <summary>
    /// Automation ids the views hand to screen readers (and to the translation converter as keys), each the id's own
    /// name.
    /// </summary>
    public static class AccessibilityAutomationIDs
    {
        public const string LowerGraphControl_Dialog = nameof(LowerGraphControl_Dialog);
    }
}
