/*
 * Carries the source of a music selection change, set at construction and read-only afterwards.
 */
namespace ProFit.Application.FittingViews.FineTuning;

public class MusicSelectionChangedEventArgs : System.EventArgs
{
	private MusicSelectionChangedSource _source;

	public MusicSelectionChangedSource Source => _source;

	public MusicSelectionChangedEventArgs(MusicSelectionChangedSource source)
	{
		_source = source;
	}
}
