/*
 * Static helpers for AutoREM text: they join an inspire message with a tool message, and they
 * write info or error log lines that carry an "AutoREM" prefix and the current managed thread id.
 */
using ProFit.Framework.Components;
using System;
using System.Linq;
using System.Text;
using System.Threading;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    internal static class AutoRealEarHelper
    {
        /// <summary>
        /// ("Failed", "timeout") gives "Failed: timeout". ("Failed", null) or ("Failed", "") gives
        /// "Failed.".
        /// </summary>
        internal static string CombineInspireAndToolMessage(string inspireMessage, string toolMessage)
        {
            StringBuilder sb = new StringBuilder(inspireMessage);
            if (!string.IsNullOrEmpty(toolMessage))
            {
                sb.Append(": ");
                sb.Append(toolMessage);
            }
            else
            {
                sb.Append(".");
            }

            return sb.ToString();
        }

        internal static void LogMessage(string message)
        {
            // Invariant formatting keeps the thread id in culture-independent digits, for example
            // "AutoREM (7): started".
            string optomizedMessage = FormattableString.Invariant($"AutoREM ({Thread.CurrentThread.ManagedThreadId}): {message}");
            IBasicLog logger = BasicLogManager.GetLogger(typeof(AutoRealEarHelper));
            logger.Info(optomizedMessage, null);
        }

        internal static void LogError(string message, Exception ex)
        {
            string optomizedMessage = FormattableString.Invariant($"AutoREM ({Thread.CurrentThread.ManagedThreadId}): {message}");
            IBasicLog logger = BasicLogManager.GetLogger(typeof(AutoRealEarHelper));
            logger.Error(optomizedMessage, ex);
        }
    }
}
