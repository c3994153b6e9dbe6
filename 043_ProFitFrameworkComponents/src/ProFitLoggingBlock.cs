/*
 * A LoggingBlock that writes its closing message to an IBasicLog instead of a logger of its own.
 * The base class receives null as its logger, together with the level, category and title. On
 * disposal, the base Message is written once at the stored level, and then base disposal runs.
 */
using PRINOZO.Common.Logging;
using System;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// A type of <see cref="LoggingBlock"/> that logs to a <see cref="IBasicLog"/> type logger.
    /// </summary>
    public class ProFitLoggingBlock : LoggingBlock
    {
        private readonly IBasicLog _basicLogger;
        private readonly LogLevel _level;

        /// <summary>
        /// The base gets a null logger, so the only output goes through _basicLogger in Dispose.
        /// </summary>
        public ProFitLoggingBlock(IBasicLog basicLogger, LogLevel level, string category, string summaryTitle) : base(null, level, category, summaryTitle)
        {
            _basicLogger = basicLogger;
            _level = level;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // With no basic logger nothing is written, but base disposal still runs.
            if (_basicLogger != null)
            {
                switch (_level)
                {
                    // Off writes nothing.
                    case LogLevel.Off:
                        break;
                    case LogLevel.Fatal:
                        _basicLogger.Fatal(Message);
                        break;
                    case LogLevel.Error:
                        _basicLogger.Error(Message);
                        break;
                    case LogLevel.Warn:
                        _basicLogger.Warn(Message);
                        break;
                    case LogLevel.Info:
                        _basicLogger.Info(Message);
                        break;
                    case LogLevel.Debug:
                        _basicLogger.Debug(Message);
                        break;
                    default:
                        // Any other level value throws here, before base.Dispose is reached.
                        throw new ArgumentOutOfRangeException();
                }
            }
            base.Dispose(disposing);
        }
    }
}
