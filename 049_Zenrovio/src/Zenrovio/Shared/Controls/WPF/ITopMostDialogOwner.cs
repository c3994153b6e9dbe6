namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// A window (WPF or native) that a TopMostDialog can be owned by.
    /// </summary>
    public interface ITopMostDialogOwner
    {
        /// <summary>
        /// Makes this the dialog's owner; false when it can't (no window yet).
        /// </summary>
        bool SetAsOwner(TopMostDialog dialog);
    }
}
