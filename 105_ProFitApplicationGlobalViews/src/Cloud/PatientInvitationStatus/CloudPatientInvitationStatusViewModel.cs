/*
 * Exposes a cloud model's token and invitation status to a view, and turns a resend request into
 * an event for whoever listens. Both properties read and write straight through the model. Their
 * change notifications come from two places: model property changes relayed in
 * OnModelPropertyChanged, and a blanket refresh when the view model becomes active. The resend
 * command shows a wait cursor only while the event's handlers run.
 */
using ProFit.Application.GlobalViews.Cloud.Common;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces.Models;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Windows.Input;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Cloud.PatientInvitationStatus
{
	public class CloudPatientInvitationStatusViewModel : BaseCloudViewModel<ICloudPatientInvitationStatusModel>
	{
        public CloudPatientInvitationStatusViewModel(ICloudPatientInvitationStatusModel model) : base(model, null)
        {
            ResendInvitationCommand = new DelegateCommand(ExecuteResendInvitation);
        }

		public string RemoteProgrammingToken { get => Model.RemoteProgrammingToken; private set => Model.RemoteProgrammingToken = value; }
        public CloudPatientInvitationStatus InvitationStatus { get => Model.InvitationStatus; private set => Model.InvitationStatus = value; }
		public ICommand ResendInvitationCommand { get; }

		public event EventHandler ResendInvitationCommandExecuted;

		protected override void SetActive()
		{
			base.SetActive();

			// Refreshes both bindings on activation so the view shows the model's current values.
			OnPropertyChanged(nameof(RemoteProgrammingToken));
            OnPropertyChanged(nameof(InvitationStatus));
        }

		protected override void OnModelPropertyChanged(string propertyName)
		{
			base.OnModelPropertyChanged(propertyName);

			switch (propertyName)
			{
				case nameof(Model.RemoteProgrammingToken):
					OnPropertyChanged(nameof(RemoteProgrammingToken));
					break;
                case nameof(Model.InvitationStatus):
                    OnPropertyChanged(nameof(InvitationStatus));
                    break;
				default:
					break;
			}
		}

        private void ExecuteResendInvitation(object parameter)
        {
			// The finally block restores the cursor even if a subscriber throws.
			try
			{
				ApplicationCursorManager.SetCursor(CursorType.Wait);
				OnResendInvitationCommandExecuted();
			}
			finally
			{
                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
            }
        }

		private void OnResendInvitationCommandExecuted()
		{
			ResendInvitationCommandExecuted?.Invoke(this, EventArgs.Empty);
        }
    }
}
