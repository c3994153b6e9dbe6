using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.Collections.Generic;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar
{
    /// <summary>
    /// This extends ITargetCurveProvider. The measured REUG and model error are set by callers, not
    /// computed here.
    /// </summary>
    public interface IAutoRealEarMeasurementDataManager : ITargetCurveProvider
    {
        /// <summary>
        /// Gets or sets the measured reug.
        /// </summary>
        Spectrum MeasuredREUG { get; set; }

        /// <summary>
        /// Gets or sets the measured model error.
        /// </summary>
        Spectrum MeasuredModelError { get; set; }

        /// <summary>
        /// Sets the auto real ear responses after second measurement.
        /// </summary>
        /// <param name="responseData">The measured responses.</param>
        void SetAutoRealEarResponsesAfterSecondMeasurement(IDictionary<InputLevelCategory, SortedList<int, double>> responseData);
    }
}
