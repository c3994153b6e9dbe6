using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    ///     Class which provides parameter identifiers for the SSI speech/language loading service.
    /// </summary>
    public class SpeechLanguageLoadingParameterIdentifierProviderSsi : ISpeechLanguageLoadingParameterIdentifierProvider
    {
        /// <summary>
        ///     Gets the fall detection enabled feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier FallDetectionEnabledParameter { get; } = new ParameterIdentifier("Fall_Detection_Enable");

        /// <summary>
        ///     Gets the manual alert enabled feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier ManualAlertEnabledParameter { get; } = new ParameterIdentifier("Manual_Emergency_Enable");

        /// <summary>
        ///     Gets the push button one extended press Feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier PushButtonOneExtendedPressParameter { get; } = new ParameterIdentifier("UI_Pushbutton1_FeatureIDExtendedPress");

        /// <summary>
        ///     Gets the push button two extended press Feature map parameter identifier.
        /// </summary>
        public ParameterIdentifier PushButtonTwoExtendedPressParameter { get; } = new ParameterIdentifier("UI_Pushbutton2_FeatureIDExtendedPress");
    }
}
