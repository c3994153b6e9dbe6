/*
 * Keeps shared music cue state, hovered and selected flags for soft and loud entries, in a lazily
 * created singleton and passes changes to subscribers through events. Callers set the lists, then
 * call a Fire method; each Fire method and ClearSelections do nothing while SuppressEvents is
 * true. Reset clears all state and drops the instance, so the next Instance read builds a new
 * mediator with no subscribers.
 */
using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FineTuning;

public class MusicCuesMediator : IMusicCuesMediator
{
	private static MusicCuesMediator _instance;

	/// <summary>
	/// Each flag list starts null and Reset sets it back to null, so readers must check for null
	/// before indexing.
	/// </summary>
	private List<bool> _hoveredSoftIndexes;

	private List<bool> _selectedSoftIndexes;

	private List<bool> _hoveredLoudIndexes;

	private List<bool> _selectedLoudIndexes;

	private bool _suppressEvents;

	public static MusicCuesMediator Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MusicCuesMediator();
			}
			return _instance;
		}
	}

	public List<bool> HoveredSoftIndexes
	{
		get
		{
			return _hoveredSoftIndexes;
		}
		set
		{
			_hoveredSoftIndexes = value;
		}
	}

	public List<bool> SelectedSoftIndexes
	{
		get
		{
			return _selectedSoftIndexes;
		}
		set
		{
			_selectedSoftIndexes = value;
		}
	}

	public List<bool> HoveredLoudIndexes
	{
		get
		{
			return _hoveredLoudIndexes;
		}
		set
		{
			_hoveredLoudIndexes = value;
		}
	}

	public List<bool> SelectedLoudIndexes
	{
		get
		{
			return _selectedLoudIndexes;
		}
		set
		{
			_selectedLoudIndexes = value;
		}
	}

	public bool SuppressEvents
	{
		get
		{
			return _suppressEvents;
		}
		set
		{
			_suppressEvents = value;
		}
	}

	public event System.EventHandler HoveredSoftIndexesChanged;

	public event SelectionChangedHandler SelectedSoftIndexesChanged;

	public event System.EventHandler HoveredLoudIndexesChanged;

	public event SelectionChangedHandler SelectedLoudIndexesChanged;

	public event BandChangedHandler BandUpdated;

	public event System.EventHandler SelectionCleared;

	private MusicCuesMediator()
	{
	}

	public void FireHoveredIndexesChanged()
	{
		// Soft handlers run before loud handlers, and both get null event args.
		if (!SuppressEvents && this.HoveredSoftIndexesChanged != null)
		{
			this.HoveredSoftIndexesChanged(this, null);
		}
		if (!SuppressEvents && this.HoveredLoudIndexesChanged != null)
		{
			this.HoveredLoudIndexesChanged(this, null);
		}
	}

	public void FireSelectedIndexesChanged(MusicSelectionChangedSource source)
	{
		if (!SuppressEvents && this.SelectedSoftIndexesChanged != null)
		{
			// Each subscriber group gets its own event args object that carries the same source.
			this.SelectedSoftIndexesChanged(this, new MusicSelectionChangedEventArgs(source));
		}
		if (!SuppressEvents && this.SelectedLoudIndexesChanged != null)
		{
			this.SelectedLoudIndexesChanged(this, new MusicSelectionChangedEventArgs(source));
		}
	}

	public void FireBandUpdated(FittingSide side, int bandIndex)
	{
		if (!SuppressEvents && this.BandUpdated != null)
		{
			this.BandUpdated(this, new MusicBandChangedEventArgs(side, bandIndex));
		}
	}

	public void Reset()
	{
		_selectedSoftIndexes = null;
		_hoveredSoftIndexes = null;
		_selectedLoudIndexes = null;
		_hoveredLoudIndexes = null;
		_suppressEvents = false;
		// Anyone still holding the old reference keeps a mediator whose state is cleared but whose
		// event subscribers remain.
		_instance = null;
	}

	public void ClearSelections()
	{
		if (!SuppressEvents && this.SelectionCleared != null)
		{
			this.SelectionCleared(this, null);
		}
	}
}
