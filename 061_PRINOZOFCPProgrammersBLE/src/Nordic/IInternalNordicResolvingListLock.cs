/*
 * Async reader lock on clearing the resolving list; disposing the awaited handle releases it.
 */
using System;
using System.Threading;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.BLE.Nordic;

public interface IInternalNordicResolvingListLock
{
	AwaitableDisposable<IDisposable> AcquireClearResolvingListLockAsReaderAsync(CancellationToken cancellationToken = default(CancellationToken));
}
