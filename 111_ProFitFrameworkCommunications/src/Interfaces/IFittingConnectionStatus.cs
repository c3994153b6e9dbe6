/*
 * Event argument types carrying the previous and new status for fitting connection and instrument
 * connection changes; both values are set once in the constructor and exposed through get-only
 * properties.
 */
using System;

// ReSharper disable once CheckNamespace
namespace ProFit.Framework.Communications.Interfaces
{

    /// <summary>
    /// Handlers compare OldStatus and NewStatus to see which transition occurred.
    /// </summary>
    public class FittingConnectionStatusEventArgs : EventArgs
    {
        public FittingConnectionStatus OldStatus { get; }
        public FittingConnectionStatus NewStatus { get; }

        public FittingConnectionStatusEventArgs(
            FittingConnectionStatus oldStatus,
            FittingConnectionStatus newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }
    }
    
    /// <summary>
    /// Same pattern as the fitting class, but for instrument connection status.
    /// </summary>
    public class InstrumentConnectionStatusEventArgs : EventArgs
    {
        public InstrumentConnectionStatus OldStatus { get; }
        public InstrumentConnectionStatus NewStatus { get; }

        public InstrumentConnectionStatusEventArgs(
            InstrumentConnectionStatus oldStatus,
            InstrumentConnectionStatus newStatus)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
        }
    }
}
