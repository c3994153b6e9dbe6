/*
 * Exposes the current input stimulus type and an event raised when it changes.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews
{
    public interface IInputStimulusChanged
    {
        InputStimulusType InputStimulus { get; }
        event EventHandler InputStimulusChanged;
    }
}
