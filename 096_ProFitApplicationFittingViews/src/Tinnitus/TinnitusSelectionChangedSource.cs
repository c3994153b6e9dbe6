/*
 * Tells whether a tinnitus selection change came from the table or the graph.
 */
namespace ProFit.Application.FittingViews.Tinnitus
{
    public enum TinnitusSelectionChangedSource
    {
        Table,
        Graph
    }
}
