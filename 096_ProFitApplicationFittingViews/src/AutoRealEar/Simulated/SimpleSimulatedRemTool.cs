/*
 * Simulates a REM tool with no hardware, so the REM screens can run from generated data.
 * OnInitializeOperations creates four operations that each hold this tool. Through it they set the
 * connection status and request curves. Calibration curves are a fixed frequency table plus random
 * noise. REUG curves are interpolated from _baseREUG at third-octave frequencies. ISTS curves are
 * built from the fitting target that the constructor's delegate returns for a side. Curves that
 * depend on InputLevels or MeasureSide need the base InitializeParameters to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProFit.Application.FittingViews.AutoRealEar;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using FreqDictionary = System.Collections.
    Generic.SortedList<int, double>;
using ProFit.Framework.Configuration;

namespace ProFit.Application.FittingViews.AutoRealEar.Simulated
{
    /// <summary>
    /// A simple simulated REM tool that only does REUG measurements with hard-coded
    /// results based on a single data capture using Clarefy units.
    /// </summary>
    public class SimpleSimulatedRemTool : RemTool
    {
        /// <summary>
        /// Returns the fitting target for a side. Only GetTarget calls it, so only the ISTS curve
        /// depends on it.
        /// </summary>
        private Func<FittingSide, ITarget> _getTarget;
        public override string Id => "SimpleSimulatedRemTool";
        public override string DisplayName => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingView_AREM_SimulatedToolName);
        public override string ModelName => "REM Simulator";
        public override bool IsSimulated => true;
        public override RemToolCalibrationCapability CalibrationCapability => RemToolCalibrationCapability.Calibration;

        /// <summary>
        /// The delegate is stored without a check. It is first called when an ISTS curve is
        /// generated.
        /// </summary>
        public SimpleSimulatedRemTool(Func<FittingSide, ITarget> getTargetDelegate)
        {
            _getTarget = getTargetDelegate;
        }

        /// <inheritdoc />
        public override IEnumerable<int> SupportedMPOSweepLevels
        {
            get
            {
                // Offers the shared 80 and 85 levels only when this app setting compares equal to
                // true. Any other result leaves the base default of null.
                return AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg") == true
                    ? AllowedMPOSweepLevels
                    : null;
            }
        }

        /// <summary>
        /// The base InitializeOperations calls this only while all four operations are null. It
        /// then subscribes to each one without a null check, so all four must be assigned here.
        /// </summary>
        protected override void OnInitializeOperations()
        {
            this.LaunchOperation = new SimpleSimulatedLaunchOperation(this);
            this.CalibrationOperation = new SimpleSimulatedCalibrationOperation(this);
            this.UnaidedOperation = new SimpleSimulatedUnaidedOperation(this);
            this.AidedOperation = new SimpleSimulatedAidedOperation(this);
        }

        /// <summary>
        /// Called from the simulated launch operation. UpdateConnectionStatus raises
        /// ConnectionStatusChanged only when the status actually changes, so a second launch raises
        /// nothing.
        /// </summary>
        public void Launch()
        {
            UpdateConnectionStatus(RemToolConnectionStatus.Connected);
        }

        /// <summary>
        /// Returns a new list on each call, with the same frequency keys as the table below and
        /// every value shifted by its own random amount.
        /// </summary>
        public FreqDictionary GenerateCalibrationData()
        {
            // Base data captured using a Clarefy (closed coupler) from MATLAB.
            // Curve is with respect to 1.0 Pa (94 dB ref 20 uPa).
            var baseData = new FreqDictionary {
                { 125, -4.3 },
                { 129, -4.2 },
                { 132, -4.3 },
                { 136, -4.2 },
                { 140, -4.4 },
                { 144, -4.3 },
                { 149, -4.1 },
                { 153, -4.0 },
                { 157, -4.0 },
                { 162, -4.0 },
                { 167, -4.1 },
                { 172, -4.0 },
                { 177, -3.9 },
                { 182, -3.9 },
                { 187, -3.9 },
                { 193, -3.6 },
                { 198, -3.2 },
                { 204, -3.0 },
                { 210, -3.1 },
                { 216, -3.2 },
                { 223, -3.2 },
                { 229, -3.2 },
                { 236, -3.1 },
                { 243, -2.9 },
                { 250, -2.9 },
                { 257, -2.6 },
                { 265, -2.2 },
                { 273, -2.2 },
                { 281, -2.1 },
                { 289, -1.9 },
                { 297, -1.7 },
                { 306, -1.5 },
                { 315, -1.2 },
                { 324, -1.0 },
                { 334, -0.7 },
                { 343, -0.3 },
                { 354, 0.0 },
                { 364, 0.4 },
                { 375, 0.6 },
                { 386, 0.7 },
                { 397, 1.0 },
                { 408, 1.7 },
                { 420, 2.1 },
                { 433, 2.4 },
                { 445, 2.7 },
                { 459, 3.4 },
                { 472, 3.9 },
                { 486, 4.1 },
                { 500, 4.8 },
                { 515, 5.0 },
                { 530, 5.2 },
                { 545, 5.6 },
                { 561, 6.1 },
                { 578, 6.4 },
                { 595, 6.2 },
                { 612, 6.2 },
                { 630, 6.1 },
                { 648, 6.0 },
                { 667, 5.6 },
                { 687, 5.3 },
                { 707, 4.5 },
                { 728, 4.1 },
                { 749, 3.8 },
                { 771, 3.4 },
                { 794, 3.0 },
                { 817, 2.4 },
                { 841, 2.0 },
                { 866, 1.5 },
                { 891, 1.2 },
                { 917, 1.1 },
                { 944, 0.5 },
                { 972, 0.2 },
                { 1000, -0.1 },
                { 1029, -0.4 },
                { 1059, -0.6 },
                { 1091, -0.7 },
                { 1122, -0.9 },
                { 1155, -0.8 },
                { 1189, -0.9 },
                { 1224, -0.9 },
                { 1260, -0.9 },
                { 1297, -1.0 },
                { 1335, -0.8 },
                { 1374, -0.7 },
                { 1414, -0.6 },
                { 1456, -0.3 },
                { 1498, -0.3 },
                { 1542, 0.3 },
                { 1587, 0.7 },
                { 1634, 0.8 },
                { 1682, 1.4 },
                { 1731, 1.7 },
                { 1782, 2.3 },
                { 1834, 3.2 },
                { 1888, 3.6 },
                { 1943, 4.4 },
                { 2000, 4.6 },
                { 2059, 4.8 },
                { 2119, 4.7 },
                { 2181, 4.1 },
                { 2245, 3.7 },
                { 2311, 2.8 },
                { 2378, 2.1 },
                { 2448, 1.5 },
                { 2520, 0.8 },
                { 2594, 0.0 },
                { 2670, 0.0 },
                { 2748, -0.4 },
                { 2828, -0.8 },
                { 2911, -0.8 },
                { 2997, -0.9 },
                { 3084, -0.6 },
                { 3175, -0.4 },
                { 3268, -0.2 },
                { 3364, 0.6 },
                { 3462, 1.0 },
                { 3564, 1.9 },
                { 3668, 2.4 },
                { 3775, 2.6 },
                { 3886, 2.1 },
                { 4000, 1.1 },
                { 4117, 0.7 },
                { 4238, -1.1 },
                { 4362, -1.6 },
                { 4490, -2.3 },
                { 4621, -2.6 },
                { 4757, -3.2 },
                { 4896, -3.0 },
                { 5040, -2.4 },
                { 5187, -2.1 },
                { 5339, -0.9 },
                { 5496, -0.5 },
                { 5657, -0.2 },
                { 5823, -0.5 },
                { 5993, -1.6 },
                { 6169, -2.7 },
                { 6350, -3.3 },
                { 6536, -4.2 },
                { 6727, -4.4 },
                { 6924, -4.5 },
                { 7127, -3.7 },
                { 7336, -3.0 },
                { 7551, -2.4 },
                { 7772, -2.7 },
                { 8000, -3.6 },
            };

            // Emulate some fuzz added by the measurement process.
            Random rand = new Random();
            // The result is built separately, so the local table is never changed.
            var data = new FreqDictionary();

            foreach (var pair in baseData)
            {
                // NextDouble is in [0, 1), so the added noise is in [-1, 1). For example, a draw
                // of 0.75 turns -4.3 into -3.8.
                double val = pair.Value + (rand.NextDouble() * 2.0) - 1.0;
                data.Add(pair.Key, val);
            }

            return data;
        }

        /// <summary>
        /// Generate some simulated results for REUG data.
        /// </summary>
        /// <returns>REUG results.</returns>
        public FreqDictionary GenerateREUGCurve()
        {
            // Add in some spread.
            Random rand = new Random();

            // Now data for actual 3rd octave points.
            var data = new FreqDictionary();
            // Only frequencies listed by SpectrumDefinition are produced. Any that fall outside
            // 125–8000 Hz get 0.0 from GetInterpolatedValue, plus noise.
            foreach (var f in SpectrumDefinition.ThirdOctave.Frequencies)
            {
                // A frequency between table points is interpolated. For example, 3000 Hz lies
                // between 2000 (12.5) and 4000 (17.5), which gives 15.0 before noise.
                double baseValue = GetInterpolatedValue(f, _baseREUG);
                double addNoise = (rand.NextDouble() * 2.0) - 1.0;
                data.Add(f, baseValue + addNoise);
            }
            return data;
        }

        /// <summary>
        /// The 500 and 1,000 band values are correct but the 2,000 and 4,000 bands are off.
        /// This was done because the default values that we used were wrong for FfM+ and so
        /// rather than updating every component to reflect the changes, we’ll just tweak the
        /// 2,000 and 4,000hz values.
        /// </summary>
        static readonly FreqDictionary _baseREUG = new FreqDictionary
        {
            { 125, 2.5 },
            { 250, 2.5 },
            { 500, 2.5 },
            { 1000, 7.5 },
            { 2000, 12.5 },
            { 4000, 17.5 },
            { 8000, 7.5 },
        };

        /// <summary>
        /// Copies the target's third-octave output spectrum for one side and input level into a
        /// sorted frequency list, so the interpolation below can walk it in ascending order.
        /// </summary>
        FreqDictionary GetTarget (FittingSide side, PRINOZO.VirtualFitting.ComponentFramework.Data.InputLevelCategory inputLevel)
        {
            var target = new FreqDictionary();

            var st = _getTarget(side)[inputLevel].GetOutputSpectrum(Bandwidth.ThirdOctave);
            foreach (var p in st)
            {
                // The indexer is used instead of Add, so a repeated frequency overwrites the
                // earlier value instead of throwing.
                target[p.Key] = p.Value;
            }
            return target;
        }

        /// <summary>
        /// Produces a measured-looking ISTS curve that follows the fitting target. When
        /// isInitialMeasurement is true the curve sits 4 dB below the target, which leaves room for
        /// a later adjustment to close the gap. After that it sits on the target. Noise of up to ±2
        /// dB is added at each third-octave frequency.
        /// </summary>
        public FreqDictionary GenerateISTSCurve(FittingSide side, InputLevelCategory inputLevel, bool isInitialMeasurement)
        {
            // *** Base motivation is fitting target. *** //
            Random rand = new Random();

            var target = GetTarget(side, inputLevel);

            var data = new FreqDictionary();
            foreach (var f in SpectrumDefinition.ThirdOctave.Frequencies)
            {
                // The offset is added to both neighbouring points, so it moves the whole
                // interpolated curve evenly. For example, neighbours of 60 and 70 become 56 and
                // 66.
                double baseValue = GetInterpolatedISTSValue(f, target, isInitialMeasurement ? -4 : 0);
                // NextDouble() * 4.0 - 2.0 spans [-2, 2), twice the spread used for the REUG and
                // calibration curves.
                double addNoise = (rand.NextDouble() * 4.0) - 2.0;
                data.Add(f, baseValue + addNoise);
            }
            return data;
        }

        /// <summary>
        /// Linear interpolation over a curve sorted by frequency. An exact key is returned as it
        /// stands. Outside the curve's range the result is 0.0.
        /// </summary>
        private double GetInterpolatedValue(int frequency, FreqDictionary baseCurve)
        {
            if (baseCurve.ContainsKey(frequency))
                return baseCurve[frequency];

            int belowFrequency = -1;
            int aboveFrequency = -1;
            double valueBelow = 0.0;
            double valueAbove = 0.0;
            // Since SortedList walks keys in ascending order, below ends as the last key under the
            // frequency, and above is the first key over it because of the == -1 guard.
            foreach (var pair in baseCurve)
            {
                if (pair.Key < frequency)
                {
                    belowFrequency = pair.Key;
                    valueBelow = pair.Value;
                }
                else if (pair.Key > frequency && aboveFrequency == -1)
                {
                    aboveFrequency = pair.Key;
                    valueAbove = pair.Value;
                }
            }

            // A frequency below the first key or above the last key has no neighbour on one side.
            if (belowFrequency == -1 || aboveFrequency == -1)
                return 0.0;

            // For 3000 Hz in _baseREUG the slope is (17.5 - 12.5) / (4000 - 2000) = 0.0025, and
            // the result is 12.5 + 0.0025 * 1000 = 15.0.
            double changeInFreq = aboveFrequency - belowFrequency;
            double changeInVal = valueAbove - valueBelow;
            double slope = changeInVal / changeInFreq;
            return valueBelow + slope * (frequency - belowFrequency);
        }

        /// <summary>
        /// Interpolates a target curve with the offset already added to each neighbour. Unlike
        /// GetInterpolatedValue there is no exact-key lookup. A key equal to the frequency passes
        /// neither test, so even then the value comes from the keys on each side of it.
        /// </summary>
        private double GetInterpolatedISTSValue(int frequency, FreqDictionary baseREAR, double offsetFromTarget)
        {
            int belowFrequency = -1;
            int aboveFrequency = -1;
            double valueBelow = 0.0;
            double valueAbove = 0.0;
            foreach (var pair in baseREAR)
            {
                if (pair.Key < frequency)
                {
                    belowFrequency = pair.Key;
                    valueBelow = pair.Value + offsetFromTarget;
                }
                else if (pair.Key > frequency && aboveFrequency == -1)
                {
                    aboveFrequency = pair.Key;
                    valueAbove = pair.Value + offsetFromTarget;
                }
            }

            // Outside the target's frequency range, or for an empty target, the result is a flat
            // 20 plus the offset. So an initial measurement gives 16 there.
            if (belowFrequency == -1 || aboveFrequency == -1)
                return 20.0 + offsetFromTarget;

            double changeInFreq = aboveFrequency - belowFrequency;
            double changeInVal = valueAbove - valueBelow;
            double slope = changeInVal / changeInFreq;
            return valueBelow + slope * (frequency - belowFrequency);
        }
    }

    /// <summary>
    /// Base class for all simple simulated REM tool operations.
    /// </summary>
    public abstract class SimpleSimulatedRemOperation : RemOperation
    {
        /// <summary>
        /// Gives every simulated operation access to the shared tool, for its MeasureSide,
        /// InputLevels, Launch and curve generators.
        /// </summary>
        protected SimpleSimulatedRemTool Tool { get; }

        protected SimpleSimulatedRemOperation(SimpleSimulatedRemTool tool)
        {
            this.Tool = tool;
        }
    }
}
