using System.Windows.Forms;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main
{
    /// <summary>
    /// A window that dialogs are shown over: its native handle disables it while a modal dialog
    /// runs, and a TopMostDialog can be owned by it.
    /// </summary>
    public interface IDialogOwner : IWin32Window, ITopMostDialogOwner
    {
    }
}
