/*
 * Turns the inherited session selection into three commands whose handlers only raise events, so
 * the subscribers do the actual work.
 */
using System;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast
{
    public class SessionConnectViewModel : ShowSessionsViewModel
    {
        public SessionConnectViewModel()
        {
            // Both of these commands are enabled only while a session is selected.
            OkCommand = new DelegateCommand(ExecuteOK, _ => SelectedSession != null);
            ViewSessionCommand = new DelegateCommand(ExecuteViewSession, _ => SelectedSession != null);
            // Requires a selected, non-simulated session; a null selection gives null rather than
            // false, so the command stays disabled.
            ConnectAndApplyCommand = new DelegateCommand(ExecuteConnectAndApply, _ => SelectedSession?.Session.IsSimulation == false);
        }

        void ExecuteOK(object parameter)
        {
            FireOkCommandExecuted();
        }

        public event EventHandler OkCommandExecuted;

        void FireOkCommandExecuted()
        {
            // The events carry no data, so handlers read the chosen session from SelectedSession
            // on the sender.
            this.OkCommandExecuted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ViewSessionExecuted;

        void ExecuteViewSession(object obj)
        {
            this.ViewSessionExecuted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ConnectAndApplyExecuted;

        void ExecuteConnectAndApply(object obj)
        {
            this.ConnectAndApplyExecuted?.Invoke(this, EventArgs.Empty);
        }
    }
}
