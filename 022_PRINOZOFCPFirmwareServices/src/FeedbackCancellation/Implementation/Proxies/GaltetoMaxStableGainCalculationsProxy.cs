/*
 * Runs the Galteto max stable gain calculation behind the IMaxStableGainCalculations and
 * IFBCInitAndMSGCalculation interfaces, each with its own private calculator. The filter-based
 * calculator throws on every call, so the work goes through FBCInitAndMSGCalculator. Its method
 * packs the measured responses and calibration curves into jagged arrays, allocates fixed-size
 * output buffers and hands them by ref to MsgPred_Estimate. It then turns the success flags into a
 * validity value and wraps the filled buffers, the bulk delay and the estimator's feedback path
 * vectors in a MaxStableGainResults. The limit flag is passed to each call, not read from the
 * LimitFeedbackOnCurve property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies
{
    /// <summary>
    /// Proxy for the Galteto chip family. Only the FBC init and MSG path computes anything; the plain
    /// MSG calculator always throws.
    /// </summary>
    public class GaltetoMaxStableGainCalculationsProxy : IMaxStableGainCalculations, IFBCInitAndMSGCalculation
    {
        /// <summary>
        /// Backing field for LimitFeedbackOnCurve; the constructor sets it to false.
        /// </summary>
        private bool _limitFeedbbackOnCurve;
        public bool LimitFeedbackOnCurve { get { return _limitFeedbbackOnCurve; } set { _limitFeedbbackOnCurve = value; } }

        /// <summary>
        /// Each proxy instance owns one calculator of each kind, created with the instance and
        /// returned by the properties below.
        /// </summary>
        private GaltetoMaxStableGainCalculator _msgCalculator = new GaltetoMaxStableGainCalculator();
        private GaltetoFBCInitAndMSGCalculator _fbcInitAndMsgCalculator = new GaltetoFBCInitAndMSGCalculator();
        public GaltetoMaxStableGainCalculationsProxy()
        {
            _limitFeedbbackOnCurve = false;
        }
        public IMaxStableGainCalculator MaxStableGainCalculator { get { return _msgCalculator; } }
        public IFBCInitAndMSGCalculator FBCInitAndMSGCalculator { get { return _fbcInitAndMsgCalculator; } }


        /// <summary>
        /// Stub for the older filter-based interface. Galteto needs the full measured inputs, so
        /// callers must use FBCInitAndMSGCalculator instead.
        /// </summary>
        private class GaltetoMaxStableGainCalculator : IMaxStableGainCalculator
        {
            /// <summary>
            /// Throws NotImplementedException whatever the arguments, so a caller holding only
            /// IMaxStableGainCalculations gets no result.
            /// </summary>
            public MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(bool limitFeedbackOnCurve, double[][] timeDomainFilters, double[] calReceiverLinearity)
            {
                throw new NotImplementedException("GaltetoMaxStableGainCalculationsProxy does not support IMaxStableGainCalculations directly, Cast to IFBCInitAndMSGCalculation");
            }
        }


        private class GaltetoFBCInitAndMSGCalculator : IFBCInitAndMSGCalculator
        {
            public MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(bool limitFeedbackOnCurve, MaxStableGainInputs maxStableGainInputData)
            {
                double[][] frdmslData;
                // Picks the measurement layout. Without a front dipole response the rows are
                // stimulus, omni and directional. With one they are stimulus, omni, front dipole
                // and rear dipole, and the directional response is left out.
                if (maxStableGainInputData.MeasuredFrontDipoleResponse == null)
                {
                    frdmslData = new double[3][];
                    frdmslData[0] = maxStableGainInputData.Stimulus.AsArray();
                    frdmslData[1] = maxStableGainInputData.MeasuredOmniResponse.AsArray();
                    frdmslData[2] = maxStableGainInputData.MeasuredDirResponse.AsArray();
                }
                else
                {
                    frdmslData = new double[4][];
                    frdmslData[0] = maxStableGainInputData.Stimulus.AsArray();
                    frdmslData[1] = maxStableGainInputData.MeasuredOmniResponse.AsArray();
                    frdmslData[2] = maxStableGainInputData.MeasuredFrontDipoleResponse.AsArray();
                    frdmslData[3] = maxStableGainInputData.MeasuredRearDipoleResponse.AsArray();
                }
                // A null SteeringVector or GainCompVector gives a null array here, and a null
                // steering array makes the constructor choice below skip the steering variant.
                double[] dModelSteering = maxStableGainInputData.SteeringVector?.AsArray();
                double[] dInputGainComp = maxStableGainInputData.GainCompVector?.AsArray();
                double dBetaInit = maxStableGainInputData.BetaInit;
                // Only rows 0 and 1, output and microphone calibration in dB, are filled; rows 2
                // and 3 stay null.
                double[][] params1 = new double[4][];
                params1[0] = maxStableGainInputData.OutputCalibrationdB.AsArray();
                params1[1] = maxStableGainInputData.MicrophoneFrequencyResponseCalibrationdB.AsArray();
                uint nBulkDelay = maxStableGainInputData.nBulkDelay;
                bool[] successValue = new bool[16]; // 16 is SUCCESS_LENGTH - Immutable constant
                // Row 0 holds one update flag per filter tap and row 1 holds nCoefRound in its
                // first slot. The array goes to the estimator by ref and is read into the result
                // afterwards.
                double[][] paramOut = new double[2][];
                for (int i = 0; i < 2; i++)
                {
                    paramOut[i] = new double[96]; // 96 is MAX_FILTER_FIR - Immutable constant
                }
                // N.B. There is no audit here.
                uint[] tempArray = maxStableGainInputData.NWhichTapToUpdate.AsArray();
                // Copies at most 96 entries, mapping exactly 1 to 1.0 and anything else to 0.0.
                // For example, {1, 0, 2} makes row 0 start 1, 0, 0. Taps past the input length
                // stay 0, and entries past 96 are dropped.
                for (uint i = 0; i < Math.Min(tempArray.Length, 96); i++) // 96 is MAX_FILTER_FIR - Immutable constant
                {
                    paramOut[0][i] = Convert.ToDouble(tempArray[i] == 1);
                }
                paramOut[1][0] = Convert.ToDouble(maxStableGainInputData.nCoefRound);
                // Zeroed buffers of 76 values that the estimator fills through ref parameters and
                // that go straight into the result.
                double[] residualEstimate = new double[76]; // 76 is modelResFIlterLength - Immutable constant
                double[] omniFeedbackPathVector = new double[76]; // 76 is kNumberNlmsTaps - Immutable constant
                double[] directionalFeedbackPathVector = new double[76]; // 76 is kNumberNlmsTaps - Immutable constant
                double[] frontFeedbackPathVector = new double[76]; // 76 is kNumberNlmsTaps - Immutable constant
                double[] rearFeedbackPathVector = new double[76]; // 76 is kNumberNlmsTaps - Immutable constant

                // The constructor is chosen by precedence: a steering vector wins even when a
                // front dipole response exists, then the JMA dipole weights, then the basic form
                // with no extra model data.
                MsgPred_Estimate methodCalls = null;
                if (dModelSteering != null)
                  methodCalls = new MsgPred_Estimate(frdmslData, params1, dModelSteering, dInputGainComp, dBetaInit, maxStableGainInputData.StimulusLeveldBFS, limitFeedbackOnCurve, ref nBulkDelay,
                      ref paramOut, ref residualEstimate, ref directionalFeedbackPathVector, ref omniFeedbackPathVector, ref rearFeedbackPathVector, ref frontFeedbackPathVector, ref successValue);
                else if (maxStableGainInputData.MeasuredFrontDipoleResponse != null)
                  methodCalls = new MsgPred_Estimate(frdmslData, params1, maxStableGainInputData.JMAOmniWeights.AsArray(), maxStableGainInputData.JMAFrontDipoleWeights.AsArray(), maxStableGainInputData.JMARearDipoleWeights.AsArray(), maxStableGainInputData.StimulusLeveldBFS, limitFeedbackOnCurve, 
                      ref nBulkDelay, ref paramOut, ref residualEstimate, ref directionalFeedbackPathVector, ref omniFeedbackPathVector, ref rearFeedbackPathVector, ref frontFeedbackPathVector, ref successValue);
                else
                    methodCalls = new MsgPred_Estimate(frdmslData, params1, maxStableGainInputData.StimulusLeveldBFS, limitFeedbackOnCurve, ref nBulkDelay, ref paramOut,
                        ref residualEstimate, ref directionalFeedbackPathVector, ref omniFeedbackPathVector, ref rearFeedbackPathVector, ref frontFeedbackPathVector, ref successValue);
                
                // Validity is read from the success flags the estimator wrote, before the results
                // are assembled.
                MaxStableGainValidity maxStableGainValidity = LF_DetermineValidity(successValue);
                double[] msgCoefficientsDb = methodCalls.ErledB;
                // nBulkDelay and paramOut carry whatever the estimator wrote back through ref.
                var result = new MaxStableGainResults(methodCalls.TimeDomainFilter, nBulkDelay, paramOut, directionalFeedbackPathVector, rearFeedbackPathVector, residualEstimate, 
                  omniFeedbackPathVector, frontFeedbackPathVector, maxStableGainValidity, successValue, msgCoefficientsDb)
                {
                  ResidualNlmsCoefficient = methodCalls.GetNlmsCoefficient
                };
                // ImpulseResponseVectors always starts with the omni path. The front and rear
                // paths follow when the front path is not all zero by the LC_NONZERO_VALUE check.
                // Otherwise the directional path follows when it passes that check, giving one,
                // two or three vectors.
                var feedbackPath = new List<float[]>();
                feedbackPath.Add(methodCalls.OmniFeedbackPathVector.array);
                if (!methodCalls.FrontFeedbackPathVector.FloatCheckAllZeroVector(methodCalls.FrontFeedbackPathVector.GetLength, PRINOZO.Common.EAModel.SharedCalculations.MsgPred_EstimateMSG.LC_NONZERO_VALUE)) 
                {
                    feedbackPath.Add(methodCalls.FrontFeedbackPathVector.array);
                    feedbackPath.Add(methodCalls.RearFeedbackPathVector.array);
                }
                else if (!methodCalls.DirectionalFeedbackPathVector.FloatCheckAllZeroVector(methodCalls.FrontFeedbackPathVector.GetLength, PRINOZO.Common.EAModel.SharedCalculations.MsgPred_EstimateMSG.LC_NONZERO_VALUE))
                {
                    feedbackPath.Add(methodCalls.DirectionalFeedbackPathVector.array);
                }
                result.ImpulseResponseVectors = feedbackPath.ToArray();
                return result;
            }

            /// <summary>
            /// Returns Invalid when the OverallSuccess built from the flags reports not Valid,
            /// otherwise Valid.
            /// </summary>
            private static MaxStableGainValidity LF_DetermineValidity(bool[] successValue)
            {
                var OverallSuccessResult = new PRINOZO.Common.EAModel.SharedCalculations.OverallSuccess(successValue);
                if (!OverallSuccessResult.Valid())
                {
                    return MaxStableGainValidity.Invalid; 
                }
                return MaxStableGainValidity.Valid;
            }
        }
    }
}
