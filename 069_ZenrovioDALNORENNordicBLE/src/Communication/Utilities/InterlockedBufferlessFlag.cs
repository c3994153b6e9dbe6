using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    /// <summary>
    /// This interface documents and standardizes what external
    /// consumers expect when receiving producer events for processing
    /// </summary>
    /// <typeparam name="T"></typeparam> <!-- message type -->
    /// <typeparam name="K"></typeparam> <!-- key type for unique conusmers data access -->
    public interface IKeyedProducerQueue<T, K> where K : IEquatable<K>, IComparable<K>
    {
        /// <summary>
        /// This method will callback all consumers with the new broadcast data.
        /// This method will block until all callback methods registered to
        /// consumers have returned (assumes a stack-like process to serve data)
        /// </summary>
        /// <param name="itemToPost"></param>
        void BroadcastItem(T itemToPost);

        /// <summary>
        /// This method will callback broadcasting consumers and all consumers with
        /// a `consumerKeysToNotify` behavior with the new broadcast data.
        ///
        /// This method will block until all callback methods registered to
        /// consumers have returned (assumes a stack-like process to serve data)
        /// </summary>
        /// <param name="itemToPost"></param>
        /// <param name="consumerKeysToNotify">Only consumers with this key will be notified of new data (if they are not set to automatically receive broadcasts)</param>
        void PostItem(T itemToPost, K consumerKeysToNotify);

        /// <summary>
        /// Register a consumer to this instance so it receives future updates/broadcasts.
        /// </summary>
        /// <param name="keyValue">This is the key value the instance is subscribing as. Note that multiple instances can subscribe as the same key</param>
        /// <param name="consumerCallback">This is the callback that will be invoked synchrnously from inside the thread that implements BroadcastItem(...) or PostItem(...)</param>
        /// <param name="acceptBroadcasts">This is a flag that tells the producer when this given consumer should always receive upates, even when not targeted with a PostItem(,keyValue)</param>
        /// <param name="replaceIfExisting">This is a flag that signals when to completely override the settings of an existing instance subscribing with the exact key.</param>
        /// <returns></returns>
        bool RegisterConsumer(K keyValue, Action<T> consumerCallback, bool acceptBroadcasts,  bool replaceIfExisting = false);

        /// <summary>
        /// This can be used to later subscribe a channel to `accept broadcasts`
        /// </summary>
        /// <param name="keyValue"></param>
        /// <param name="acceptBroadcasts"></param>
        /// <returns></returns>
        bool SetAcceptsBroadcasts(K keyValue, bool acceptBroadcasts);

        /// <summary>
        /// Removes the consumer with the exact K =,eq key.  If multiple instance were registered at the same key,
        /// the latest one will be removed
        /// </summary>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        bool RemoveConsumer(K keyValue);
    }

    /// <summary>
    /// A background loop with explicit start and stop; Completion finishes only after EndWork.
    /// </summary>
    public interface IAsyncWorker
    {
        /// <summary>
        /// This task can be awaited when the worker has been successfully started with
        /// `StartWork`.  Awaiting this task will stall until `EndWork` has been called
        /// and the work has signalled to shut off
        /// </summary>
        Task Completion { get; }

        /// <summary>
        /// This is a non-blocking version of `StartWorkAndWaitForSpinup` which lets the
        /// background work thread run asynchronously.  If the wait to start is needed
        /// for reasons other than thread scheduling, use `StartWorkAndWaitForSpinup` instead.
        /// </summary>
        /// <param name="token"></param>
        void StartWork(CancellationToken token);

        /// <summary>
        /// Launches a thread-pool based task to implement the worker. This call
        /// will return once the process has officially spun up and is running
        /// </summary>
        /// <param name="token">Can be used to stop the work from responding to further calls at any time</param>
        Task StartWorkAndWaitForSpinup(CancellationToken token);

        /// <summary>
        /// Signals to the async worker that it should quit. The Task
        /// `Completion` property can be awaited to wait for the task
        /// to actually end.
        /// </summary>
        void EndWork();

        /// <summary>
        /// A simple method for consumning the CompletionTask and handling exceptions
        /// that result from Task aggregation.
        ///
        /// Simply call `EndWorkAndConsumeCompletion()` when you are done using an instance
        /// of IAsyncWorker instead of chaining calls to `EndWork(), Task.Wait(), CompletionTask.Wait() and Dispose()`
        /// </summary>
        Task EndWorkAndConsumeCompletion();
    }
}
