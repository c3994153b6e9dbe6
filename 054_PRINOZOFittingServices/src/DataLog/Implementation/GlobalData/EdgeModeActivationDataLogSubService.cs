/*
 * Derives edge mode activation statistics from data log values. It reads the manual activation
 * count and, when configured, the automatic count, and it collects per-parameter lists of
 * activation durations in seconds. The average is the summed durations divided by the summed
 * counts. Callers first load state, either from device values or from fixed simulated numbers, and
 * then call ComputeTimeDependentStatistics, which reads the counts and duration lists that the
 * load set. It also reports the parameter identifiers it needs so the owning service can request
 * them.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.DataLog.GlobalData;

using YAXLib.Attributes;

#endregion

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    public class EdgeModeActivationDataLogSubService : IEdgeModeActivationDataLogSubService, IDataLogGlobalDataSubService
    {
        #region Fields, Properties & Events

        private readonly ICategorizedLogger                     _logger;
        /// <summary>
        /// Cached result of ParameterIdsUsedForThisSubService, built on first use.
        /// </summary>
        private          List<ParameterIdentifier>              _parameterIds;
        private          ParameterIdentifier                    ManualActivationCountParameterId      { get; init; }
        private          ParameterIdentifier?                   AutomaticActivationCountParameterId   { get; init; }
        private          IEnumerable<ParameterIdentifier> AdaptiveTuningActiveTimeParameterIds { get; init; }
        public           TimeSpan                         AverageActivationTime                 { get; private set; } = TimeSpan.Zero;
        /// <summary>
        /// Duration lists keyed by parameter. Either load method fills them, and only
        /// ComputeTimeDependentStatistics reads them. Device-loaded lists exclude the first logged
        /// entry.
        /// </summary>
        private          Dictionary<ParameterIdentifier, IEnumerable<double>> _activationTimes = new();
        #endregion

        #region Constructors & Destructor

        public EdgeModeActivationDataLogSubService(
            ParameterIdentifier               manualActivationCountParameterId,
            ParameterIdentifier?              automaticActivationCountParameterId,
            IEnumerable<ParameterIdentifier> adaptiveTuningActiveTimeParameters,
            ICategorizedLogger? categorizedLogger = null)
        {
            ManualActivationCountParameterId    = manualActivationCountParameterId;
            AutomaticActivationCountParameterId = automaticActivationCountParameterId;
            // Throws on a null or empty list, so the identifier list built later always contains
            // at least one duration parameter.
            AdaptiveTuningActiveTimeParameterIds = adaptiveTuningActiveTimeParameters.ThrowIfNullOrEmpty(nameof(adaptiveTuningActiveTimeParameters));
            // Falls back to the common logger, bound to this class's category, when no logger is
            // passed in.
            _logger                             = categorizedLogger ?? Logger.Common().BindCategory("EdgeModeActivationDataLogSubService");
        }

        #endregion

        #region IEdgeModeActivationDataLogGlobalSubService
        
        public int ManualActivationCount   { get; private set; }
        public int AutomaticActivationCount { get; private set; }
        public IEnumerable<ParameterIdentifier> ParameterIdsUsedForThisSubService
        {
            get
            {
                // The list is rebuilt when it is empty as well as when it is null. Its order is
                // the manual count, then the automatic count if one is configured, then the
                // duration parameters.
                if (_parameterIds == null || _parameterIds.Count == 0)
                {
                    _parameterIds = new List<ParameterIdentifier>{ManualActivationCountParameterId};
                    if (AutomaticActivationCountParameterId.HasValue)
                    {
                        _parameterIds.Add(AutomaticActivationCountParameterId.Value);
                    }
                    _parameterIds.AddRange(AdaptiveTuningActiveTimeParameterIds);
                }
                return _parameterIds;
            }
        }

        public void ComputeTimeDependentStatistics()
        {
            int totalLogCount = ManualActivationCount + AutomaticActivationCount;
            
            //if the total activations are zero, then the average activation time is zero
            if (totalLogCount == 0)
            {
                _logger.Info("Total activation count is zero, setting AverageActivationTime to TimeSpan.Zero.");
                AverageActivationTime = TimeSpan.Zero;

                return;
            }

            double totalActivationTime = 0.0;
            foreach (var dataLogEntry in _activationTimes)
            {
                _logger.Debug($"Parameter {dataLogEntry.Key}: Activation times (in seconds) = {string.Join(", ", dataLogEntry.Value)}");
                totalActivationTime += dataLogEntry.Value.Sum();
            }

            // Every logged duration is summed, whichever parameter it came from, and divided by
            // all activations. With the simulated data, 5 × 10800 plus 7200 and 14400 gives 75600
            // seconds over 7 activations, which is 10800 seconds, or three hours.
            double averageActivationTimeInSeconds = totalActivationTime / totalLogCount;

            AverageActivationTime = TimeSpan.FromSeconds(averageActivationTimeInSeconds);

            _logger.Info($"Computed AverageActivationTime: {AverageActivationTime} based on total activation count of {totalLogCount} and sum of activation times {totalActivationTime} seconds.");
        }

        public void LoadSimulatedDataWithoutCalculations()
        {
            // Clears the earlier lists so that a repeated simulated load does not add duplicate
            // keys, which Dictionary.Add would reject.
            _activationTimes.Clear();
            ManualActivationCount  = 5;
            _activationTimes.Add("Manual", new[] { 10800d, 10800d, 10800d, 10800d, 10800d }); //  3 Hours
            // Simulated automatic data is added only when an automatic count parameter exists.
            // Without it, the average is 54000 / 5 = 10800 seconds.
            if (AutomaticActivationCountParameterId.HasValue)
            {
                AutomaticActivationCount = 2;
                _activationTimes.Add("Automatic", new[] { 7200d, 14400d }); //  2hrs, 4hrs
            }

            _ = ManualActivationCount;
            _ = AutomaticActivationCount;
        }

        public void LoadDataParameterValuesWithoutCalculations(DigitalInstrumentValues parameterValues)
        {
            parameterValues.ThrowIfNull(nameof(parameterValues));

            // The counts are reset to zero first, so a missing or null value yields zero instead
            // of the previous load's count.
            ManualActivationCount = 0;
            if (parameterValues.TryGetValue(ManualActivationCountParameterId, out var manualActivationCountObj) && manualActivationCountObj != null)
            {
                // Convert.ToInt32 with the invariant culture accepts a convertible boxed number or
                // a numeric string. Other values throw.
                ManualActivationCount = Convert.ToInt32(manualActivationCountObj, CultureInfo.InvariantCulture);
            }

            AutomaticActivationCount = 0;
            if (AutomaticActivationCountParameterId.HasValue)
            {
                if (parameterValues.TryGetValue(AutomaticActivationCountParameterId.Value, out var automaticActivationCount) && automaticActivationCount != null)
                {
                    AutomaticActivationCount = Convert.ToInt32(automaticActivationCount, CultureInfo.InvariantCulture);
                }
            }

            // Replaces the whole duration map, so parameters missing from this read drop out of
            // the average.
            _activationTimes = GetValidActivationValues(parameterValues);
        }

        /// <summary>
        /// Gets a dictionary of valid "logged" activation values (ie solo times).
        /// Valid values are non null collections of doubles.
        /// If any of the collections contain values, then the first value, eg [500, 10, 8], is discarded
        /// as it's not a fully formed time as there's no follow on time yet, and thus not considered for statistic calcs.
        /// </summary>
        private Dictionary<ParameterIdentifier, IEnumerable<double>> GetValidActivationValues(DigitalInstrumentValues parameterValues)
        {
            var activationValues = new Dictionary<ParameterIdentifier, IEnumerable<double>>();
            foreach (var identifier in AdaptiveTuningActiveTimeParameterIds)
            {
                // Parameters that are absent, or whose value is not a sequence of doubles, are
                // skipped without logging.
                if (parameterValues.TryGetValue(identifier, out var value))
                {
                    if (value is IEnumerable<double> solovalues)
                    {
                        // Skip is deferred, so the stored sequence still refers to the collection
                        // that was read and is filtered again each time it is enumerated.
                        activationValues.Add(identifier, solovalues.Skip(1));
                    }
                }
            }

            return activationValues;
        }

        #endregion
    }
}
