/*
 * Tells whether a music selection change came from the table or the graph.
 */
namespace ProFit.Application.FittingViews.FineTuning
{
    public enum MusicSelectionChangedSource
    {
        Table,
        Graph
    }
}
