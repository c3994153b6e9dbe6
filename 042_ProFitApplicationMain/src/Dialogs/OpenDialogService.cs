/*
 * Keeps a list of open fitting dialogs so they can be closed singly or all at once; each must
 * first be registered with AddFittingDialog.
 */
using System.Collections.Generic;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Dialogs;

public class OpenDialogService
{
    public void CloseAllDialogs()
    {
        foreach (var dialog in _openFittingDialogs)
        {
            dialog.PerformClose();
        }
        // The list is cleared after the loop, because removing entries inside the foreach would
        // break enumeration.
        _openFittingDialogs.Clear();
    }

    public void CloseFittingDialog(IWindowOperations dialog)
    {
        dialog.PerformClose();

        _openFittingDialogs.Remove(dialog);
    }

    public void AddFittingDialog(IWindowOperations dialog)
    {
        _openFittingDialogs.Add(dialog);
    }

    private readonly List<IWindowOperations> _openFittingDialogs = new List<IWindowOperations>();
}
