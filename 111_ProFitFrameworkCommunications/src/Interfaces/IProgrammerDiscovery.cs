using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Single entry point for finding programmers across every link type.
/// </summary>
public interface IProgrammerDiscovery
{
    /// Cancelable (or naturally completes) AsyncEnumerable of physical programmers that can support FCP.
    /// Hides all of the ugly details of wired / wireless / bluetooth / serial.
    /// Also takes advantage of Iasyncenumerable to do asynchronous discovery such that new androgenous programmers can be discovered long after the service completes.
    /// The point is that different programmers will be discovered with a given list of discoveryType parameters, so its this one object exposing a ton of programmers across various discovery mechanisms.
    IAsyncEnumerable<IProgrammerInformation> DiscoverProgrammersAsync(CancellationToken cancellationToken, ProgrammerType programmerTypeToDiscover = null);
}
