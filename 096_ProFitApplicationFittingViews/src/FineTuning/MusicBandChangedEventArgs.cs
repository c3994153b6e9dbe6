/*
 * Carries the fitting side and band index of a music band update, both set at construction and
 * read-only afterwards.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning;

public class MusicBandChangedEventArgs : System.EventArgs
{
	private int _bandIndex;

	private FittingSide _side;

	public int BandIndex => _bandIndex;

	public FittingSide Side => _side;

	public MusicBandChangedEventArgs(FittingSide side, int bandIndex)
	{
		_side = side;
		_bandIndex = bandIndex;
	}
}
