/*
 * Groups one read-only options object per feature for the factories that build a virtual hearing
 * aid. Each feature has its own options type, so adding a feature means adding a property and its
 * type here and in every implementation.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Per-feature options that decide how the feature factories build a virtual hearing aid.
    /// </summary>
    public interface IFactoryOptions
    {
        /// <summary>
        /// Every property has only a getter, so implementations decide how each options object is
        /// filled.
        /// </summary>
        AccessoriesFactoryOptions Accessories { get; }

        AccessoriesLEAudioFactoryOptions AccessoriesLEAudio { get; }

        AcousticOptionsFactoryOptions AcousticOptions { get; }

        AdaptiveTuningFactoryOptions AdaptiveTuning { get; }

        AdvancedEnvironmentClassificationFactoryOptions AdvancedEnvironmentClassification { get; }

        AnsiTestFactoryOptions AnsiTest { get; }

        AudioInputFeatureFactoryOptions AudioInput { get; }

        CrosFeatureFactoryOptions Cros { get; }

        DirectionalityFeatureFactoryOptions Directionality { get; }

        EmergencyManagementFeatureFactoryOptions EmergencyManagement { get; }

        EnvironmentsFactoryOptions Environments { get; }

        ExpansionFactoryOptions Expansion { get; }

        FittingConfigurationFactoryOptions FittingConfiguration { get; }

        FrequencyTranslationFactoryOptions FrequencyTranslation { get; }

        MecoFeatureFactoryOptions Meco { get; }

        MusicFeatureFactoryOptions Music { get; }

        PatientInformationFactoryOptions PatientInformation { get; }

        TinnitusFactoryOptions Tinnitus { get; }
    }
}
