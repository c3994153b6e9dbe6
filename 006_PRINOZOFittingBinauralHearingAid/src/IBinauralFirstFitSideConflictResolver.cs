using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// A manual resolver that copies from the first-fit side instead of the chosen side.
    /// </summary>
    public interface IBinauralFirstFitSideConflictResolver
    {
        void ResolveFirstFitSideConflicts(Side sideToCopyIntoFirstFitDevice);
    }
}
