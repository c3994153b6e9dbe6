/*
 * Strategy classes for feedback-cancellation initialization, each driven through an adapter
 * interface. The read strategies build a MaxStableGainInputs object from values the adapter holds,
 * such as normalized static filter coefficients, calibration arrays and the noise level. The
 * process strategies run adapter.Calculations on the adapter. When the result is Valid, they write
 * the bulk delay, both static filters and several flags back to the adapter, and the Common and
 * GaltetoJMA variants also fill the 16-entry MSG arrays. The retry strategies handle a failed run:
 * CommonRetry allows one extra attempt at a raised noise level, tracked through the adapter's
 * SecondAttempt flag, while NoRetry reports failure at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.Parameters.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Builds calculation inputs for omni and directional responses. The calibration curves are
    /// copied from the adapter, the stimulus is empty and the bulk delay is fixed at zero.
    /// </summary>
    public class CommonReadCalculationResult : IReadCalculationResultStrategy
    {
        public MaxStableGainInputs exec(IReadCalculationResultAdapter adapter)
        {
            if(adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            // The stored coefficients are scaled by 2 to the minus normalization exponent. For
            // example, an exponent of 3 gives a factor of 0.125, so a stored 4000 becomes 500.
            var omniNormalizationFactor = Math.Pow(2, -adapter.CalFBCStaticFilterNormalization);
            // Select is deferred, so the adapter sequences are only read when ToArray runs inside
            // the initializer below.
            var measuredOmniResponse = adapter.CalFBCStaticFilter.Select(x => x * omniNormalizationFactor);

            var dirNormalizationFactor = Math.Pow(2, -adapter.CalDirFBCStaticFilterNormalization);
            var measuredDirResponse = adapter.CalDirFBCStaticFilter.Select(x => x * dirNormalizationFactor);

            // The stimulus is passed as an empty array, not as null.
            var hum = new double[0];

            // Select(x => x) followed by ToArray gives the inputs their own arrays, so changes to
            // the adapter arrays after this call do not reach the inputs.
            var outputCalibrationDB = adapter.CalReceiverLinearity.Select(x => x);

            var microphoneCalibrationDb = adapter.CalMicrophoneLinearity.Select(x => x);
            uint bulkDelay = 0;
            // Two taps are updated when the two-tap filter is enabled, otherwise three.
            uint nTapsToUpdate = (uint)(adapter.FBCTwoTapFilterEnable ? 2 : 3);

            var inputs =  new MaxStableGainInputs
            {
                StimulusLeveldBFS = adapter.NoiseGeneratorLevel,
                OutputCalibrationdB = outputCalibrationDB.ToArray(),
                MicrophoneFrequencyResponseCalibrationdB = microphoneCalibrationDb.ToArray(),
                nBulkDelay = bulkDelay,
                nTapToUpdate = nTapsToUpdate,
                MeasuredOmniResponse = measuredOmniResponse.ToArray(),
                MeasuredDirResponse = measuredDirResponse.ToArray(),
                Stimulus = hum
            };

            return inputs;
        }
    }

}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Applies a valid calculation result to the adapter, including the four MSG curves sampled at
    /// 16 fixed frequencies. An invalid result leaves the adapter unchanged.
    /// </summary>
    public class CommonProcessFeedbackCancellationResults<T> : IProcessFeedbackCancellationResultsStrategy<T>
    {
        /// <summary>
        /// Validates the FBC Initialization Results to determine if they should be used. If they are use, the FBC
        /// Static Filters will be loaded from the result. The LowFrequencyFilters are not loaded.
        /// </summary>
        public async Task<bool> ProcessInitializationResultsAsync(IProcessFeedbackCancellationResultsAdapter<T> adapter, IFBCDiagnosticData diagnostics = null)
        {
            if(adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            // The adapter supplies the calculation delegate and is also its argument, so the
            // calculation reads its inputs from the same object that receives the results below.
            var results = adapter.Calculations(adapter);
            // Diagnostics are filled before the validity check, so they also record invalid
            // results.
            diagnostics?.PopulateWith(results);

            if (results.Validity == MaxStableGainValidity.Valid)
            {
                if (adapter.FBCInitializationComplete)
                {
                    //Set the init complete flag and commit to the instrument. The other filters will not be updated.
                    adapter.FBCInitializationComplete = false;
                    adapter.ParameterAccess.WriteValues(new DigitalInstrumentValues(adapter.Serializer.GetParameterValues(adapter.PostFbcParameters)), MirroredParameterOption.UpdateAll, true);
                    await adapter.ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
                    await adapter.LegacyRefreshMemoryCommand.RefreshMemoryAsync(0).ConfigureAwait(false);
                }

                adapter.FBCInitializationComplete = true;
                adapter.CalFBCFilterDelay = (int) results.BulkDelay;
                // SubBandFilters index 0 feeds the omni static filter and index 1 feeds the
                // directional one, each copied into a new array.
                adapter.CalFBCStaticFilter = results.SubBandFilters[0].Select(x => x).ToArray();
                adapter.CalDirFBCStaticFilter = results.SubBandFilters[1].Select(x => x).ToArray();
                adapter.FeedbackCancellerAutoDelayEnable = false;
                adapter.FBCInitAttempted = true;


                // These are the 16 frequencies in Hz whose MSG values are stored; position j in
                // this list is slot j in the FBCMSG arrays.
                var p = new List<int> { 200, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500 };
                var msgIndex = new List<int>();
                // Collects the positions in FrequencyHz whose value, truncated to int, is in the
                // list. For example, 999.9 truncates to 999 and is not matched. The indices come
                // out in FrequencyHz order.
                for (var j = 0; j < results.FrequencyHz.Count; j++)
                {
                    if (p.Contains((int)results.FrequencyHz[j]))
                        msgIndex.Add(j);
                }
                // Slot j takes the j-th matched index, so the pairing is correct only when
                // FrequencyHz lists these frequencies in ascending order, once each. Every slot
                // needs a match, because with fewer than 16 matches msgIndex[j] is out of range.
                for (var j = 0; j < p.Count; j++)
                {
                    // The cast truncates toward zero, so 12.7 becomes 12 and -3.9 becomes -3.
                    adapter.FBCMSGOmniOff[j] = (int)results.FbcOffOmniCurve[msgIndex[j]];
                    adapter.FBCMSGOmniOn[j] = (int)results.FbcOnOmniCurve[msgIndex[j]];
                    adapter.FBCMSGDirOff[j] = (int)results.FbcOffDirectionalCurve[msgIndex[j]];
                    adapter.FBCMSGDirOn[j] = (int)results.FbcOnDirectionalCurve[msgIndex[j]];
                }
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Allows exactly one retry, using SecondAttempt as a two-state toggle. The first call sets the
    /// flag, raises the noise level, restores the initial parameters and runs again. A call made
    /// while the flag is set clears it and returns failure, so the next failure after that starts
    /// the cycle over.
    /// </summary>
    public class CommonRetry<T> : IRetryStrategy<T>
    {
        public async Task<FeedbackCancellationResult> ExecuteAndRetryOnErrorAsync(IRetryAdapter<T> adapter, CancellationToken cancellationToken)
        {
            if(adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            if (adapter.SecondAttempt)
            {
                // The flag is cleared before failure is returned, so a later, separate run can
                // retry again.
                adapter.SecondAttempt = false;
                return new FeedbackCancellationResult { Successful = false };
            }

            // The flag is set before the retry runs, so a failure during that run ends up in the
            // branch above.
            adapter.SecondAttempt = true;

            // Without noise level access, the retry runs at the unchanged noise level.
            if (adapter.NoiseGeneratorLevelAccess != null)
            {
                adapter.NoiseGeneratorLevelAccess.IncreaseNoiseLevel();
                await adapter.NoiseGeneratorLevelAccess.WriteCurrentValueAsync(false).ConfigureAwait(false);
            }

            // The initial parameter snapshot is written to the instrument and committed, so the
            // retry starts from the same settings as the first attempt.
            var values = new DigitalInstrumentValues(adapter.Serializer().GetParameterValues(adapter.InitialParameters));
            adapter.ParameterAccess.WriteValues(values, MirroredParameterOption.UpdateAll, false);
            await adapter.ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            // The retry result is returned unchanged; false is passed as the first argument to
            // mark that this is not the initial entry.
            return await adapter.Retry(false, cancellationToken).ConfigureAwait(false);
        }
    }
}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Reports failure at once, without reading the adapter, checking it for null or changing any
    /// state.
    /// </summary>
    public class NoRetry<T> : IRetryStrategy<T>
    {
        public Task<FeedbackCancellationResult> ExecuteAndRetryOnErrorAsync(IRetryAdapter<T> adapter, CancellationToken cancellationToken)
        {
            return Task.FromResult(new FeedbackCancellationResult { Successful = false });
        }
    }
}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Applies a valid result only to the delay, the static filters and the flags. It writes
    /// nothing to the instrument and fills no MSG arrays, and it completes synchronously through
    /// Task.FromResult.
    /// </summary>
    public class RoxoProcessFeedbackCancellationResults<T> : IProcessFeedbackCancellationResultsStrategy<T>
    {
        public Task<bool> ProcessInitializationResultsAsync(IProcessFeedbackCancellationResultsAdapter<T> adapter, IFBCDiagnosticData diagnostics = null)
        {
            if(adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            var results = adapter.Calculations(adapter);

            if (results.Validity == MaxStableGainValidity.Valid)
            {
                adapter.FBCInitializationComplete = true;
                adapter.CalFBCFilterDelay = (int) results.BulkDelay;
                adapter.CalFBCStaticFilter = results.SubBandFilters[0].Select(x => x).ToArray();
                adapter.CalDirFBCStaticFilter = results.SubBandFilters[1].Select(x => x).ToArray();
                adapter.FeedbackCancellerAutoDelayEnable = false;
                adapter.FBCInitAttempted = true;
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
    }
}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Builds inputs that contain only the two measured responses. Each one is a slice of
    /// FBCReserved followed by the matching static filter; all other input fields keep their
    /// defaults.
    /// </summary>
    public class RoxoReadCalculationResult : IReadCalculationResultStrategy
    {
        public MaxStableGainInputs exec(IReadCalculationResultAdapter adapter)
        {
            if(adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            // With FBCReserved holding r0 to r7, the omni response is r0 to r3 followed by the
            // omni filter, and the directional response is r4 to r7 followed by the directional
            // filter. Skip(4) takes every reserved value from index 4 onward.
            return new MaxStableGainInputs
            {
                MeasuredOmniResponse = adapter.FBCReserved.Take(4).Concat(adapter.CalFBCStaticFilter).ToArray(),
                MeasuredDirResponse = adapter.FBCReserved.Skip(4).Concat(adapter.CalDirFBCStaticFilter).ToArray()
            };
        }
    }
}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Works like the Common processing strategy, but first lowers all four MSG curves by
    /// JMAWeightShift, and it writes PostFbcParameters with false as the last WriteValues argument
    /// instead of true.
    /// </summary>
    public class GaltetoJMAProcessFeedbackCancellationResults<T> : IProcessFeedbackCancellationResultsStrategy<T>
    {
        /// <summary>
        /// Validates the FBC Initialization Results to determine if they should be used. If they are use, the FBC
        /// Static Filters will be loaded from the result. The LowFrequencyFilters are not loaded.
        /// </summary>
        public async Task<bool> ProcessInitializationResultsAsync(IProcessFeedbackCancellationResultsAdapter<T> adapter, IFBCDiagnosticData diagnostics = null)
        {
            if(adapter == null)
                throw new ArgumentNullException(nameof(adapter));

            var results = adapter.Calculations(adapter);
            diagnostics?.PopulateWith(results);

            if (results.Validity == MaxStableGainValidity.Valid)
            {
                if (adapter.FBCInitializationComplete)
                {
                    //Set the init complete flag and commit to the instrument. The other filters will not be updated.
                    adapter.FBCInitializationComplete = false;
                    adapter.ParameterAccess.WriteValues(new DigitalInstrumentValues(adapter.Serializer.GetParameterValues(adapter.PostFbcParameters)), MirroredParameterOption.UpdateAll, false);
                    await adapter.ParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
                    await adapter.LegacyRefreshMemoryCommand.RefreshMemoryAsync(0).ConfigureAwait(false);
                }

                // The curves in results are changed in place before they are sampled into the MSG
                // arrays below.
                AdjustMaxStableGainResultsForJMAWeightShift(results, adapter.JMAWeightShift);

                adapter.FBCInitializationComplete = true;
                adapter.CalFBCFilterDelay = (int) results.BulkDelay;
                adapter.CalFBCStaticFilter = results.SubBandFilters[0].Select(x =>  x).ToArray();
                adapter.CalDirFBCStaticFilter = results.SubBandFilters[1].Select(x => x).ToArray();
                adapter.FeedbackCancellerAutoDelayEnable = false;
                adapter.FBCInitAttempted = true;

                var p = new List<int>{200, 500, 1000, 1500, 2000, 2500, 3000, 3500, 4000, 4500, 5000, 5500, 6000, 6500, 7000, 7500};
                var msgIndex = new List<int>();
                for (int j = 0; j < results.FrequencyHz.Count; j++)
                {
                    if (p.Contains((int)results.FrequencyHz[j]))
                        msgIndex.Add(j);
                }
                // Slot j reads the j-th matched index, which needs every listed frequency present
                // in ascending FrequencyHz order; the cast to int truncates the shifted value.
                for (int j = 0; j < p.Count; j++)
                {
                    adapter.FBCMSGOmniOff[j] = (int)results.FbcOffOmniCurve[msgIndex[j]];
                    adapter.FBCMSGOmniOn[j] = (int)results.FbcOnOmniCurve[msgIndex[j]];
                    adapter.FBCMSGDirOff[j] = (int)results.FbcOffDirectionalCurve[msgIndex[j]];
                    adapter.FBCMSGDirOn[j] = (int)results.FbcOnDirectionalCurve[msgIndex[j]];
                }

                return true;
            }

            return false;
        }

        /// <summary>By adjusting all of these MSG parameters, this should result in the same amount of stability margin but at a different weight shift.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="jmaWeightShift"></param>
        private static void AdjustMaxStableGainResultsForJMAWeightShift(MaxStableGainResults results,
                                                                        int jmaWeightShift)
        {
            // A shift of 6 turns a curve value of 30.4 into 24.4, which is later stored as 24.
            Func<double, double> subtractWeightShift = x => x - jmaWeightShift;

            ModifyCurve(results.FbcOnDirectionalCurve, subtractWeightShift);
            ModifyCurve(results.FbcOffDirectionalCurve, subtractWeightShift);
            ModifyCurve(results.FbcOnOmniCurve, subtractWeightShift);
            ModifyCurve(results.FbcOffOmniCurve, subtractWeightShift);
        }

        /// <summary>
        /// Replaces each element of the array with f applied to it, so the caller's array is
        /// modified.
        /// </summary>
        private static void ModifyCurve(double[] curve, Func<double, double> f)
        {
            for (int i = 0; i < curve.Length; i++)
            {
                curve[i] = f(curve[i]);
            }
        }
    }
}

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation
{
    /// <summary>
    /// Builds three normalized responses (omni, front dipole and rear dipole) together with the JMA
    /// weights, which are scaled by a power of two derived from JMAWeightShift. The calibration
    /// arrays are set to zeros.
    /// </summary>
    public class GaltetoJMAReadCalculationResult : IReadCalculationResultStrategy
    {
        public MaxStableGainInputs exec(IReadCalculationResultAdapter adapter)
        {
            // This throws ArgumentException, not the ArgumentNullException that the other
            // strategies throw.
            if(adapter == null)
                throw new ArgumentException("adapter can not be null");

            //Assuming we're good to go, apply the custom weight shift to the filter weights.

            var omniNormalizationFactor = Math.Pow(2, -adapter.CalFBCStaticFilterNormalization);
            // Each response uses its own normalization exponent; the factor is 2 to the minus that
            // exponent.
            var measuredOmniResponse = adapter.CalFBCStaticFilter.Select(x => x * omniNormalizationFactor);

            var dirNormalizationFactor = Math.Pow(2, -adapter.CalDirFBCStaticFilterNormalization);
            var measuredFrontDipoleResponse = adapter.CalDirFBCStaticFilter.Select(x => x * dirNormalizationFactor);

            var dir2NormalizationFactor = Math.Pow(2, -adapter.CalDir2FBCStaticFilterNormalization);
            var measuredRearDipoleResponse = adapter.CalDir2FBCStaticFilter.Select(x => x * dir2NormalizationFactor);

            // The stimulus is empty, and ToArray in the initializer gives another empty array.
            var hum = new double[0];

            // Both calibration inputs are 16 zeros, not values read from the adapter.
            var outputCalibrationDB = new double[16];

            var microphoneCalibrationDb = new double[16];

            // The shift is divided by 6.02, floored and used as a power of two. For example, 13
            // gives 2.16, floored to 2, so the factor is 4; -1 gives -0.17, floored to -1, so the
            // factor is 0.5.
            var custJmaAdjustment = Math.Pow(2, Math.Floor(adapter.JMAWeightShift / 6.02));
            var inputOmniWeights = adapter.JMAOmniWeights.Select(x => x * custJmaAdjustment);
            var inputFrontDipoleWeights = adapter.JMAFrontDipoleWeights.Select(x => x * custJmaAdjustment);
            var inputRearDipoleWeights = adapter.JMARearDipoleWeights.Select(x => x * custJmaAdjustment);

            // MeasuredDirResponse is not set here; the directional data goes into the front and
            // rear dipole fields.
            return new MaxStableGainInputs
            {
                StimulusLeveldBFS = adapter.NoiseGeneratorLevel,
                OutputCalibrationdB = outputCalibrationDB.ToArray(),
                MicrophoneFrequencyResponseCalibrationdB = microphoneCalibrationDb.ToArray(),
                nBulkDelay = 0,
                nTapToUpdate = (uint)(adapter.FBCTwoTapFilterEnable ? 2 : 3),
                MeasuredOmniResponse = measuredOmniResponse.ToArray(),
                MeasuredFrontDipoleResponse = measuredFrontDipoleResponse.ToArray(),
                MeasuredRearDipoleResponse = measuredRearDipoleResponse.ToArray(),
                Stimulus = hum.ToArray(),
                JMAOmniWeights = inputOmniWeights.ToArray(),
                JMAFrontDipoleWeights = inputFrontDipoleWeights.ToArray(),
                JMARearDipoleWeights = inputRearDipoleWeights.ToArray()
            };
        }
    }
}
