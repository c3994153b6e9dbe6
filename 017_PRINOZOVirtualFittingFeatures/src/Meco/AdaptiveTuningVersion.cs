namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// The version of adaptive tuning a hearing aid supports; each version has its own environments.
    /// </summary>
    public enum AdaptiveTuningVersion
    {
        V1,
        V2,
    }
}
