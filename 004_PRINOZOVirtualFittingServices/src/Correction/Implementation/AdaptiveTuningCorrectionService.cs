/*
 * Declares the features that AdaptiveTuningCorrectionService draws on: adaptive tuning and
 * environments are required dependencies, frequency translation is optional.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Environments;

namespace PRINOZO.VirtualFitting.Services.Correction.Implementation
{
    public partial class AdaptiveTuningCorrectionService : IParameterCorrection, IPostDeserializationCorrectionService
    {
        [NeedsDependency]
        private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;

        /// <summary>
        /// Marked not required, so this field can stay null when the device lacks frequency
        /// translation, and any use of it has to allow for that.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
    }
}
