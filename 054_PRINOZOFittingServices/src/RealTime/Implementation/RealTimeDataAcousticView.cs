/*
 * Turns one batch of raw real-time instrument values into a read-only acoustic view for a given
 * coupler mode, fitting formula and preset. The provider reads three named entries, negates the
 * envelope levels and the broadband level, has the base class derive estimated input and output
 * levels, and packs the results into a RealTimeDataAcousticView.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.Fitting.Services.RealTime.Implementation
{
    /// <summary>
    /// Read-only snapshot: every property is get-only and set once by the constructor, which keeps
    /// the same list instances it is given.
    /// </summary>
    public class RealTimeDataAcousticView : IRealTimeDataAcousticView
    {
        public RealTimeDataAcousticView(
            CouplerMode couplerMode,
            FittingFormulaName fittingFormula,
            int presetIndex,
            double inputLevelInDbSpl,
            IReadOnlyList<double> bandLevels,
            IReadOnlyList<double> estimatedInputLevel)
        {
            CouplerMode = couplerMode;
            FittingFormula = fittingFormula;
            PresetIndex = presetIndex;
            InputLevelInDbSpl = inputLevelInDbSpl;
            BandLevels = bandLevels;
            EstimatedInputLevel = estimatedInputLevel;
        }

        public double InputLevelInDbSpl { get; }

        public IReadOnlyList<double> BandLevels { get; }

        public IReadOnlyList<double> EstimatedInputLevel { get; }

        public CouplerMode CouplerMode { get; }

        public FittingFormulaName FittingFormula { get; }

        public int PresetIndex { get; }
    }

    public class RealTimeDataAcousticViewProvider : RealTimeProviderBase, IRealTimeDataAcousticViewProvider
    {
        public RealTimeDataAcousticViewProvider(IChannelConfiguration channelConfiguration) : base(channelConfiguration)
        {
        }

        public IRealTimeDataAcousticView CreateAcousticView(
            DigitalInstrumentValues realTimeData,
            CouplerMode couplerMode,
            FittingFormulaName fittingFormula,
            int presetIndex)
        {
            // The indexer returns an object, so each entry is cast, and an entry of another type
            // makes the cast throw. Each envelope level is negated, so a raw 20 becomes -20.
            var mecEnvelopeLevel = ((IReadOnlyList<double>) realTimeData["RealTimeData.MecEnvelopeLevel"])
                .Select(v => v * -1)
                .AsReadOnlyList();

            var mecoFinalGain = (IReadOnlyList<double>) realTimeData["RealTimeData.MecoFinalGain"];
            // Negated and then offset, so a raw value of 40 gives -40 + 112.23 = 72.23. This level
            // goes straight into the view and is not used by the level calculation below.
            var broadbandInputLevel = (double) realTimeData["RealTimeData.BroadbandInputLevel"] * -1 + 112.23;

            CalculateInputOutputLevels(
                couplerMode,
                fittingFormula,
                mecEnvelopeLevel,
                mecoFinalGain,
                presetIndex,
                out var estimatedInputLevel,
                out var outputLevel);

            // The computed output levels become the view's BandLevels.
            return new RealTimeDataAcousticView(
                couplerMode,
                fittingFormula,
                presetIndex,
                broadbandInputLevel,
                outputLevel,
                estimatedInputLevel);
        }
    }
}
