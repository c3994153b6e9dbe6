/*
 * Checks the problem-report archive from start to finish. The test places a log file and an older
 * archive in the shared log folder, then writes the machine info file. It zips the folder's logs
 * under a report name and reads the archive back. It then checks which entries the archive holds,
 * in what order, and what text the info entry contains.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ProFit.Framework.Configuration;
using ProFit.Framework.UnhandledExceptions;
using Xunit;

namespace ProFit.Tests.UnhandledExceptions
{
    /// <summary>
    /// The archive that a problem report sends: the machine description and the application's log
    /// files, gathered from the log folder.
    /// </summary>
    public class UnhandledExceptionsTests
    {
        [Fact]
        public void TheReportArchiveHoldsTheInfoFileAndTheLogsButNoEarlierArchive()
        {
            var folder = AppPathManager.LogFilesDirectory;
            // The log folder is shared with the application, so every planted file carries a fresh
            // GUID suffix and cannot collide with files already there.
            var id = Guid.NewGuid().ToString("N");
            var log = Path.Combine(folder, $"ProFit_{id}.log");
            var earlier = Path.Combine(folder, $"Earlier_{id}.z_p");
            var archive = $"Report_{id}.z_p";
            Directory.CreateDirectory(folder);
            File.WriteAllText(log, "2026-01-01 ERROR something failed");
            File.WriteAllText(earlier, "an archive of an earlier report");
            try
            {
                // The info file must be written before zipping, because the archive is expected to
                // hold it, exactly once, as its first entry.
                Assert.True(ProFitLogFilesHelper.TryCreateInfoFile("9.8.7", "PatientBase"));

                ProFitLogFilesHelper.ZipLogFiles(archive, includeNoahLogs: false, includeDiagnosticData: false);

                // ZipLogFiles is given a bare file name and the archive is then found inside the
                // log folder. The earlier .z_p file placed there must not be swept into the new
                // archive.
                using var zip = ZipFile.OpenRead(Path.Combine(folder, archive));
                var names = zip.Entries.Select(e => e.Name).ToList();
                Assert.Equal("Info.txt", names[0]);
                Assert.Single(names, n => n == "Info.txt");
                Assert.Contains($"ProFit_{id}.log", names);
                Assert.DoesNotContain($"Earlier_{id}.z_p", names);
                using var info = new StreamReader(zip.GetEntry("Info.txt").Open());
                var text = info.ReadToEnd();
                Assert.Contains("Pro Fit version: 9.8.7", text);
                Assert.Contains("Office System: PatientBase", text);
            }
            finally
            {
                // Cleanup runs even when an assertion fails. File.Delete does not throw for a file
                // that was never created, such as the archive when zipping failed.
                File.Delete(log);
                File.Delete(earlier);
                File.Delete(Path.Combine(folder, archive));
            }
        }
    }
}
