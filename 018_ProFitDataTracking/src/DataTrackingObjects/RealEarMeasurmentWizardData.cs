/*
 * Counts how often each of five wizard actions was started, together with a module name and a
 * result. Every counter is seeded at zero in the constructor.
 */
using System.Collections.Generic;

namespace ProFit.DataTracking.DataTrackingObjects
{
    /// <summary>
    /// an object for tracking the values for the RealEarMeasurmentWizard
    /// </summary>
    public class RealEarMeasurmentWizardData
    {
        private readonly Dictionary<RealEarMeasurementWizardAction, int> _actionCounters;

        public string Module { get; set; } = "None";
        public string Result { get; set; } = "Unknown";

        public RealEarMeasurmentWizardData()
        {
            _actionCounters = new Dictionary<RealEarMeasurementWizardAction, int>();

            _actionCounters.Add(RealEarMeasurementWizardAction.StartCaliberation, 0);
            _actionCounters.Add(RealEarMeasurementWizardAction.StartUnaidedMeasurement, 0);
            _actionCounters.Add(RealEarMeasurementWizardAction.StartAidedMeasurement, 0);
            _actionCounters.Add(RealEarMeasurementWizardAction.StartManualAdjustMeasurement, 0);
            _actionCounters.Add(RealEarMeasurementWizardAction.TargetMatch, 0);
        }

        /// <summary>
        /// Read-only view over the same dictionary, so callers see live counts but cannot change
        /// them.
        /// </summary>
        public IReadOnlyDictionary<RealEarMeasurementWizardAction, int> ActionCounters => _actionCounters;

        public void TrackAction(RealEarMeasurementWizardAction action)
        {
            // Actions that were not seeded in the constructor are ignored rather than added.
            if (ActionCounters.ContainsKey(action))
            {
                _actionCounters[action]++;
            }
        }
    }
}
