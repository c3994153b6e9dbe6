/*
 * Exposes a settable active flag and an event for its changes.
 */
using System;

namespace ProFit.Application.FittingLogicCore
{
    public interface IIsActive
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }
}
