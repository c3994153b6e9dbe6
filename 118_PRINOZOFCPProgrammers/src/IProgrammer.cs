using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// One programmer that was found; it must be opened to obtain an IProgrammerConnection.
    /// </summary>
    public interface IProgrammer
    {
        /// <summary>
        /// Gets the communication type.
        /// </summary>
        /// <value>
        /// The communication type.
        /// </value>
        ProgrammerCommunicationMethods CommunicationType { get; }

        /// <summary>
        /// Gets type of the programmer.
        /// </summary>
        /// <value>
        /// The type of the programmer.
        /// </value>
        ProgrammerType ProgrammerType { get; }

        /// <summary>
        /// Gets the serial.
        /// </summary>
        /// <value>
        /// The serial.
        /// </value>
        string Serial { get; }

        /// <summary>
        /// Opens the specified programmer.
        /// </summary>
        /// <param name="commonDataPath">The common data path.</param>
        /// <returns></returns>
        IProgrammerConnection Open(ICommonDataPath commonDataPath);

        /// <summary>
        /// Opens the specified programmer.
        /// </summary>
        /// <param name="commonDataPath">The common data path.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger);

        /// <summary>
        /// Asynchronously opens a <see cref="IProgrammerConnection" />
        /// </summary>
        /// <param name="commonDataPath">The common data path.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains an open <see cref="IProgrammerConnection" /></returns>
        Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, CancellationToken cancellationToken = default);

        /// <summary>
        /// Asynchronously opens a <see cref="IProgrammerConnection" />
        /// </summary>
        /// <param name="commonDataPath">The common data path.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation. The task result contains an open <see cref="IProgrammerConnection" /></returns>
        Task<IProgrammerConnection> OpenAsync(ICommonDataPath commonDataPath, Logger logger, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a serialized representation of this instance.
        /// </summary>
        /// <returns>supported format: JSON</returns>
        string Serialize();
    }
}
