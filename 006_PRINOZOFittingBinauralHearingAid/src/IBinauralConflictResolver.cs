using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution
{
    /// <summary>
    /// Lists the left/right differences that the clinician decides, and copies the chosen side.
    /// </summary>
    public interface IBinauralConflictResolver : IBinauralConflictResolverSupport
    {
        IEnumerable<Conflict> GetConflicts();

        void Resolve(Side sideChosen);
    }
}
