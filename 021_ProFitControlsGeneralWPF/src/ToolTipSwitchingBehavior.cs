namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// Whether a button's tooltip also shows while the button is disabled (Enable) or only while it is enabled.
    /// </summary>
    public enum ToolTipSwitchingBehavior
    {
        Disable,
        Enable,
    }
}
