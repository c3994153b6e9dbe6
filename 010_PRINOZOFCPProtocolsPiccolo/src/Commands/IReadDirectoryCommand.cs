using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for ReadDirectory command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetDirectoryV1 instead.")]
    public interface IReadDirectoryCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Reads the current directory.
        /// </summary>
        /// <returns>Dictionary of the directory listing.</returns>
        Task<Dictionary<int, List<FileType>>> ReadDirectoryAsync();
    }
}
