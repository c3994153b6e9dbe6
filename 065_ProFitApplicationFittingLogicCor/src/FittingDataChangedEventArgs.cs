using System;

namespace ProFit.Application.FittingLogicCore;

/// <summary>
/// Stores information about what has changed on a given instrument when the fitting data changes.
/// <para><see cref="TargetsChanged"/> is true if Frequency or Targets has changed.</para>
/// <para><see cref="ModelChanged"/> is true if the model data changed.</para>
/// <para><see cref="CurrentPresetChanged"/> is true if the fitting memory changed.</para>
/// </summary>
public class FittingDataChangedEventArgs : EventArgs
{
    public readonly IFittingInstrument ChangedInstrument;
    public readonly bool TargetsChanged;
    public readonly bool ModelChanged;
    public readonly bool CurrentPresetChanged;
    public readonly bool BestFitWasRun;

    /// <summary>
    /// Parameter order differs from field order: bestFitWasRun comes second, so positional callers
    /// must match this signature.
    /// </summary>
    internal FittingDataChangedEventArgs(IFittingInstrument changedInstrument, bool bestFitWasRun, bool targetsChanged, bool modelChanged, bool currentMemoryChanged)
    {
        ChangedInstrument = changedInstrument;
        TargetsChanged = targetsChanged;
        BestFitWasRun = bestFitWasRun;
        ModelChanged = modelChanged;
        // The currentMemoryChanged argument is stored as CurrentPresetChanged.
        CurrentPresetChanged = currentMemoryChanged;
    }
}
