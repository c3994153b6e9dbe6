/*
 * Exposes whether multiple curves are shown, with an event for changes.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IShowingMulticurve
	{
		bool ShowingMultiCurve { get; }
		event EventHandler ShowingMultiCurveChanged;
	}
}
