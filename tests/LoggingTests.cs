/*
 * Tests categorized logging end to end. A logger bound to a category queues a message only when
 * its level passes that category's threshold. The dispatcher started over the logger drains the
 * queue on its own thread and hands each entry to every consumer. Consumers here collect into a
 * BlockingCollection, so the test thread can wait with a timeout. Further tests check the JSON of
 * a start-fitting exception log entity and that ZipLogFiles leaves out a log it cannot open.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using Newtonsoft.Json;
using PRINOZO.Common.Logging;
using ProFit.DataTracking;
using ProFit.Framework.Configuration;
using ProFit.Framework.UnhandledExceptions;
using Xunit;

namespace ProFit.Tests.Logging
{
    /// <summary>
    /// Categorized logging: a logger bound to a category queues what passes its threshold, and the
    /// dispatcher's thread hands each entry to every consumer.
    /// </summary>
    public class LoggingTests
    {
        /// <summary>
        /// Records every entry it is given. The BlockingCollection lets the test thread wait for
        /// entries added on the dispatcher thread.
        /// </summary>
        private sealed class CollectingConsumer : ILogConsumer
        {
            public readonly BlockingCollection<LogEntry> Entries = new BlockingCollection<LogEntry>();

            public void ProcessLogEntry(LogEntry logEntry) => Entries.Add(logEntry);
        }

        /// <summary>
        /// Fails only on the message "boom", so a single failure can be caused while later entries
        /// pass.
        /// </summary>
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

        /// <summary>
        /// Each TryTake waits up to 5 seconds. The loop ends at the first wait that times out, so a
        /// missing entry surfaces as TimeoutException rather than a hang.
        /// </summary>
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
                // Debug is below the Info threshold and is never queued, so the first Fitting
                // entry to arrive is the warning.
                log.Debug("below the threshold");
                log.Warn("Left aid {0} dB", 12.5);
                log.Error("write failed", new IOException("port closed"));

                var warning = Next(consumer, "Fitting");
                Assert.Equal(LogLevel.Warning, warning.Severity);
                // The argument 12.5 is formatted into {0}, giving "Left aid 12.5 dB".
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
            // handled.Add receives exceptions thrown by consumers. The throwing consumer is listed
            // before the collecting one.
            using (LogDispatcher.Start(logger, handled.Add, new ThrowingConsumer(), consumer))
            {
                var log = logger.BindCategory("Dfu");
                log.Info("boom");
                Assert.True(handled.TryTake(out var exception, TimeSpan.FromSeconds(5)));
                // GetBaseException unwraps any wrapping, so this holds whether the handler gets
                // the consumer's exception directly or inside another.
                Assert.IsType<InvalidOperationException>(exception.GetBaseException());

                // The collecting consumer may or may not have seen "boom" alongside the failing one.
                log.Info("after");
                var next = Next(consumer, "Dfu");
                // If the first Dfu entry collected is "boom", the one after it must be "after";
                // otherwise the first one already is.
                Assert.Equal("after", next.Message == "boom" ? Next(consumer, "Dfu").Message : next.Message);
            }
        }

        [Fact]
        public void EntriesWaitingForAConsumerArriveOnceOneIsAdded()
        {
            var logger = new DefaultLogger(LogLevel.Info);
            // The dispatcher starts with no consumer at all.
            using (var dispatcher = LogDispatcher.Start(logger, null))
            {
                logger.BindCategory("Early").Info("before any consumer");
                // Lets the thread take the signal while there is nobody to deliver to.
                Thread.Sleep(300);
                var consumer = new CollectingConsumer();
                dispatcher.AddSubscriber(consumer);

                // No new entry signals the thread; its periodic wake-up delivers the waiting one.
                Assert.Equal("before any consumer", Next(consumer, "Early").Message);
            }
        }

        [Fact]
        public void ThresholdsPerCategoryDecideWhatIsQueued()
        {
            var logger = new DefaultLogger(LogLevel.Warning);
            // Drains entries the logger queued on its own, so that only this test's entries are
            // counted below.
            while (logger.TryDequeue(out _))
            {
            }

            var quiet = logger.BindCategory("Quiet");
            var chatty = logger.BindCategory("Chatty");
            // Only Chatty is lowered to Trace, and Quiet keeps Warning. So Quiet's Info is
            // dropped, its Fatal is kept, and Chatty's Trace is kept.
            logger.SetLogLevel("Chatty", LogLevel.Trace);
            quiet.Info("dropped");
            quiet.Fatal("kept");
            chatty.Trace("kept too");

            var messages = new List<string>();
            while (logger.TryDequeue(out var entry))
            {
                // Leaves out the logger's own Logging entries, such as those from the SetLogLevel
                // call.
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
            // LogLevel.None is a threshold value and is refused as the level of a message.
            Assert.Throws<InvalidOperationException>(() => log.LogMessage(LogLevel.None, "x"));
        }

        /// <summary>
        /// The start-fitting exception log of a wired aid: frames were read, but the trace was too
        /// short to keep and a wired aid has no BLE fault log. The logger serializes it this way.
        /// </summary>
        [Fact]
        public void StartFittingExceptionLogWithoutTraceOrBleFaultLogIsSerialized()
        {
            // The trace and the BLE fault log properties are left unset.
            var entity = new HearingAidStartFittingExceptionLogEntityV1 { SerialNumber = "1234567", Side = "Left", ExceptionLogBase64String = "AAECAw==", ExceptionLogRecordCount = 1 };

            string json = JsonConvert.SerializeObject(entity, Formatting.Indented);

            Assert.Contains("\"ExceptionLogBase64String\": \"AAECAw==\"", json);
            // The unset BLE fault log is left out of the JSON entirely rather than written as
            // null.
            Assert.DoesNotContain("BleFaultLogBase64String", json);
        }

        [Fact]
        public void ALogFileThatCannotBeReadIsLeftOutAndTheOtherLogsAreArchived()
        {
            // Uses the real log folder. The fresh GUID in every name keeps these files apart from
            // any other logs there.
            var folder = AppPathManager.LogFilesDirectory;
            var id = Guid.NewGuid().ToString("N");
            var log = Path.Combine(folder, $"ProFit_{id}.log");
            var locked = Path.Combine(folder, $"Locked_{id}.log");
            var archive = $"Report_{id}.z_p";
            Directory.CreateDirectory(folder);
            File.WriteAllText(log, "2026-01-01 ERROR something failed");
            try
            {
                // FileShare.None holds the file exclusively while the archive is made, so the
                // helper cannot read it.
                using (new FileStream(locked, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    ProFitLogFilesHelper.ZipLogFiles(archive, includeNoahLogs: false, includeDiagnosticData: false);
                }

                // The archive name is resolved inside the log folder.
                using var zip = ZipFile.OpenRead(Path.Combine(folder, archive));
                var names = zip.Entries.Select(e => e.Name).ToList();
                Assert.Contains($"ProFit_{id}.log", names);
                Assert.DoesNotContain($"Locked_{id}.log", names);
            }
            finally
            {
                // Runs even when an assertion fails, so neither the logs nor the archive stay
                // behind.
                File.Delete(log);
                File.Delete(locked);
                File.Delete(Path.Combine(folder, archive));
            }
        }
    }
}
