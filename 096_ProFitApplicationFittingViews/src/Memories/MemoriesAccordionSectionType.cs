/*
 * Names the standard and advanced sections of the memories accordion.
 */
namespace ProFit.Application.FittingViews.Memories
{
    public enum MemoriesAccordionSectionType
    {
        Standard,
        Advanced,
    }
}
