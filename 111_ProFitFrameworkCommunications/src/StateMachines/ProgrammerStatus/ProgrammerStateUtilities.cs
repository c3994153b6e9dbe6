/*
 * Detects the driver-not-installed failure by matching fixed text inside an exception message. The
 * first time this is seen in the process, it shows the programmer failure dialog; later matches
 * are only logged.
 */
using System;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.StateMachines.ProgrammerStatus
{
    internal static class ProgrammerStateUtilities
    {
        private const string NoahLinkWiredNotInstalledErrorMessage = "Communication with the HIMSA NOAHLink driver failed.";
        /// <summary>
        /// Static, so the dialog is shown at most once across all state machines together.
        /// </summary>
        private static bool _hasShownMessage = false;

        internal static void CheckForNoahlinkSoftwareException(Exception ex, ProgrammerStateMachine stateMachine, Type callerType)
        {
            if (ex.Message.Contains(NoahLinkWiredNotInstalledErrorMessage))
            {
                BasicLogManager.GetLogger(callerType).Info("ProgrammerNotInstalledException is being handled by the ProgrammerStateMachine:", ex);
                if (!_hasShownMessage)
                {
                    _hasShownMessage = true;
                    stateMachine.CommunicationsUI.DisplayProgrammerFailure(stateMachine.ProgrammerModel.ProgrammerInformation.DisplayName);
                }
            }
        }
    }
}
