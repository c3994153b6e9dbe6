using System;

namespace ProFit.Application.Main.Managers
{
    // This interface allows integration tests to verify the correct handling of RID (RealTime Input Display) content strategies
    public interface IRIDChangeManager : IDisposable
    {
        /// <summary>
        /// Enables automatic detection of RID content changes and displays the alert pane.
        /// </summary>
        /// <param name="navigateToAcousticOptionsIfChangesPending">
        /// Set to true to navigate to the acoustic options page if there are changes pending.
        /// </param>
        void EnableRIDChangeProcessing(bool navigateToAcousticOptionsIfChangesPending = false);
        /// <summary>
        /// Counterpart to EnableRIDChangeProcessing; stops the automatic detection and alert pane.
        /// </summary>
        void DisableRIDChangeProcessing();
    }
}
