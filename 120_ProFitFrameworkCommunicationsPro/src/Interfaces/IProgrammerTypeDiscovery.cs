using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement.Interfaces {
    /// <summary>
    /// <br>Finds and returns valid programmer information.</br>
    /// <br>Different implementations of this interface will search for different types of programmers.</br>
    /// </summary>
    public interface IProgrammerTypeDiscovery {
        /// <summary>
        /// Discovers attached programmers and returns information about them.
        /// </summary>
        Task<IEnumerable<IProgrammerInformation>> DiscoverAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Whether or not this <see cref="IProgrammerTypeDiscovery"/> is for discovering multiple programmers.
        /// </summary>
        bool AllowsMultipleProgrammers { get; }
    }
}
