/*
 * Displays adjustment position-change errors and informational messages with a title.
 */
namespace ProFit.Application.FittingViews
{
    public interface IDisplayServices
    {
        void DisplayAdjustmentPositionChangeError(AdjustmentErrorDefinition adjustmentErrorDefinition);

        void DisplayInfo(string title, string text);
    }
}
