using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.SpeechLanguageLoading
{
    /// <summary>
    /// Names the platform's parameters that a speech language download saves and restores around it.
    /// </summary>
    public interface ISpeechLanguageLoadingParameterIdentifierProvider
    {
        ParameterIdentifier FallDetectionEnabledParameter { get; }

        ParameterIdentifier ManualAlertEnabledParameter { get; }

        ParameterIdentifier PushButtonOneExtendedPressParameter { get; }

        ParameterIdentifier PushButtonTwoExtendedPressParameter { get; }
    }
}
