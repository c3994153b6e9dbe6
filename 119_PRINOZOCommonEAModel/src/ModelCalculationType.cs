namespace PRINOZO.Common.EAModel
{
    /// <summary>
    /// Keys of the calculations held by <see cref="IModelCalculations"/>; a model registers only the
    /// calculations it supports.
    /// </summary>
    public enum ModelCalculationType
    {
        Full,
        FullAnalog,
        MecoModel,
        InputToLevelDetect,
        MicrophoneCalibration,
        CompressionThreshold,
        GainAtCompressionThresholdEtc,
        HiOutputLevelMinOclThresholdDbspl,
        AcousticMaximumStableOmniFBCOff,
        AcousticMaximumStableOmniFBCOn,
        AcousticMaximumStableDirectionalFBCOff,
        AcousticMaximumStableDirectionalFBCOn,
        AcousticMaximumStableHighFrequencyDirectionalFBCOff,
        AcousticMaximumStableHighFrequencyDirectionalFBCOn,
        Hybrid2,
        Feedback_ConditionalGain,
        MicrophoneInput,
        ChannelFRRTFiltering,
        DigitalReig,
        ReceiverOutput,
        AcousticCoupling,
    }
}
