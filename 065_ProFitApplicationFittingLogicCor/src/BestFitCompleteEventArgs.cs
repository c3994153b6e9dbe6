using System;

namespace ProFit.Application.FittingLogicCore;

/// <summary>
/// Carries which instrument finished best fit, in which mode, and the preset index the result was
/// saved to.
/// </summary>
public class BestFitCompleteEventArgs : EventArgs
{
    /// <summary> Gets the BestFitMode </summary>
    public BestFitMode BestFitMode { get; private set; }

    /// <summary> Gets the preset index that the Best Fit result has been saved to</summary>
    public int TargetMemoryIndex { get; private set; }

    /// <summary> Gets the FittingInstrument </summary>
    public IFittingInstrument FittingInstrument { get; private set; }
    
    /// <summary>
    /// Initializes an instance of the <see cref="BestFitCompleteEventArgs"/> class.
    /// </summary>
    /// <param name="fittingInstrument">The FittingInstrument</param>
    /// <param name="bestFitMode">The BestFitMode</param>
    /// <param name="presetIndex">the preset index</param>
    public BestFitCompleteEventArgs(IFittingInstrument fittingInstrument, BestFitMode bestFitMode, int presetIndex)
    {
        FittingInstrument = fittingInstrument;
        BestFitMode = bestFitMode;
        // The constructor's presetIndex is exposed as TargetMemoryIndex.
        TargetMemoryIndex = presetIndex;
    }
}
