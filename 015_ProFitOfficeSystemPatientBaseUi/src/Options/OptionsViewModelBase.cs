/*
 * Serves as the base for each options tab. It tracks selection for the tab strip and supplies a
 * default display name and mode that tabs override. ShowShutdownMessage shows a shutdown notice
 * and then stops the application.
 */
using ProFit.Controls.CustomMessageCore;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class OptionsViewModelBase : PatientBaseViewModelBase
    {
        private bool _isSelected;

        public virtual string DisplayName { get { return "zzz"; } }
        public virtual bool IsSupported { get { return true; } }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public virtual MaintenanceMode Mode { get { return MaintenanceMode.Users; } }

        /// <summary>
        /// Derived tabs can override this to change the body text of the shutdown notice.
        /// </summary>
        protected virtual ProFitPatientBaseStringKeys ShutdownMessageContent
        {
            get { return ProFitPatientBaseStringKeys.Options_ShutDown_UISystem_Service; }
        }

        public void ShowShutdownMessage()
        {
            // The notice is shown with Dialog as its owner before Dialog is closed and before
            // PatientBaseRoot and the UI are shut down.
            SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Options_ShutDown_Header),
                PatientBaseTranslator.GetString(ShutdownMessageContent),
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CommonButton_OK),
                MessageBoxButtons.OK, CustomMessageBoxIcon.None, "PatientBaseShutdownDialog", Dialog);

            Dialog?.Close();
            PatientBaseRoot.Instance.Shutdown();
            PatientBaseRoot.Instance.UIObserver.InvokeShutdown();
        }
    }
}
