namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// Vocal effort of a speech input stimulus; NotApplicable for other stimuli.
    /// </summary>
    public enum VocalEffort
    {
        NotApplicable,
        Moderate,
        High
    }
}
