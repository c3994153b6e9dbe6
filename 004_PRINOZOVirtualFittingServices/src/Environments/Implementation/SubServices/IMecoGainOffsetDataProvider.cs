using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices
{
    /// <summary>
    /// Represents the input level categories
    /// </summary>
    public enum MecoGainOffsetCategory
    {
        /// <summary>
        /// Undefined input level
        /// </summary>
        Undefined,

        /// <summary>
        /// All gains
        /// </summary>
        AllGains,

        /// <summary>
        /// SOFT gain
        /// </summary>
        SoftGain,

        /// <summary>
        /// MODERATE gain
        /// </summary>
        ModerateGain,

        /// <summary>
        /// LOUD gain
        /// </summary>
        LoudGain,

        /// <summary>
        /// MAX output
        /// </summary>
        MaxOutput
    }

    /// <summary>
    /// Provides the MECO gain offsets applied per environment.
    /// </summary>
    public interface IMecoGainOffsetDataProvider
    {
        /// <summary>
        /// Determines whether or not the Environment Compression Offsets modifies the Compression parameters
        /// </summary>
        /// <param name="environment">Environment to check</param>
        /// <returns>If the specified environment modifies the compression parameters in the MECO</returns>
        bool OffsetsModifyCompression(EnvironmentName environment);

        /// <summary>
        /// Gets the offsets for 1 specific environment for a Tier1 or Tier2/3 device
        /// </summary>
        /// <param name="environment">Environment to get the offsets for</param>
        /// <param name="tier">Tier of the currently loaded device</param>
        /// <returns>Offsets, keyed by Input Level Category</returns>
        ReadOnlyDictionary<MecoGainOffsetCategory, int[]> GetOffsets(EnvironmentName environment, Tier tier);
    }
}
