/*
 * Lets callers open the programmer selection dialog, optionally local only, and check whether a
 * fitting session is in progress.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.GlobalViews.Toast
{
    public interface ICommunicationsFittingProxy
    {
        void ShowProgrammerSelectionDialog(bool localOnly);
        bool IsInFittingSession { get; }
    }
}
