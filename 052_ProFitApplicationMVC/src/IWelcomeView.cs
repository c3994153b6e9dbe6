namespace ProFit.Application.MVC
{
    /// <summary>
    /// Welcome view bound to WelcomeModel and WelcomeController.
    /// </summary>
    public interface IWelcomeView : IView<WelcomeModel, WelcomeController, WelcomeViewType>
    {
    }
}
