/*
 * Session views have a single Standard view type.
 */
namespace ProFit.Application.MVC
{
    public enum SessionViewType
    {
        Standard,
    }
}
