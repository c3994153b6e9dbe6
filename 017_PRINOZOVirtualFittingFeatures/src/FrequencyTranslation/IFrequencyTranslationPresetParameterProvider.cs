using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
    /// <summary>
    /// Provides access to Frequency Translation shapes so they can be used in the feature as IParameterValueProviders.
    /// </summary>
    public interface IFrequencyTranslationPresetParameterProvider
    {
        /// <summary>   
        /// Gets or sets the corner values for controlling SpeechMap premium (the shape of the frequency response of
        /// the filter that splits speech between acoustic and translated).
        /// </summary>
        IReadOnlyList<double> SplittingFilterGainValues { get; set; }

        /// <summary>
        /// Gets the knee frequency of the frequency translation system.
        /// </summary>
        double KneeFrequency { get; set; }

        /// <summary>
        /// Gets the warping ratio of the frequency translation system to a value.
        /// </summary>
        double WarpingRatio { get; set; }

        /// <summary>
        /// Raised when a parameter value has changed for a feature.
        /// </summary>
        event EventHandler FrequencyTranslationPresetParameterValueChanged;
    }
}
