using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// Reads the feature data (adjustments and capabilities per feature name) of a hearing aid
    /// configuration for a firmware configuration version.
    /// </summary>
    public interface IHearingAidFeatureDataProvider
    {
        IReadOnlyDictionary<string, FeatureData> GetFeatureData(int hearingAidConfigurationId, FirmwareConfigurationVersion firmwareConfigurationVersion);
    }
}
