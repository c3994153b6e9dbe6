/*
 * Brackets a run of adjustments; Begin's token goes to End with each side's change.
 */
namespace ProFit.Controls.General.WPF
{
    public interface IAdjustmentSequence
    {
        object BeginAdjustmentSequence();
        void EndAdjustmentSequence(object transaction, AdjustmentChange rightChange, AdjustmentChange leftChange);
    }
}
