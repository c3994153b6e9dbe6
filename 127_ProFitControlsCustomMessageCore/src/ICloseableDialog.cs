using System;

namespace ProFit.Controls.CustomMessageCore
{
    /// <summary>
    /// The dialog host assigns PerformClose so that code outside the dialog can close it.
    /// </summary>
    public interface ICloseableDialog
    {
        /// <summary>
        /// Function to call to close the window.
        /// </summary>
        Action PerformClose { get; set; }
    }
}
