using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement.Interfaces {
    /// <summary>
    /// Provides a means to shut a programmer down in a standard way.
    /// </summary>
    public interface IActiveProgrammerWithShutdown : IActiveProgrammer {
        /// <summary>
        /// Begins a shut down procedure to put this <see cref="IActiveProgrammer"/> into a shutdown state.
        /// </summary>
        void BeginShutdown();

        /// <summary>
        /// Waits for the shut down process to complete.
        /// <br></br>
        /// <br>Returns the <see cref="Exception"/> triggered during the shutdown if any.</br>
        /// </summary>
        Exception WaitForShutdownComplete(bool showWaitDialog = true);
    }
}
