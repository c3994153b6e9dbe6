/*
 * Shows and hides a wait dialog chosen by WaitDialogType.
 */
namespace ProFit.Framework.Communications
{
    public interface IWaitDialogService
    {
        void ShowWaitDialog(WaitDialogType waitDialogType);
        void HideWaitDialog(WaitDialogType waitDialogType);
    }
}
