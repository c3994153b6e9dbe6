namespace PRINOZO.Fitting.Services.DataLog.GlobalData
{
    using System.Collections.Generic;
    using Common.ComponentFramework.Data;

    /// <summary>
    /// Generic interface for a data log subservice that stores global data.
    /// Implementation of this interface is based on the composite pattern,
    /// and therefore no service using this interface should need to know
    /// which concrete implementation is being used.
    /// </summary>
    public interface IDataLogGlobalDataSubService
    {
        /// <summary>
        /// Gets the currently observed parameters regarding global data.
        /// </summary>
        IEnumerable<ParameterIdentifier> ParameterIdsUsedForThisSubService { get; }

        /// <summary>
        /// Computes time-dependent statistics and resets the internal stopwatch.
        /// </summary>
        void ComputeTimeDependentStatistics();

        /// <summary>
        /// Loads simulated data in internal state without performing any caclulations.
        /// </summary>
        void LoadSimulatedDataWithoutCalculations();

        /// <summary>
        /// Loads data in internal state without performing any calculations.
        /// </summary>
        /// <param name="parameterValues">Parameter value collection from firmware.</param>
        void LoadDataParameterValuesWithoutCalculations(DigitalInstrumentValues parameterValues);
    }
}
