/*
 * Exposes whether gain is shown, with an event for changes.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IShowingGain
	{
		bool ShowingGain { get; }
		event EventHandler ShowingGainChanged;
	}
}
