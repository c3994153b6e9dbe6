/*
 * Runs an action on the thread pool without waiting for it, logging any exception it throws.
 */
using PRINOZO.Common.Logging;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static PRINOZO.Common.Logging.Logger;

namespace ProFit.Framework.Components
{
    public static class BackgroundTask
    {
        /// <summary>
        /// Callers get no Task back, so a failure shows only in the log under logCategory, which
        /// defaults to the calling member's name.
        /// </summary>
        public static void Run(Action action, [CallerMemberName] string logCategory = "BackgroundTask")
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Common().Error(logCategory, "A background task threw an exception.", e);
                }
            });
        }
    }
}
