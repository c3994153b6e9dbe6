namespace ProFit.Application.FittingLogicCore.FittingAdjustments;

/// <summary>
/// This enumeration is used to determine
/// what type of adjustment we are adjusting.
/// </summary>
public enum PresetAdjustmentFilter
{
    /// <summary>
    /// Standard filtering for Directional Adjustment, and Directional Microphone State Adjustments
    /// </summary>
    Standard,

    /// <summary>
    /// Single phone offset and streaming offset adjustment. How this is different from PhoneOffsetsOnly
    /// is that the legacy action supports adjustments for a single adjustment based on a single hearing side.
    /// </summary>
    SinglePhoneOffset,

    /// <summary>
    /// This is for bi-norual adjustment, streaming or non-streaming
    /// </summary>
    PhoneOffsetsOnly,

    /// <summary>
    /// This is for acoustc sourced monaural streaming receiver offsets
    /// </summary>
    ReceiverOffsetsOnly_AcousticSource,

    /// <summary>
    /// This is for non acoustic sourced monaural streaming receiver offsets
    /// </summary>
    ReceiverOffsetsOnly_NonAcousticSource
}
