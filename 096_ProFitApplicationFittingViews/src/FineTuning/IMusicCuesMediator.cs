/*
 * Mediator that holds hover and selection flags for soft and loud music indexes as lists of bools.
 * It raises an event for each kind of change, plus events for band updates and cleared selections.
 * The Fire methods raise these events. SuppressEvents is a settable flag shared by everyone who
 * uses the mediator, so whoever sets it must also clear it.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning
{
	/// <summary>
	/// Mediator to handle communication between the MusicIndicatorButton and MusicBand controls in RefineBinding.cs 
	/// </summary>
	public interface IMusicCuesMediator
	{
		event System.EventHandler HoveredSoftIndexesChanged;
		event SelectionChangedHandler SelectedSoftIndexesChanged;
		event System.EventHandler HoveredLoudIndexesChanged;
		event SelectionChangedHandler SelectedLoudIndexesChanged;
		event BandChangedHandler BandUpdated;
		event System.EventHandler SelectionCleared;

		List<bool> HoveredSoftIndexes { get; set; }
		List<bool> SelectedSoftIndexes { get; set; }
		List<bool> HoveredLoudIndexes { get; set; }
		List<bool> SelectedLoudIndexes { get; set; }

		bool SuppressEvents { get; set; }

		void FireHoveredIndexesChanged( );
		void FireSelectedIndexesChanged(MusicSelectionChangedSource source);
		void FireBandUpdated(FittingSide side, int bandIndex);
	}

	/// <summary>
	/// Band events carry MusicBandChangedEventArgs, which FireBandUpdated builds from a side and a
	/// band index.
	/// </summary>
	public delegate void BandChangedHandler(object o, MusicBandChangedEventArgs e);
}
