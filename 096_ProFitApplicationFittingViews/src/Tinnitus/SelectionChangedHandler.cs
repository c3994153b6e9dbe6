/*
 * Handler signature for tinnitus selection changes, taking a sender and event arguments.
 */
namespace ProFit.Application.FittingViews.Tinnitus
{
    public delegate void SelectionChangedHandler(object o, TinnitusSelectionChangedEventArgs e);
}
