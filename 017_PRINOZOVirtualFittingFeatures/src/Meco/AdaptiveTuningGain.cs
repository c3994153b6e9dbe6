namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// The gains adaptive tuning works with: the modeled gain at soft, normal and loud input, the digital gain at
    /// 50, 80 and 90 dB input, and the offsets of the gain at the threshold kneepoints.
    /// </summary>
    public enum AdaptiveTuningGain
    {
        Soft,
        Normal,
        Loud,
        DigitalGainAt50,
        DigitalGainAt80,
        DigitalGainAt90,
        OffsetGainAtThresholdKneepoint1,
        OffsetGainAtThresholdKneepoint2,
        OffsetGainAtThresholdKneepoint3,
    }
}
