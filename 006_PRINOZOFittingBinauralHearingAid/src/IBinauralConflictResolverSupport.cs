namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// A resolver that can tell whether both aids carry what it compares.
    /// </summary>
    public interface IBinauralConflictResolverSupport
    {
        bool IsConflictResolverSupportedBinaurally();
    }
}
