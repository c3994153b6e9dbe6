namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// The result of checking whether a hearing aid can change to another marketed configuration.
    /// </summary>
    public enum CompatibilityResult
    {
        Compatible = 0,
        NotCompatible = 1,
    }
}
