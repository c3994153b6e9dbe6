/*
 * Wraps a nested calculator that runs the maximum-stable-gain estimate and packs its outputs into
 * a MaxStableGainResults. GenerateCurvesFiltersAndBulkDelay allocates fixed-size output buffers
 * and hands them by ref to a MsgPred_Estimate constructor. It then reduces the success flags to
 * one validity value and builds the result from the buffers, the filters passed in, the flags and
 * the estimate's ErledB. The calculator takes its limit flag as a method argument, so the proxy's
 * LimitFeedbackOnCurve only matters to code that reads it and forwards it.
 */
using PRINOZO.Common.EAModel.AcousticTranslations.Implementation;
using PRINOZO.Common.EAModel.SharedCalculations;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies
{
    public class RoxoMaxStableGainCalculationsProxy : IMaxStableGainCalculations
    {
        private bool _limitFeedbbackOnCurve;

        public bool LimitFeedbackOnCurve
        {
            get => _limitFeedbbackOnCurve;
            set => _limitFeedbbackOnCurve = value;
        }

        /// <summary>
        /// One calculator is created per proxy and returned on every read of
        /// MaxStableGainCalculator; the nested class has no fields, so repeated calls share no
        /// state through it.
        /// </summary>
        private readonly RoxoMaxStableGainCalculator _msgCalculator=new RoxoMaxStableGainCalculator();
        public RoxoMaxStableGainCalculationsProxy()
        {
            _limitFeedbbackOnCurve = false;
        }

        public IMaxStableGainCalculator MaxStableGainCalculator => _msgCalculator;

        private class RoxoMaxStableGainCalculator : IMaxStableGainCalculator
        {
            public MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(bool limitFeedbackOnCurve, double[][] timeDomainFilters, double[] calReceiverLinearity)
            {
                // These buffers are sized here and passed by ref, so MsgPred_Estimate may fill
                // them in place or assign new arrays; the result reads whatever each variable
                // holds after the call.
                uint     anbnIter = 0;
                bool[] calSuccess = new bool[16];
                double[][]  feedbackMarginOnCurve = new double[2][];
                for (int i = 0; i < 2; i++)
                    feedbackMarginOnCurve[i] = new double[64];

                double[] frequencyShapedTargetDb = new double[78];
                double[] uFreqShapedOnCurveMSGdB = new double[78];
                double[] combinedFlatBandwidthGainEstimate = new double[78];
                double[] combinedFlatBandwidthBandLimited = new double[78];
                double[] msgRdbOnCurve = new double[78];

                var msgPredEstimate = new MsgPred_Estimate(timeDomainFilters, calReceiverLinearity, limitFeedbackOnCurve, ref anbnIter, ref feedbackMarginOnCurve, ref combinedFlatBandwidthGainEstimate, ref frequencyShapedTargetDb, ref combinedFlatBandwidthBandLimited, ref msgRdbOnCurve, ref uFreqShapedOnCurveMSGdB, ref calSuccess);

                // Validity comes only from the calSuccess flags: Invalid when OverallSuccess
                // reports not valid, otherwise Valid.
                var validity = LF_DetermineValidity(calSuccess);

                var erleDb = msgPredEstimate.ErledB;

                return new MaxStableGainResults(timeDomainFilters,anbnIter, feedbackMarginOnCurve, frequencyShapedTargetDb, msgRdbOnCurve, combinedFlatBandwidthGainEstimate, combinedFlatBandwidthBandLimited,uFreqShapedOnCurveMSGdB, validity, calSuccess,erleDb);
            }

            private static MaxStableGainValidity LF_DetermineValidity(bool[] successValue)
            {
                var overallSuccess = new OverallSuccess(successValue);

                if (!overallSuccess.Valid())
                {
                    return MaxStableGainValidity.Invalid;
                }

                return MaxStableGainValidity.Valid;
            }
        }
    }
}
