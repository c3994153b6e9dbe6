namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;

/// <summary>
/// Same shape as IFBCInitAndMSGCalculation, but backed by an IMaxStableGainCalculator.
/// </summary>
public interface IMaxStableGainCalculations
{
    /// <summary>
    /// Indicates whether maximum gain is limited based on generated feedback limiting curves.
    /// This property reads and writes the ALI_FBC_LIMIT_GAIN aid.
    /// </summary>
    bool LimitFeedbackOnCurve { get; set; }

    /// <summary>
    /// Properties for determining maximum stable gain, feedback limit, calibrated receiver linearity, and calibrated microphone linearity.
    /// </summary>
    IMaxStableGainCalculator MaxStableGainCalculator { get; }
}
