namespace ProFit.Application.MVC
{
    /// <summary>
    /// Product selection view bound to SelectionModel and SelectionController.
    /// </summary>
    public interface ISelectionView : IView<SelectionModel, SelectionController, SelectionViewType>
    {
    }
}
