namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// How auditory brainstem response thresholds are given.
    /// </summary>
    public enum AuditoryBrainstemResponseType
    {
        NormalizedHearingLoss,
        EstimatedHearingLoss,

        // 096 DSLIOOptions: no brainstem response type (next number)
        None = 2,
    }
}
