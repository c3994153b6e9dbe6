/*
 * Exposes whether the input stimulus is shown, with a change event.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IShowingInputStimulus
	{
		bool ShowingInputStimulus { get; }
		event EventHandler ShowingInputStimulusChanged;
	}
}
