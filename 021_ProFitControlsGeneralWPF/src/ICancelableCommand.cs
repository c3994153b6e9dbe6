using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// The core ICommand does not allow cancel functionality, so this extends the ICommand interface to provide cancelling functionality when appropriate.
    /// </summary>
    public interface ICancelableCommand : ICommand
    {
        /// <summary>
        ///  Attempts to execute the command if possible, and returns a value indicating whether the execution succeeded.
        /// </summary>
        bool TryExecute();
    }
}
