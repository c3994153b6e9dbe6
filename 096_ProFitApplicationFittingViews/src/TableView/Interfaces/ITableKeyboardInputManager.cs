/*
 * Moves selection to the next adjustment on key input and returns whether it did.
 */
namespace ProFit.Application.FittingViews.TableView.Interfaces;

public interface ITableKeyboardInputManager
{
    bool TrySelectNextAdjustmentOnKeyboardInput(bool rightward);
}
