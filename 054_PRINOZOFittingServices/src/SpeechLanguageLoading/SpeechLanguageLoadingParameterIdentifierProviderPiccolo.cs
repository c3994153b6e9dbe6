using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    ///     Class which provides parameter identifiers for the Piccolo speech/language loading service.
    /// </summary>
    public class SpeechLanguageLoadingParameterIdentifierProviderPiccolo : ISpeechLanguageLoadingParameterIdentifierProvider
    {
        /// <summary>
        ///     Gets the fall detection enabled feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier FallDetectionEnabledParameter { get; } = new ParameterIdentifier("EmergencyManagement", "FallDetectionEnable");

        /// <summary>
        ///     Gets the manual alert enabled feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier ManualAlertEnabledParameter { get; } = new ParameterIdentifier("EmergencyManagement", "ManualAlertEnable");

        /// <summary>
        ///     Gets the push button one extended press Feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier PushButtonOneExtendedPressParameter { get; } = new ParameterIdentifier("NormalLocalUiFeatureMap", "PushButton1FeatureIdExtendedPress");

        /// <summary>
        ///     Gets the push button two extended press Feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier PushButtonTwoExtendedPressParameter { get; } = new ParameterIdentifier("NormalLocalUiFeatureMap", "PushButton2FeatureIdExtendedPress");
    }
}
