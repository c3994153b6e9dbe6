using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Zenrovio.Shared.Controls.WPF
{
    /// <summary>
    /// Runs asynchronous work to its end from synchronous code. RunSync runs it on the thread pool
    /// and waits, so the work never needs the caller's (UI) thread; RunSyncWithoutBlockingDispatcher,
    /// called on a dispatcher's thread, keeps that dispatcher processing while it waits, so work that
    /// comes back to the UI thread still completes. Exceptions of the work reach the caller as they
    /// were thrown.
    /// </summary>
    public static class AsyncHelper
    {
        public static void RunSync(Func<Task> work)
        {
            Task.Run(work).GetAwaiter().GetResult();
        }

        public static T RunSync<T>(Func<Task<T>> work)
        {
            return Task.Run(work).GetAwaiter().GetResult();
        }

        public static void RunSyncWithoutBlockingDispatcher(Func<Task> work)
        {
            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null)
            {
                RunSync(work);
                return;
            }

            var task = work();
            WaitPumping(dispatcher, task);
            task.GetAwaiter().GetResult();
        }

        public static T RunSyncWithoutBlockingDispatcher<T>(Func<Task<T>> work)
        {
            var dispatcher = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null)
            {
                return RunSync(work);
            }

            var task = work();
            WaitPumping(dispatcher, task);
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Processes the dispatcher's queue until the task has ended.
        /// </summary>
        private static void WaitPumping(Dispatcher dispatcher, Task task)
        {
            if (task.IsCompleted)
            {
                return;
            }

            var frame = new DispatcherFrame();
            task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
            Dispatcher.PushFrame(frame);
        }
    }
}
