/*
 * Exposes the current coupler mode and an event raised when it changes.
 */
using System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews
{
    public interface ICouplerChanged
    {
        CouplerMode Coupler { get; }

        event EventHandler CouplerChanged;
    }
}
