/*
 * Manages known, selected and active programmers. Initialize takes a factory for the
 * communications UI, and callers can then update the selection, start, reconnect or shut down
 * programmers, and choose a current one. Events report changes to the current programmer, the
 * collection and each programmer's status.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IProgrammerManager : IDisposable
{
    void Initialize(Func<ICommunicationsUI> getCommunicationsUI, bool startSelectedProgrammers = true);

    #region Public Properties

    IProgrammerDiscovery ProgrammerDiscovery { get; }
    IEnumerable<IProgrammerInformation> SelectedProgrammers { get; }

    IEnumerable<IActiveProgrammer> SelectedAndActiveProgrammers { get; }

    IEnumerable<IProgrammerInformation> KnownProgrammers { get; }

    IEnumerable<IActiveProgrammer> ActiveProgrammers { get; }

    bool IsUserManagementEnabled { get; }

    #endregion

    #region User Initiated Templates

    /// <summary>
    /// Programmers come as dictionary keys, each paired with a bool, so any programmer appears at
    /// most once per call.
    /// </summary>
    void UpdateProgrammerCollection(IDictionary<IProgrammerInformation, bool> programmers);

    void StartSelectedProgrammers();

    void ReconnectSingleProgrammer(IProgrammerInformation programmerInformation);

    void StartSingleActiveProgrammer(IActiveProgrammer activeProgrammer);

    #endregion

    #region Utility

    IActiveProgrammer CurrentProgrammer { get; }

    event EventHandler CurrentProgrammerChanged;

    event EventHandler ProgrammerCollectionChanged;

    void SetCurrentProgrammer(IProgrammerInformation programmerInformation);

    void SelectRemoteFittingProgrammer();

    void RemoveRemoteFittingProgrammer();

    IActiveProgrammer GetActiveProgrammer(IProgrammerInformation programmerInfo);

    /// <summary>
    /// waitForComplete defaults to false; WaitForShutdownComplete provides a separate wait.
    /// </summary>
    void ShutdownOne(IActiveProgrammer programmer, bool waitForComplete = false);

    void ShutdownAndRemoveAllButOne(IActiveProgrammer programmerToKeep);

    void ShutdownAll();

    bool IsLiveFittingActiveForEitherSideOnAnyProgrammer();

    void WaitForShutdownComplete();
    #endregion

    #region Programmer Status Handling

    /// <summary>
    /// The payload is a named tuple that pairs the programmer's information with its new connection
    /// status.
    /// </summary>
    event EventHandler<(IProgrammerInformation programmerInformation, ProgrammerConnectionStatus status)> ProgrammerStatusChanged;

    #endregion
}
