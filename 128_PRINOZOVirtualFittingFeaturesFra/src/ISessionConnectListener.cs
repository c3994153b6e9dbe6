/*
 * Tracks a session connect as in progress through a disposable transaction.
 */
using System;

namespace PRINOZO.VirtualFitting.Features.Framework
{
    public interface ISessionConnectListener
    {
        IDisposable BeginSessionConnectTransaction();

        bool IsSessionConnectInProgress { get; }
    }
}
