/*
 * Exposes whether the RMS value is shown, with an event for changes.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IShowingRMSValue
	{
		bool ShowingRMSValue { get; }
		event EventHandler ShowingRMSValueChanged;
	}
}
