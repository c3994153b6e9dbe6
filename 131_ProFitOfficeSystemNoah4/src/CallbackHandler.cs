/*
 * Answers Noah's requests to disconnect from this program and to switch patients. A disconnect is
 * granted only after the user confirms through the UI observer, and the check runs while holding a
 * lock on the shared Noah4 object; patient switching is always refused.
 */
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface.Noah4;
using ProFitStringEnums;

namespace ProFit.OfficeSystem.Noah4
{
    public class CallbackHandler : INoah4CallbackHandler
    {
        public bool AcceptToDisconnect() {
            IBasicLog log = BasicLogManager.GetLogger<CallbackHandler>();
            // Other code that locks the same Noah4 object is held off while the user is asked and
            // shutdown is started.
            lock (Noah4Root.Instance.Noah4) {
                // With an active fitting session the user confirms through the session exit flow;
                // otherwise a plain Yes/No box is shown. Either refusal returns false and the
                // program keeps running.
                if (Noah4Root.Instance.UIObserver.IsFittingSessionActive()) {
                    if (!Noah4Root.Instance.UIObserver.AttemptExitSession(true, UITranslator.GetString(ProFitStringKeys.AbortProgramming), UITranslator.GetString(ProFitStringKeys.ExitProFitConfirm), UITranslator.GetString(ProFitStringKeys.ExitProFit), CustomMessageBoxIcon.Question)) {
                        log.Debug("Not ready to disconnect from Noah. User choose to say in the session.");
                        return false;
                    }
                } else {
                    if (!Noah4Root.Instance.UIObserver.ShowUIMessageBox(UITranslator.GetString(ProFitStringKeys.ExitProFitConfirm), UITranslator.GetString(ProFitStringKeys.ExitProFit), MessageBoxButtons.YesNo, CustomMessageBoxIcon.Question)) {
                        log.Debug("Not ready to disconnect from Noah. Another instance of Pro Fit is already running and user choose not to end the existing instance.");
                        return false;
                    }
                }
                log.Debug("Disconnect from Noah accepted.");
                // Shutdown starts only after confirmation, and true tells Noah the disconnect may
                // go ahead.
                Noah4Root.Instance.UIObserver.InvokeShutdown();
                return true;
            }
        }

        public bool CanSwitchPatient()
        {
            return false;
        }
    }

    class NamespaceDoc
    {
        // Used for constructing ndoc documenation.
    }
}
