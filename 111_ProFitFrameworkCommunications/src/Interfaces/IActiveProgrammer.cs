/*
 * Wraps a programmer in use: its information, null and remote-fitting flags, start and shutdown
 * state, and the communications manager and services behind it.
 */
using ProFit.Framework.Communications.FittingInterfacesAndTypes;

namespace ProFit.Framework.Communications.Interfaces;

public interface IActiveProgrammer
{
    #region Discovery

    IProgrammerInformation ProgrammerInformation { get; }

    bool IsNullProgrammer { get; }

    bool IsZenrovioRemoteFittingProgrammer { get; }

    bool IsAnyRemoteFittingProgrammer { get; }

    #endregion

    #region Startup

    bool IsStarted { get; }

    bool IsShutDown { get; }

    #endregion

    #region Communications Management

    ICommunicationsManager CommunicationsManager { get; }

    ICommunicationsServiceProvider CommServices { get; }

    bool IsConnected { get; }

    /// <summary>
    /// Startup is the only method here; IsStarted and IsShutDown expose the lifecycle around it.
    /// </summary>
    void Startup();

    #endregion
}
