/*
 * Immutable event data reporting whether tinnitus is too loud on one side, with the current and
 * affected preset indices and an environment name, all set once in the constructor.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus;

public class TinnitusTooLoudChangedEventArgs : EventArgs
{
    public TinnitusTooLoudChangedEventArgs(Side singleSide, int currentPresetIndex, int presetIndex, string environmentName, bool tooLoud)
    {
        Side = singleSide;
        // The current and affected preset indices are stored separately, so they can differ.
        CurrentPresetIndex = currentPresetIndex;
        PresetIndex = presetIndex;
        TooLoud = tooLoud;
        EnvironmentName = environmentName;
    }

    public Side Side { get; }
    public int CurrentPresetIndex { get; }
    public int PresetIndex { get; }
    public bool TooLoud { get; }
    public string EnvironmentName { get; }
}
