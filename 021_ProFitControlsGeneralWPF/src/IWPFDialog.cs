using System;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A general interface for a WPF/XAML dialog to implement in order for use in the View Manager.
    /// </summary>
    public interface IWPFDialog
    {
        /// <summary>
        /// Returns an object rather than bool?, so implementations can hand back any result.
        /// </summary>
        object ShowDialog();
        void PerformClose();
        event EventHandler ContentRendered;
    }
}
