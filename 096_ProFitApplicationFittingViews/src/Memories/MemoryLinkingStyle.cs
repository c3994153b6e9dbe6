/*
 * Tells whether memory linking works in both directions or only one.
 */
namespace ProFit.Application.FittingViews.Memories
{
    public enum MemoryLinkingStyle
    {
        TwoWay,
        OneWay,
    }
}
