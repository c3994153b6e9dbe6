using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// Resolves left/right differences by its own rule, without asking the clinician.
    /// </summary>
    public interface IBinauralAutomaticConflictResolver : IBinauralConflictResolverSupport
    {
        void ResolveAutomatically(Side? sideToCopyIntoFirstFitDevice);
    }
}
