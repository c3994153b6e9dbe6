/*
 * Exposes whether graph indicator buttons are shown, with a change event.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IShowingGraphIndicatorButtons
	{
		bool ShowingGraphIndicatorButtons { get; }
		event EventHandler ShowingGraphIndicatorButtonsChanged;
	}
}
