/*
 * Exposes whether device gain is shown, with an event for changes.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IShowingDeviceGain
	{
		bool ShowingDeviceGain { get; }
		event EventHandler ShowingDeviceGainChanged;
	}
}
