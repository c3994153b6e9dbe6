/*
 * Lets an item be marked as selected, or shown as a selection preview.
 */
namespace ProFit.Application.FittingViews.FrequencyRangeSelection
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
        bool IsSelectionPreviewed { get; set; }
    }
}
