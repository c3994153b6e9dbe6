/*
 * Has only a private constructor, so no other code can create one.
 */
namespace ProFit.Application.MVC
{
    public sealed class WelcomeModel
    {
        private WelcomeModel()
        {
        }
    }
}
