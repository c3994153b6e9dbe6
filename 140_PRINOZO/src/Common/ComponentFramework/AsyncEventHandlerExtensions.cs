using System.Threading.Tasks;
using System.Threading;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Contains extension methods on the two async event handlers.
    /// </summary>
    public static class AsyncEventHandlerExtensions
    {
        /// <remarks>
        /// This is different than a typical event style because of the 
        /// recommendations from Microsoft to propogate cancellationtokens through
        /// the application stack. That becomes impossible with traditional event
        /// handlers because you don't control the distribution of those events.
        /// </remarks>
        public static async Task InvokeSafelyAsync<T>(this AsyncEventHandler<T> handler, object sender, T argument, CancellationToken cancellationToken = default)
        {
            // A null handler means nobody subscribed, so the call completes without doing
            // anything.
            if(handler != null)
            {
                // ConfigureAwait(false) avoids resuming on the caller's synchronization context
                // after the handlers finish.
                var handlers = handler.GetInvocationList();
                var tasks = new Task[handlers.Length];
                for (int i = 0; i < handlers.Length; i++)
                {
                    tasks[i] = ((AsyncEventHandler<T>)handlers[i]).Invoke(sender, argument, cancellationToken);
                }
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
        }

        /// <remarks>
        /// See similar method for details.
        /// </remarks>
        public static async Task InvokeSafelyAsync(this AsyncEventHandler handler, object sender, CancellationToken cancellationToken = default)
        {
            if (handler != null)
            {
                var handlers = handler.GetInvocationList();
                var tasks = new Task[handlers.Length];
                for (int i = 0; i < handlers.Length; i++)
                {
                    tasks[i] = ((AsyncEventHandler)handlers[i]).Invoke(sender, cancellationToken);
                }
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
        }
    }
}
