namespace ProFit.Application.MVC
{
    /// <summary>
    /// Product selection view bound to SelectionModel and SelectionController (written from its callers: the view factory and the selection controllers).
    /// </summary>
    public interface ISelectionView : IView<SelectionModel, SelectionController, SelectionViewType>
    {
    }
}
