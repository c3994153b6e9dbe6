namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// How auditory brainstem response thresholds are given.
    /// </summary>
    public enum AuditoryBrainstemResponseType
    {
        NormalizedHearingLoss,
        EstimatedHearingLoss
    }
}
