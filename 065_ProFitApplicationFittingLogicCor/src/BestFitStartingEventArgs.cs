using System;

namespace ProFit.Application.FittingLogicCore;

/// <summary>
/// Carries which instrument is about to run best fit, in which mode, and the preset index the
/// result will be saved to.
/// </summary>
public class BestFitStartingEventArgs : EventArgs
{

    /// <summary> Gets the BestFitMode </summary>
    public BestFitMode BestFitMode { get; private set; }

    /// <summary> Gets the preset index that the Best Fit result will be saved to</summary>
    public int TargetMemoryIndex { get; private set; }
    
    /// <summary> Gets the FittingInstrument </summary>
    public IFittingInstrument FittingInstrument { get; private set; }
    
    /// <summary>
    /// Initializes an instance of the <see cref="BestFitStartingEventArgs"/> class.
    /// </summary>
    /// <param name="fittingInstrument">The FittingInstrument</param>
    /// <param name="bestFitMode">The BestFitMode</param>
    /// <param name="presetIndex">the preset index</param>
    public BestFitStartingEventArgs(IFittingInstrument fittingInstrument, BestFitMode bestFitMode, int presetIndex)
    {
        FittingInstrument = fittingInstrument;
        BestFitMode = bestFitMode;
        // The constructor's presetIndex is exposed as TargetMemoryIndex.
        TargetMemoryIndex = presetIndex;
    }
}
