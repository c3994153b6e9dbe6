using System.Collections.Concurrent;
using PRINOZO.Common.Logging;
using Xunit;

namespace ProFit.Tests.Logging
{
    /// <summary>
    /// Categorized logging: a logger bound to a category queues what passes its threshold, and the
    /// dispatcher's thread hands each entry to every consumer.
    /// </summary>
    public class LoggingTests
    {
        private sealed class CollectingConsumer : ILogConsumer
        {
            public readonly BlockingCollection<LogEntry> Entries = new BlockingCollection<LogEntry>();

            public void ProcessLogEntry(LogEntry logEntry) => Entries.Add(logEntry);
        }

        private sealed class ThrowingConsumer : ILogConsumer
        {
            public void ProcessLogEntry(LogEntry logEntry)
            {
                if (logEntry.Message == "boom")
                {
                    throw new InvalidOperationException("consumer failed");
                }
            }
        }

        private static LogEntry Next(CollectingConsumer consumer, string category)
        {
            // Skips the logger's own "Setting log level" entries.
            while (consumer.Entries.TryTake(out var entry, TimeSpan.FromSeconds(5)))
            {
                if (entry.Category == category)
                {
                    return entry;
                }
            }

            throw new TimeoutException("No entry of category " + category + " reached the consumer.");
        }

        [Fact]
        public void CategorizedEntryReachesConsumerThroughDispatcher()
        {
            var logger = new DefaultLogger(LogLevel.Info);
            var consumer = new CollectingConsumer();
            using (LogDispatcher.Start(logger, null, consumer))
            {
                var log = logger.BindCategory("Fitting");
                log.Debug("below the threshold");
                log.Warn("Left aid {0} dB", 12.5);
                log.Error("write failed", new IOException("port closed"));

                var warning = Next(consumer, "Fitting");
                Assert.Equal(LogLevel.Warning, warning.Severity);
                Assert.Equal("Left aid 12.5 dB", warning.Message);

                var error = Next(consumer, "Fitting");
                Assert.Equal(LogLevel.Error, error.Severity);
                // The exception follows on indented continuation lines.
                Assert.StartsWith("write failed" + Environment.NewLine + "\tSystem.IO.IOException: port closed", error.Message);
            }
        }

        [Fact]
        public void ConsumerExceptionGoesToHandlerAndLaterEntriesStillArrive()
        {
            var logger = new DefaultLogger(LogLevel.Info);
            var consumer = new CollectingConsumer();
            var handled = new BlockingCollection<Exception>();
            using (LogDispatcher.Start(logger, handled.Add, new ThrowingConsumer(), consumer))
            {
                var log = logger.BindCategory("Dfu");
                log.Info("boom");
                Assert.True(handled.TryTake(out var exception, TimeSpan.FromSeconds(5)));
                Assert.IsType<InvalidOperationException>(exception.GetBaseException());

                log.Info("after");
                Assert.Equal("after", Next(consumer, "Dfu").Message);
            }
        }

        [Fact]
        public void ThresholdsPerCategoryDecideWhatIsQueued()
        {
            var logger = new DefaultLogger(LogLevel.Warning);
            while (logger.TryDequeue(out _))
            {
            }

            var quiet = logger.BindCategory("Quiet");
            var chatty = logger.BindCategory("Chatty");
            logger.SetLogLevel("Chatty", LogLevel.Trace);
            quiet.Info("dropped");
            quiet.Fatal("kept");
            chatty.Trace("kept too");

            var messages = new List<string>();
            while (logger.TryDequeue(out var entry))
            {
                if (entry.Category != "Logging")
                {
                    messages.Add(entry.Message);
                }
            }

            Assert.Equal(new[] { "kept", "kept too" }, messages);
            Assert.Equal(LogLevel.Warning, quiet.GetLogLevel());
            Assert.Equal(LogLevel.Trace, chatty.GetLogLevel());
        }

        [Fact]
        public void NoneIsNoMessageLevel()
        {
            var log = new DefaultLogger(LogLevel.Trace).BindCategory("Any");
            Assert.Throws<InvalidOperationException>(() => log.LogMessage(LogLevel.None, "x"));
        }
    }
}
