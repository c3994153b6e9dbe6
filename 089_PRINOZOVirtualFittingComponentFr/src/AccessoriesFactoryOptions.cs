/*
 * An immutable record of three boolean switches that narrow which accessory adjustments are
 * produced. Each switch can only be set in an object initializer or a with expression, and it is
 * false when left unset.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data;

public record AccessoriesFactoryOptions
{
    private bool limitToEqualizerAdjustments;
    private bool limitToMicrophoneLevelDuringStreamingAdjustment;
    private bool limitToMicrophoneLevelDuringPhoneStreamingAdjustment;

    /// <summary>
    /// FactoryOptions.Patient turns all three switches on, while Fitting and MobileDfu leave them
    /// off.
    /// </summary>
    public bool LimitToEqualizerAdjustments
    {
        get => limitToEqualizerAdjustments;
        init => limitToEqualizerAdjustments = value;
    }

    public bool LimitToMicrophoneLevelDuringStreamingAdjustment
    {
        get => limitToMicrophoneLevelDuringStreamingAdjustment;
        init => limitToMicrophoneLevelDuringStreamingAdjustment = value;
    }

    public bool LimitToMicrophoneLevelDuringPhoneStreamingAdjustment
    {
        get => limitToMicrophoneLevelDuringPhoneStreamingAdjustment;
        init => limitToMicrophoneLevelDuringPhoneStreamingAdjustment = value;
    }
}
