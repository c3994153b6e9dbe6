/*
 * Extends the basic data log with streaming figures: total stream time, average daily streaming
 * usage and optional accessory volumes per input type. GetParameterIdentifiers adds the stream
 * parameters to the base request. LoadData reads them from _parameterValues after the base load,
 * while LoadSampleData fills fixed sample values instead. The stream time and the daily average
 * depend on _usageTime and _isPiccolo, both held by the base class. The average is recomputed
 * whenever ComputeTimeDependentStatistics runs.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.Fitting.Services.DataLog.Implementation.PresetData;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.DataLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData
{
    public class StreamingDataLogService : BasicDataLogService, IStreamingDataLogService
    {
        /// <summary>
        /// The sample stream time is 180 hours plus 40 seconds; TimeSpan normalizes it to 7 days,
        /// 12 hours, 0 minutes, 40 seconds.
        /// </summary>
        private const int SimulatedAidStreamTimeHours = 180;
        private const int SimulatedAidStreamTimeSeconds = 40;
        /// <summary>
        /// Gates both requesting and reading the accessory volume parameter, which keeps
        /// GetParameterIdentifiers and LoadData in agreement.
        /// </summary>
        private readonly bool _supportsAccesoryVolumePerInputTypeParameter;

        public StreamingDataLogService(
            IEnumerable<int> basePresetIndexes,
            IEnumerable<int> hiddenPresetIndexes,
            bool useSampleLogData,
            Func<int, IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createPresetDataFunc,
            Func<IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> createAllPresetAveragePresetDataFunc,
            bool supportsSpeechUsedAsNormal,
            bool supportsDerivedNormal,
            bool supportsSpeechInNoiseAndNoiseCombined,
            int simulatedBatteryLifeInHours,
            PRINOZO.Common.ComponentFramework.Utils.ICurrentTimeAccess currentTimeAccess,
            bool supportsAccesoryVolumePerInputTypeParameter,
            bool isPiccolo,
            IDataLogParameterIdProvider parameterIdProvider,
            IEnumerable<Type> serializableTypesOverride = null,
            Func<IBasicDataLogService, IEnumerable<IDataLogGlobalDataSubService>> createSubServicesFunc = null) : base(
              basePresetIndexes,
              hiddenPresetIndexes,
              useSampleLogData,
              createPresetDataFunc,
              createAllPresetAveragePresetDataFunc,
              supportsSpeechUsedAsNormal,
              supportsDerivedNormal,
              supportsSpeechInNoiseAndNoiseCombined,
              simulatedBatteryLifeInHours,
              currentTimeAccess,
              isPiccolo,
              parameterIdProvider,
              serializableTypesOverride,
              createSubServicesFunc)
        {
            _supportsAccesoryVolumePerInputTypeParameter = supportsAccesoryVolumePerInputTypeParameter;
        }

        /// <summary>
        /// Holds either whole hours or whole minutes, never both; see
        /// ComputeTimeDependentStatistics.
        /// </summary>
        public TimeSpan AverageDailyStreamingUsage { get; private set; }

        public TimeSpan AidStreamTime { get; private set; }

        public List<int> AccessoryVolumePerInputType { get; private set; }

        protected override void LoadSampleData()
        {
            base.LoadSampleData();

            this.AidStreamTime = new TimeSpan(0, SimulatedAidStreamTimeHours, 0, SimulatedAidStreamTimeSeconds);
            // Sample data has no accessory volumes, so an empty list is set rather than leaving
            // the property null.
            this.AccessoryVolumePerInputType = new List<int>();
        }

        protected override void LoadData()
        {
            base.LoadData();

            // Piccolo stores whole hours; other platforms store seconds, e.g. 9000 becomes 2.5
            // hours. Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 1.5 also gives 2.
            var hoursTotal = Convert.ToDouble(_parameterValues[this._parameterIdProvider.StreamTimeHours], CultureInfo.InvariantCulture);
            int hours;
            if (_isPiccolo)
            {
                hours = Convert.ToInt32(hoursTotal, CultureInfo.InvariantCulture);
            }
            else
            {
                hours = Convert.ToInt32(TimeSpan.FromSeconds(hoursTotal).TotalHours, CultureInfo.InvariantCulture);
            }

            // Despite the variable name, this value goes into the seconds slot of TimeSpan(days,
            // hours, minutes, seconds).
            var minutes = Convert.ToInt32(_parameterValues[this._parameterIdProvider.StreamTimeSeconds], CultureInfo.InvariantCulture);
            this.AidStreamTime = new TimeSpan(0, hours, 0, minutes);

            // If the flag is off or the key is missing, the property keeps its earlier value. The
            // cast throws InvalidCastException unless the stored object is a List<int>.
            if (this._supportsAccesoryVolumePerInputTypeParameter && _parameterValues.ContainsKey(this._parameterIdProvider.AccesoryVolumePerInputType))
            {
                this.AccessoryVolumePerInputType = (List<int>)_parameterValues[this._parameterIdProvider.AccesoryVolumePerInputType];
            }

            // Recomputes the average now that AidStreamTime holds the loaded value.
            this.ComputeTimeDependentStatistics();
        }

        protected override void ComputeTimeDependentStatistics()
        {
            base.ComputeTimeDependentStatistics();

            var ADSUHours = 0;
            var ADSUMinutes = 0;

            // Over more than one day, the per-day rate is used. Exactly one day or less, including
            // zero, uses the total directly, which avoids dividing by zero. Below one hour the
            // result is rounded minutes, otherwise rounded hours. For example, 5 hours over 10
            // days gives 30 minutes, and 16 hours over 10 days gives 1.6, which rounds to 2 hours
            // with no minutes.
            if (_usageTime.TotalDays > 1)
            {
                if (this.AidStreamTime.TotalHours / _usageTime.TotalDays < 1)
                {
                    ADSUMinutes = (int)Math.Round(this.AidStreamTime.TotalMinutes / _usageTime.TotalDays, MidpointRounding.AwayFromZero);
                }
                else
                {
                    ADSUHours = (int)Math.Round(this.AidStreamTime.TotalHours / _usageTime.TotalDays, MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                if (this.AidStreamTime.TotalHours < 1)
                {
                    ADSUMinutes = (int)Math.Round(this.AidStreamTime.TotalMinutes, MidpointRounding.AwayFromZero);
                }
                else
                {
                    ADSUHours = (int)Math.Round(this.AidStreamTime.TotalHours, MidpointRounding.AwayFromZero);
                }
            }

            this.AverageDailyStreamingUsage = new TimeSpan(0, ADSUHours, ADSUMinutes, 0);
        }

        /// <summary>
        /// The service's own identifiers come first, then the base ones. The accessory id is
        /// requested only under the same flag that LoadData checks.
        /// </summary>
        protected override IReadOnlyCollection<ParameterIdentifier> GetParameterIdentifiers()
        {
            var identifiers = new List<ParameterIdentifier>
            {
                this._parameterIdProvider.StreamTimeHours,
                this._parameterIdProvider.StreamTimeSeconds
            };

            if (_supportsAccesoryVolumePerInputTypeParameter)
            {
                identifiers.Add(this._parameterIdProvider.AccesoryVolumePerInputType);
            }

            identifiers.AddRange(base.GetParameterIdentifiers());
            return identifiers;
        }
    }
}
