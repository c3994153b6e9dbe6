using System;
using System.Windows;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// A dialog that stays in front of the application: owned by the application's window (a WPF
    /// window or a host's native one, through ITopMostDialogOwner) and, unless told otherwise,
    /// brought topmost again whenever it is activated.
    /// </summary>
    public class TopMostDialog : CustomWindow, ITopMostDialogOwner
    {
        static TopMostDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TopMostDialog), new FrameworkPropertyMetadata(typeof(TopMostDialog)));
        }

        public TopMostDialog()
        {
            Activated += (sender, e) =>
            {
                if (SetTopmostOnActivated)
                {
                    Topmost = true;
                }
            };
            Deactivated += (sender, e) =>
            {
                if (SetTopmostOnActivated)
                {
                    Topmost = false;
                }
            };
        }

        /// <summary>
        /// Whether activating the dialog brings it topmost (true by default).
        /// </summary>
        public bool SetTopmostOnActivated { get; set; } = true;

        /// <summary>
        /// Lets the owner take the dialog; false when it could not (it has no window yet).
        /// </summary>
        public bool SetOwner(ITopMostDialogOwner owner)
        {
            return owner != null && owner.SetAsOwner(this);
        }

        /// <summary>
        /// A dialog opened from this one is owned by it, so it shows in front of it.
        /// </summary>
        public bool SetAsOwner(TopMostDialog dialog)
        {
            dialog.Owner = this;
            return true;
        }
    }
}
