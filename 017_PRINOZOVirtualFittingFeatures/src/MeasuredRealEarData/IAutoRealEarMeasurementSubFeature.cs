using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData
{
    /// <summary>
    /// Defines automatic real ear measurement sub-feature which supports collection and usage of auto fit data to use as a
    /// part of the updated DSL.
    /// </summary>
    /// <seealso cref="PRINOZO.Common.EAModel.IModelChangeNotifier" />
    public interface IAutoRealEarMeasurementSubFeature : IModelChangeNotifier
    {
        /// <summary>
        /// Gets or sets measured real ear unaided gain (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum MeasuredRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Gets or sets measured model error (in dB) spectrum that was stored by the last fit session.
        /// </summary>
        Spectrum MeasuredModelError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the measured model error should be used when updating the fitting formula.
        /// </summary>
        bool UseMeasuredModelError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the measured real ear unaided gain should be used when updating the fitting formula.
        /// </summary>
        /// <remarks>NOTICE: Nothing will update the fitting unless this is set to true, but switching this on/off
        /// triggers canned sound updates even without other signal processing.</remarks>
        bool UseMeasuredRealEarUnaidedGain { get; set; }

        /// <summary>
        /// Clears all measured data.
        /// </summary>
        void ClearAllMeasuredData();

        /// <summary>
        /// Occurs when measured real ear data is cleared.
        /// </summary>
        event EventHandler<EventArgs> MeasuredRealEarDataCleared;
    }
}
