/*
 * Active-state flag with an event raised whenever that state changes.
 */
using System;

namespace ProFit.Controls.General.WPF
{
    public interface IIsActive
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;

    }
}
