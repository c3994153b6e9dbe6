/*
 * Records a new connection status for a given programmer.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IProgrammerStatusUpdater
{
    void UpdateProgrammerConnectionStatus(IProgrammerInformation programmerInfo, ProgrammerConnectionStatus status);
}
