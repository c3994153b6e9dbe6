/*
 * Mode and item-type choices for a binaural combo box.
 */
namespace ProFit.Controls.General.WPF
{
    public enum BinauralComboBoxMode
    {
        Standard,
        Mixed
    }
    public enum BinauralComboBoxDataType
    {
        IOptionAdjustmentChoice,
        String
    }
}
