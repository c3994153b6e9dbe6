/*
 * Declares a real-time acoustic view that repeats the input level and the two level lists of
 * real-time data, and adds the coupler mode, fitting formula and preset index.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.RealTime
{
    public interface IRealTimeDataAcousticView
    {
        double InputLevelInDbSpl { get; }

        IReadOnlyList<double> BandLevels { get; }

        IReadOnlyList<double> EstimatedInputLevel { get; }

        CouplerMode CouplerMode { get; }

        FittingFormulaName FittingFormula { get; }

        int PresetIndex { get; }
    }
}
