namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces
{
    /// <summary>
    /// Extension methods for <see cref="IMaxStableGainCalculations"/>
    /// </summary>
    public static class MaxStableGainCalculationsExtensions
    {
        /// <summary>
        /// Generates FBC curves and filters and bulk delay. This corresponds to <c>AVSClculations.m</c>.
        /// </summary>
        /// <param name="msgCalculations">This instance.</param>
        /// <param name="timeDomainFilters">Time domain filters output from <see cref="IFilterGenerator.GenerateFilters(float, FilterCoefficientDomain, PRINOZO.Common.Parameters.DataSample{float}, PRINOZO.Common.Parameters.DataSample{float}, PRINOZO.Common.Parameters.DataSample{float}, PRINOZO.Common.Parameters.DataSample{float}, System.Collections.Generic.IReadOnlyList{CYNORIA.FenleRel.ComplexVector}, double)"/>.</param>
        /// <param name="calReceiverLinearity">Receiver Linearity extracted from the Calibration ACE Settings.</param>
        /// <returns>The calculated results.</returns>
        public static MaxStableGainResults GenerateCurvesFiltersAndBulkDelay(this IMaxStableGainCalculations msgCalculations, double[][] timeDomainFilters, double[] calReceiverLinearity)
            => msgCalculations.MaxStableGainCalculator.GenerateCurvesFiltersAndBulkDelay(msgCalculations.LimitFeedbackOnCurve, timeDomainFilters, calReceiverLinearity);
    }
}
