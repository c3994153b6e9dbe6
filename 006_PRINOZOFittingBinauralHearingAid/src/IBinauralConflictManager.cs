namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// Finds and resolves the setting conflicts between a left and a right aid.
    /// </summary>
    public interface IBinauralConflictManager
    {
    }
}
