/*
 * Adds a shorthand that asks whether a logger currently accepts Trace-level entries.
 */
using Microsoft.Extensions.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.Logging
{
    public static class ILoggerExtensions
    {
        public static bool IsTraceEnabled(this ILogger logger)
        {
            return logger.IsEnabled(LogLevel.Trace);
        }
    }
}
