using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using System;

namespace PRINOZO.VirtualFitting.Features.PatientInfo
{
    /// <summary>
    /// Defines a feature that provides access patient information.
    /// </summary>
    public interface IPatientInformationFeature : IFeature
    {
        /// <summary>
        /// Gets or sets the patient name.
        /// </summary>
        string PatientName { get; set; }

        /// <summary>
        /// Gets or sets the left audiogram.
        /// </summary>
        IAudiogram LeftAudiogram { get; set; }

        /// <summary>
        /// Gets or sets the right audiogram.
        /// </summary>
        IAudiogram RightAudiogram { get; set; }

        /// <summary>
        /// Occurs when an audiogram changes.
        /// </summary>
        event EventHandler<AudiogramChangedEventArgs> AudiogramChanged;

        /// <summary>
        /// Gets or sets the patient age group.
        /// </summary>
        PatientAgeGroup PatientAgeGroup { get; set; }

        /// <summary>
        /// Occurs when [Patient Age Group changed].
        /// </summary>
        event EventHandler<EventArgs> PatientAgeGroupChanged;

        /// <summary>
        /// Gets the audiogram for the specified side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The audiogram for the specified side.</returns>
        IAudiogram GetAudiogramForSide(Side side);

        /// <summary>
        /// Gets the audiogram with estimated points removed for the specified side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The audiogram with estimated points removed for the specified side.</returns>
        IAudiogram GetAudiogramWithEstimatedPointsRemoved(Side side);

        /// <summary>
        /// Gets or sets the audiogram source for the left side.
        /// </summary>
        AudiogramSource? LeftAudiogramSource { get; set; }

        /// <summary>
        /// Gets or sets the audiogram source for the right side.
        /// </summary>
        AudiogramSource? RightAudiogramSource { get; set; }

        /// <summary>
        /// Gets the audiogram source for the specified side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The audiogram source for the specified side.</returns>
        AudiogramSource? GetAudiogramSourceForSide(Side side);

        /// <summary>
        /// Gets the conduction thresholds for the specified side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="fittingFormula">The fitting formula.</param>
        /// <returns>
        /// The conduction thresholds for the specified side.
        /// </returns>
        Spectrum GetConductionThresholdsPreferringAverage(Side side, FittingFormulaName fittingFormula = null);

        /// <summary>
        /// Clears the audiogram and source
        /// </summary>
        void ClearAudiogram();
    }
}
