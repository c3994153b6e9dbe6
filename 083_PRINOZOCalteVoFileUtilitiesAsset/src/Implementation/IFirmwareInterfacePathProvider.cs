using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation
{
    /// <summary>
    /// Interface defining behavior necessary to provide a path to a firmware interface, based on version requested
    /// </summary>
    public interface IFirmwareInterfacePathProvider
    {
        /// <summary>
        /// Gets the parameter interface release version
        /// </summary>
        /// <param name="logicalParameterInterfaceVersion">The platform and variant pair version</param>
        /// <returns>A path to an interface file to serialize and use as a logical parameter definition</returns>
        Task<string> GetFirmwareInterfaceFilePathAsync(ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion);
    }
}
