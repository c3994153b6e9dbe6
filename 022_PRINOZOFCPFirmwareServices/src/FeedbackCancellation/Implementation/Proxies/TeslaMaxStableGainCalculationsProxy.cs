/*
 * Offers the same two calculator interfaces as the Galteto proxy, but both calculators throw
 * NotImplementedException, so every call to GenerateCurvesFiltersAndBulkDelay fails; the only
 * state is the LimitFeedbackOnCurve flag, false after construction.
 */
using System;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;


namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies
{
    public class TeslaMaxStableGainCalculationsProxy : IMaxStableGainCalculations, IFBCInitAndMSGCalculation
    {
        private bool _limitFeedbakcCurve;

        private TeslaMaxStableGainCalculator _msgCalculator = new TeslaMaxStableGainCalculator();
        private TeslaFbcInitAndMsgCalculator _fbcInitAndMsgCalculator = new TeslaFbcInitAndMsgCalculator();

        public TeslaMaxStableGainCalculationsProxy()
        {
            _limitFeedbakcCurve = false;
        }

        /// <summary>
        /// Only stored here; neither nested calculator reads this flag, which callers pass to each
        /// method directly.
        /// </summary>
        public bool LimitFeedbackOnCurve { get { return _limitFeedbakcCurve; } set { _limitFeedbakcCurve = value; } }

        public IFBCInitAndMSGCalculator FBCInitAndMSGCalculator { get { return _fbcInitAndMsgCalculator; } }

        public IMaxStableGainCalculator MaxStableGainCalculator { get { return _msgCalculator; } }

        private class TeslaMaxStableGainCalculator : IMaxStableGainCalculator
        {
            /// <summary>
            /// Throws whatever the arguments; the message points callers to
            /// IFBCInitAndMSGCalculation, but the Tesla calculator behind that interface throws as
            /// well.
            /// </summary>
            public MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(bool limitFeedbackOnCurve, double[][] timeDomainFilters, double[] calReceiverLinearity)
            {
                throw new NotImplementedException("GaltetoNp5MaxStableGainCalculationsProxy does not support IMaxStableGainCalculations directly, Cast to IFBCInitAndMSGCalculation");
            }
        }


        private class TeslaFbcInitAndMsgCalculator : IFBCInitAndMSGCalculator
        {
            public MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(bool limitFeedbackOnCurve, MaxStableGainInputs maxStableGainInputData)
            {
                // Throws NotImplementedException without a message, so the inputs are never read.
                throw new NotImplementedException();
            }
        }
    }
}
