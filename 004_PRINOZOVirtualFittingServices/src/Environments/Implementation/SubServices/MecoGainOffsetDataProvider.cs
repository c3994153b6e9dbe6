using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
    /// <summary>
    /// The default MECO gain offsets per environment. No offset table is part of this source, so it holds no
    /// entry: every environment gets no offsets (null, which the environments sub-services read as none) and
    /// none modifies the compression.
    /// </summary>
    public class MecoGainOffsetDataProvider : IMecoGainOffsetDataProvider
    {
        public bool OffsetsModifyCompression(EnvironmentName environment) => false;

        public ReadOnlyDictionary<MecoGainOffsetCategory, int[]> GetOffsets(EnvironmentName environment, Tier tier) => null;
    }
}
