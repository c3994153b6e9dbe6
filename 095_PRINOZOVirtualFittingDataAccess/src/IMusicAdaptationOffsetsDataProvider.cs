using System.Collections.Generic;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads the music adaptation gain offsets, and their multipliers, per input level for a hearing aid configuration.
    /// </summary>
    public interface IMusicAdaptationOffsetsDataProvider
    {
        IReadOnlyDictionary<InputLevelCategory, IReadOnlyList<double>> GetMusicAdaptationOffsetData(IHearingAidConfiguration hearingAidConfiguration);

        IReadOnlyDictionary<InputLevelCategory, IReadOnlyDictionary<int, double>> GetMusicAdaptationOffsetMultiplierData(IHearingAidConfiguration hearingAidConfiguration);
    }
}
