/*
 * Lists two screen locations, Top and Bottom.
 */
namespace ProFit.Application.FittingViews
{
    public enum FittingScreenLocation
    {
        Top,
        Bottom
    }
}
