using System;
using PRINOZO.Common.Logging;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Extensions for creating ProFit logging blocks.
    /// </summary>
    public static class LoggingExtensions
    {
        /// <summary>
        /// Creates a formatted string to use for the summary log message argument.
        /// </summary>
        /// <param name="summary">The section name to format.</param>
        public static string MakeSummaryString(this string summary)
        {
            // Invariant formatting keeps the marker culture-independent; for example "Load"
            // becomes "/[Load]/".
            return FormattableString.Invariant($"/[{summary}]/");
        }
        
        /// <inheritdoc cref="MakeSummaryString(string)"/>
        public static string MakeSummaryString(this Logger logger, string summary)
        {
            return MakeSummaryString(summary);
        }

        /// <inheritdoc cref="MakeSummaryString(string)"/>
        public static string MakeSummaryString(this ICategorizedLogger logger, string summary)
        {
            return MakeSummaryString(summary);
        }

        /// <inheritdoc cref="MakeSummaryString(string)"/>
        public static string MakeSummaryString(this IBasicLog log, string summary)
        {
            return MakeSummaryString(summary);
        }

        /// <summary>
        /// Create a logging block to wrap long methods.
        /// </summary>
        /// <param name="log">The logger.</param>
        /// <param name="level">The logging level.</param>
        /// <param name="summaryTitle">The section summary name</param>
        public static ProFitLoggingBlock CreateBlock(this IBasicLog log, LogLevel level, string summaryTitle)
        {
            return new ProFitLoggingBlock(log, level, log.Category, summaryTitle);
        }
    }
}
