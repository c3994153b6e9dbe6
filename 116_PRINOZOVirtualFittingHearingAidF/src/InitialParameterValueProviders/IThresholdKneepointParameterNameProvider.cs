namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    /// <summary>
    /// Names the three threshold kneepoint parameters of a preset for one firmware (its callers: reset to
    /// factory settings in 054 and the adaptive music TK provider).
    /// </summary>
    public interface IThresholdKneepointParameterNameProvider
    {
        string ThresholdKneepoint1ParameterName { get; }

        string ThresholdKneepoint2ParameterName { get; }

        string ThresholdKneepoint3ParameterName { get; }
    }
}
