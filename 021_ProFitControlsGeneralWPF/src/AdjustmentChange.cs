/*
 * Tells which way an adjustment step moved; IAdjustmentSequence reports one for each side.
 */
namespace ProFit.Controls.General.WPF
{
    public enum AdjustmentChange
    {
        Increase,
        Decrease,
        NoChange
    }
}
