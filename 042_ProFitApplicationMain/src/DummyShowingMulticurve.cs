/*
 * Keeps the multicurve flag as a plain property; setting it raises no event.
 */
using ProFit.Application.FittingViews;

namespace ProFit.Application.Main;

public class DummyShowingMulticurve : IShowingMulticurve
{
    public event EventHandler ShowingMultiCurveChanged;
    public bool ShowingMultiCurve { get; set; }
}
