/*
 * Contract that exposes the programmer manager, refreshes or cleans up programmers that are not
 * fitting, and starts a remote fitting.
 */
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications
{
    public interface ICommunicationsController
    {
        IProgrammerManager ProgrammerManager { get; }

        void UpdateActiveProgrammerCollection();

        void CleanupAllNonFittingProgrammers();

        void StartRemoteFitting();
    }
}
