using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using System.Collections.Generic;

namespace PRINOZO.Fitting.Services.AnsiTest
{
    /// <summary>
    /// This is the all the of inputs and outputs associated with a "LIVE" fitting aid at a point in time.  
    /// For instance, this does not include RealEar simulator offset which is not currently returned from the 
    /// FCP device.
    /// </summary>
    public class LiveFittingAidState
    {
        private readonly DigitalInstrumentValues _digitalInstrumentValues;

        /// <summary>
        /// The values are copied so later changes to the caller's collection do not alter this
        /// snapshot; the threshold dictionary is kept by reference.
        /// </summary>
        public LiveFittingAidState(DigitalInstrumentValues values, IReadOnlyDictionary<int, IReadOnlyList<double>> originalOclThresholdMaximumValues)
        {
            _digitalInstrumentValues = new DigitalInstrumentValues(values);
            OriginalOclThresholdMaximumValues = originalOclThresholdMaximumValues;
        }

        /// <summary>
        /// Empty snapshot: AppearsValid is false and OriginalOclThresholdMaximumValues is null.
        /// </summary>
        public LiveFittingAidState()
        {
            _digitalInstrumentValues = new DigitalInstrumentValues();
        }

        /// <summary>
        /// A missing flag counts as not in test mode; either flag being true is enough.
        /// </summary>
        public bool FittingStateIsInTestMode()
        {
            // DORMEREX1 looked for AidDefaultsDone.  That value is missing from AVR 19 database parameters
            bool isInTestMode = _digitalInstrumentValues.ContainsKey(Mda.IsAidInTestMode) && _digitalInstrumentValues[Mda.IsAidInTestMode].Equals(true);
            bool isInUserTestMode = _digitalInstrumentValues.ContainsKey(Mda.InUserTestMode) && _digitalInstrumentValues[Mda.InUserTestMode].Equals(true);

            return (isInTestMode || isInUserTestMode);
        }

        /// <summary>
        /// A complete read has well over 600 values, so a smaller set is treated as partial or
        /// failed.
        /// </summary>
        public bool AppearsValid => _digitalInstrumentValues.Count > 600; // has to be lots of values

        public IReadOnlyDictionary<int, IReadOnlyList<double>> OriginalOclThresholdMaximumValues { get; }

        public DigitalInstrumentValues ToDigitalValues() => _digitalInstrumentValues;
    }
}
