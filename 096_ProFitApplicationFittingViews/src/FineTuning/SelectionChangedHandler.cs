/*
 * Handler signature for fine-tuning music selection changes, taking a sender and event arguments.
 */
namespace ProFit.Application.FittingViews.FineTuning
{
    public delegate void SelectionChangedHandler(object o, MusicSelectionChangedEventArgs e);
}
