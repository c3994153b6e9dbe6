/*
 * A group cell's value and selection state, with hover selection that can be switched on or off.
 */
namespace ProFit.Application.FittingViews.TableView
{
    public interface IGroupCellViewModel
    {
        double Value { get; }      
        
        bool Selected { get; }

        void SetHoverSelectEnable(bool enable);
    }
}
