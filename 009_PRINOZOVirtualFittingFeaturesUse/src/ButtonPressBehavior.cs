namespace PRINOZO.VirtualFitting.Features.UserControls
{
    /// <summary>
    /// Whether the presses of a push button are configured together or one by one.
    /// </summary>
    public enum ButtonPressBehavior
    {
        Separate,
        Combined,
    }
}
