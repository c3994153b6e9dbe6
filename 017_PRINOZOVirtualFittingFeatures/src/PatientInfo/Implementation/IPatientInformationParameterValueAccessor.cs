using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.PatientInfo.Implementation
{
    /// <summary>
    /// Interface for allowing access to the parameters for the patient information feature
    /// </summary>
    public interface IPatientInformationParameterValueAccessor
    {
        /// <summary>
        /// Gets or sets the values for the air conduction thresholds.
        /// </summary>
        IReadOnlyList<int> AirConductionThresholdLevelValues { get; set; }

        /// <summary>
        /// Gets or sets the values for the bone conduction thresholds.
        /// </summary>
        IReadOnlyList<int> BoneConductionThresholdLevelValues { get; set; }

        /// <summary>
        /// Gets or sets the values for the uncomfortable loudness thresholds.
        /// </summary>
        IReadOnlyList<int> UncomfortableLoudnessLevelValues { get; set; }

        /// <summary>
        /// Gets or sets the values for the no response air conduction thresholds. When a value at an index is <c>true</c> then the level represents no response.
        /// </summary>
        IReadOnlyList<bool> AirConductionThresholdNoResponseLevelValues { get; set; }

        /// <summary>
        /// Gets or sets the values for the no response bone conduction thresholds. When a value at an index is <c>true</c> then the level represents no response.
        /// </summary>
        IReadOnlyList<bool> BoneConductionThresholdNoResponseLevelValues { get; set; }

        /// <summary>
        /// Gets or sets the value for identifying the audiogram source for the air conduction thresholds.
        /// </summary>
        int AirConductionThresholdSourceValue { get; set; }

        /// <summary>
        /// Gets or sets the value for identifying the audiogram source for the bone conduction thresholds.
        /// </summary>
        int BoneConductionThresholdSourceValue { get; set; }

        /// <summary>
        /// Gets or sets the value for identifying the audiogram source for the uncomfortable loudness thresholds.
        /// </summary>
        int UncomfortableLoudnessLevelSourceValue { get; set; }

        /// <summary>
        /// Gets or sets the value for identifying the patient age group.
        /// </summary>
        int PatientAgeGroupValue { get; set; }

        /// <summary>
        /// Gets or sets the value for the patient name.
        /// </summary>
        string PatientNameValue { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Event which fires when an audiogram parameter value changes.
        /// </summary>
        event EventHandler<EventArgs> AudiogramParameterValueChanged;
    }
}
