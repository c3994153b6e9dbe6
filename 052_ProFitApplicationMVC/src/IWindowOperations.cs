/*
 * Exposes a single PerformClose operation for closing a window from code.
 */
namespace ProFit.Application.MVC
{
    public interface IWindowOperations
    {
        void PerformClose();
    }
}
