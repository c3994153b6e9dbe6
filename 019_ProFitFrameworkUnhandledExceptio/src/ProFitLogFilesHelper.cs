/*
 * Gathers support data for a problem report. It deletes the application's rolling log files,
 * writes Info.txt describing the operating system, office system, version and detected security
 * products, and packs the log folder, optional Noah logs and optional filtered Windows event logs
 * into one archive. Files reach the archive through temporary copies that are deleted afterwards,
 * and archive files already in a folder are skipped. The log folder and info path are read once
 * from AppPathManager when the type initializes and are shared by every method. ZipLogFiles adds
 * Info.txt only if it already exists, so TryCreateInfoFile must run first for the archive to
 * contain it.
 */
namespace ProFit.Framework.UnhandledExceptions;

using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Text;
using Configuration;
using log4net;
using Microsoft.Win32;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

public static class ProFitLogFilesHelper
{
    /// <summary>
    /// Event log name exported by AddDiagnosticData; ExportAndZip also uses it for the archive
    /// entry name, giving Application.evtx.
    /// </summary>
    private const string APPLICATION_EVENT_LOGS_PATH = "Application";
    private const string PATIENTBASE_LOG_PATH = "PatientBase Log";
    public const string INFO_FILENAME = "Info.txt";
    /// <summary>
    /// Matched as a case-insensitive substring in TryClearLogFiles, so rolled files whose names
    /// contain it, such as ProFit.log.1, are deleted too.
    /// </summary>
    private const string DEFAULT_LOG_FILENAME = "ProFit.log";

    /// <summary>
    /// Both archive names use the .z_p extension, which IsZipFile treats as an archive, so an
    /// archive written into the log folder is left out of later packing.
    /// </summary>
    public const string DEFAULT_LOG_ZIPFILENAME = "ProFitLogs.z_p";
    public const string DEFAULT_INSTALL_LOG_ZIPFILENAME = "ProFit_Install_Log.z_p";

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Logging failures are safe to ignore")]
    public static bool TryClearLogFiles()
    {
        // Stays true when no RollingFileAppender is configured, since the loop then does nothing.
        bool allFilesDeleted = true;
        var appenders = LogManager.GetRepository().GetAppenders();

        foreach (var appender in appenders.OfType<log4net.Appender.RollingFileAppender>())
        {
            // appender.Reset() is no longer valid as of log4net 2.0.7 because
            // it attempts to nullify the file which then fails as the file is
            // still in use by log4net even though we have closed our file stream

            bool immediateFlush = appender.ImmediateFlush;
            // Both settings are saved so the finally block can put the appender back as it was
            // configured.
            var lockingModel = appender.LockingModel;

            appender.ImmediateFlush = true;
            // With MinimalLock, log4net opens the log file only for each write, so the file is not
            // held open while the deletion runs.
            appender.LockingModel = new log4net.Appender.FileAppender.MinimalLock();

            appender.ActivateOptions(); // cause appender.File to now be pointing to file compatible with MinimalLock locking

            try
            {
                // Deletes every file in the log folder whose path contains ProFit.log; the first
                // failure stops this pass and is caught below, leaving the remaining files in
                // place.
                Directory
                    .GetFiles(_logDirectory)
                    .Where(f => f.Contains(DEFAULT_LOG_FILENAME, StringComparison.InvariantCultureIgnoreCase))
                    .ForEach(File.Delete);
            }
            catch (Exception exception)
            {
                BasicLogManager.GetLogger("ProFitLogFilesHelper").Error("Unable to delete all ProFit.log* files.", exception);
                // One failed pass makes the whole result false, even if a later appender's pass
                // succeeds.
                allFilesDeleted = false;
            }
            finally
            {
                // Runs whether or not deletion failed, so the appender does not stay on the
                // temporary settings.
                appender.ImmediateFlush = immediateFlush;
                appender.LockingModel = lockingModel;

                // Reactivating applies the restored flush and locking settings.
                appender.ActivateOptions();
            }
        }

        return allFilesDeleted;
    }

    public static void ZipLogFiles(string zipFileName, bool includeNoahLogs, bool includeDiagnosticData)
    {
        // FileMode.Create overwrites an earlier archive of the same name in the log folder.
        using var zipFileStream = new FileStream(Path.Combine(AppPathManager.LogFilesDirectory, zipFileName), FileMode.Create);
        using var zip = new ZipArchive(zipFileStream, ZipArchiveMode.Create);

        // info file
        if (File.Exists(_infoFullPath))
        {
            // Added on its own first, then excluded from the directory pass below so it is not
            // added twice; its _temp variant is excluded as well.
            AddFileToZip(new FileInfo(_infoFullPath), zip);
        }

        // log files
        AddFilesFromDirectoryToZip(_logDirectory, zip, [_infoFullPath, _infoFullPath + "_temp"]);

        // noah logs
        if (includeNoahLogs)
        {
            // A missing Noah log folder is skipped by AddFilesFromDirectoryToZip rather than
            // failing.
            AddFilesFromDirectoryToZip(_noahLogFilesDirectory, zip);
        }

        // event logs
        if (includeDiagnosticData)
        {
            // Exceptions from the event log export are not caught here or in ExportAndZip, so they
            // reach the caller of ZipLogFiles.
            AddDiagnosticData(zip);
        }
    }

    /// <summary>
    /// Exports two event logs using event log XPath filters on the System element: from
    /// Application, only events from the listed providers with Level at most 3 (critical, error and
    /// warning, plus level 0) and an age from timediff of at most 604800000 milliseconds.
    /// </summary>
    private static void AddDiagnosticData(ZipArchive zip)
    {
        // Event Viewer > Application - Noah events
        // Event Viewer > PatientBase Log - PatientBase events

        ExportAndZip(APPLICATION_EVENT_LOGS_PATH, zip, """
         *[System[
            (
                Provider[@Name='.NET Runtime'] or
                Provider[@Name='Application Error'] or
                Provider[@Name='ModuleApiService'] or
                Provider[@Name='ModuleApi Service'] or
                Provider[@Name='MsiInstaller'] or
                Provider[@Name='MSSQL$PATIENTBASE_2019'] or
                Provider[@Name='NoahClient'] or
                Provider[@Name='NoahServer'] or
                Provider[@Name='Pro Fit Support Service'] or
                Provider[@Name='Windows Error Reporting']
            )
            and TimeCreated[timediff(@SystemTime) <= 604800000]
            and Level <= 3
         ]]
         """);

        // No provider or level filter here, so every event of this log within the same age limit
        // is exported.
        ExportAndZip(PATIENTBASE_LOG_PATH, zip, "*[System[TimeCreated[timediff(@SystemTime) <= 604800000]]]");
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Logging failures are safe to ignore")]
    private static void AddFilesFromDirectoryToZip(string directory, ZipArchive zip, List<string>? exclude = null)
    {
        // A missing directory adds nothing rather than throwing.
        if (!Directory.Exists(directory))
        {
            return;
        }

        // Skips archive files and any path in exclude, compared by full name ignoring case; a null
        // exclude makes the comparison null, which != true treats as not excluded.
        var files = Directory.EnumerateFiles(directory)
            .Select(file => new FileInfo(file))
            .Where(file => !IsZipFile(file) && exclude?.Any(x => x.Equals(file.FullName, StringComparison.OrdinalIgnoreCase)) != true);

        foreach (var file in files)
        {
            // A file that cannot be read is logged and skipped, so the remaining files are still added.
            try
            {
                AddFileToZip(file, zip);
            }
            catch (Exception exception)
            {
                BasicLogManager.GetLogger("ProFitLogFilesHelper").Error($"Unable to add {file.FullName} to the log archive.", exception);
            }
        }
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Exception will always be logged")]
    private static void AddFileToZip(FileInfo fileInfo, ZipArchive zip)
    {
        // The file is copied to a temporary path and the entry is built from that copy, named with
        // the original file name rather than the temporary one.
        UseTemporaryFile(tempFileName =>
        {
            // Overwrite must be true because Path.GetTempFileName has already created an empty
            // file at that path.
            File.Copy(fileInfo.FullName, tempFileName, true);
            zip.CreateEntryFromFile(tempFileName, fileInfo.Name, CompressionLevel.Optimal);
        });
    }

    /// <summary>
    /// Creates a unique temporary file, passes its path to action, and deletes it afterwards even
    /// if action throws; a failed delete is ignored so it cannot replace the action's own
    /// exception.
    /// </summary>
    private static void UseTemporaryFile(Action<string> action)
    {
        var tempFileName = Path.GetTempFileName();

        try
        {
            action(tempFileName);
        }
        finally
        {
            if (File.Exists(tempFileName))
            {
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }
    }

    private static bool IsZipFile(FileInfo fileInfo)
    {
        // Compares the extension ignoring case, so .ZIP or .Z_P also count as archives.
        return fileInfo.Extension.Equals(".zip", StringComparison.InvariantCultureIgnoreCase)
                || fileInfo.Extension.Equals(".z_p", StringComparison.InvariantCultureIgnoreCase)
                || fileInfo.Extension.Equals(".z_ip", StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Create a reporting file that describes the machine environment. If the ProFit version
    /// or office system cannot be ascertained, pass a null value for those parameters.
    /// </summary>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "A system probably won't have any siblings")]
    public static bool TryCreateInfoFile(string proFitVersion, string? officeSystem = null)
    {
        // False only when writing the file throws; a failure to create the folder above is not
        // caught and propagates.
        bool created = true;

        if (!Directory.Exists(_logDirectory))
        {
            Directory.CreateDirectory(_logDirectory);
        }

        try
        {
            // File.CreateText replaces any existing Info.txt, so the file reflects only the latest
            // call.
            using var actual = File.CreateText(_infoFullPath);
            actual.WriteLine(ConstructInfoFileContents(proFitVersion, officeSystem));
        }
        catch (Exception exception)
        {
            LogManager.GetLogger("ProFitLogFilesHelper").Error("Unable to create Info.txt", exception);
            created = false;
        }

        return created;
    }

    /// <summary>
    /// Builds the text: an operating system line, then the office system and version lines only
    /// when non-empty, each preceded by a blank line, then the security product list.
    /// </summary>
    private static string ConstructInfoFileContents(string proFitVersion, string? officeSystem)
    {
        var infoFileContents = new StringBuilder();

        infoFileContents.AppendLine(CultureInfo.InvariantCulture, $"Operating System: {GetFriendlyOperatingSystemString()}");

        if (!string.IsNullOrEmpty(officeSystem))
        {
            infoFileContents.AppendLine();
            infoFileContents.AppendLine(CultureInfo.InvariantCulture, $"Office System: {officeSystem}");
        }

        if (!string.IsNullOrEmpty(proFitVersion))
        {
            infoFileContents.AppendLine();
            infoFileContents.AppendLine(CultureInfo.InvariantCulture, $"Pro Fit version: {proFitVersion}");
        }

        infoFileContents.AppendLine();

        var isWindowsXp = Environment.OSVersion.Version.Major <= 5;  // XP was some weird version with Win2003
        // The security product query path differs by Windows version: SecurityCenter for major
        // version 5 and below, SecurityCenter2 otherwise.
        var securityCenterNamespace = isWindowsXp ? "\\root\\SecurityCenter" : "\\root\\SecurityCenter2";

        infoFileContents.AppendLine(GetFriendlyOtherProductsString(securityCenterNamespace));

        return infoFileContents.ToString();
    }

    /// <summary>
    /// Return a friendly description of the operating system
    /// </summary>
    private static string GetFriendlyOperatingSystemString()
    {
        var productName = ReadRegistryKey(RegistryKey, "ProductName");
        // DisplayVersion is read first and ReleaseId only when it is missing.
        var release = ReadRegistryKey(RegistryKey, "DisplayVersion") ?? ReadRegistryKey(RegistryKey, "ReleaseId");
        var buildNumber = ReadRegistryKey(RegistryKey, "CurrentBuild");
        var fullBuildNumber = ReadRegistryKey(RegistryKey, "UBR");
        var versionNumber = ReadRegistryKey(RegistryKey, "CurrentVersion");
        var version = Environment.OSVersion.Version;

        // Example: CurrentBuild 19045 and UBR 1234 give 19045.1234; without UBR just 19045;
        // without CurrentBuild the four parts of Environment.OSVersion are used.
        var fullBuildVersion = buildNumber != null
            ? (fullBuildNumber != null ? buildNumber + "." + fullBuildNumber : buildNumber)
            : $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

        var name = !string.IsNullOrWhiteSpace(productName)
            ? productName
            : GetFriendlyOperatingSystemNameFromOSVersion();

        // The release text is preferred, then CurrentVersion; with neither, the parentheses hold
        // only the version numbers.
        var subName = !string.IsNullOrWhiteSpace(release)
            ? release
            : !string.IsNullOrWhiteSpace(versionNumber)
                ? versionNumber
                : null;

        // Example: name N, release 22H2, version 10.0 and build 19045.1234 give "N (22H2,
        // 10.0.19045.1234)", followed by the OS architecture such as X64.
        var os = subName != null
            ? $"{name} ({subName}, {version.Major}.{version.Minor}.{fullBuildVersion})"
            : $"{name} ({version.Major}.{version.Minor}.{fullBuildVersion})";

        return $"{os} {System.Runtime.InteropServices.RuntimeInformation.OSArchitecture}";
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Treat as optional")]
    private static string? ReadRegistryKey(string key, string valueName)
    {
        try
        {
            // Registry.GetValue returns null when the key does not exist, and any exception also
            // yields null, so each value stays optional.
            return Registry.GetValue(key, valueName, null)?.ToString();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Fallback if we cannot query OS properties
    /// </summary>
    private static string GetFriendlyOperatingSystemNameFromOSVersion()
    {
        var osVersion = Environment.OSVersion;
        // Joins platform number, major and minor version as digits and parses the result; for
        // example Win32NT (2) with version 6.1 gives 261, matched below as Windows 7.
        var operatingSystem = int.Parse(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}",
            (int) osVersion.Platform,
            osVersion.Version.Major,
            osVersion.Version.Minor), CultureInfo.InvariantCulture);

        // Unlisted combinations fall to Unknown; 2100 (Win32NT 10.0) is split by build, with 22000
        // or higher reported as Windows 11.
        string productName = operatingSystem switch
        {
            00 => "Windows 3.1",
            140 => "Windows 95",
            1410 => "Windows 98",
            1490 => "Windows ME",
            2351 => "Windows NT 3.51",
            240 => "Windows 4.0",
            250 => "Windows 2000",
            251 => "Windows XP",
            252 => "Windows 2003",
            260 => "Windows Vista/Server 2008",
            261 => "Windows 7",
            262 => "Windows 8",
            263 => "Windows 8.1",
            2100 => osVersion.Version.Build >= 22_000 ? "Windows 11" : "Windows 10",
            _ => "Unknown"
        };

        // ServicePack follows after a space, so an empty service pack leaves a trailing space.
        return string.Format(CultureInfo.InvariantCulture, "{0} {1}", productName, osVersion.ServicePack);
    }

    /// <summary>
    /// Create a formatted string of the virus scanners, anti-spyware and firewall found on the local machine
    /// </summary>
    /// <remarks>
    /// Requirements:
    /// - In Windows, the 'Management and Monitoring Tools' Windows component
    ///   which can be installed from the 'Add/Remove Windows Components' dialog.
    ///   (Requires Administrator priviledges). 
    ///   The namespace to query this information from (varies by SO) is passed 
    ///   via the root parameter.
    /// </remarks>
    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Query failures are safe to ignore")]
    private static string GetFriendlyOtherProductsString(string root)
    {
        // Each product type is queried separately, so a ManagementException for one adds a note
        // and the others still run; any other exception returns an empty string for the whole
        // list.
        try
        {
            var list = new StringBuilder();

            AppendDetectedSoftware("Anti-Virus", "AntivirusProduct");
            AppendDetectedSoftware("Anti-Spyware", "AntispywareProduct");
            AppendDetectedSoftware("Firewall", "FirewallProduct");

            return list.ToString();

            void AppendDetectedSoftware(string productName, string productQueryString)
            {
                try
                {
                    list.AppendLine(CultureInfo.InvariantCulture, $"{productName} products installed:");

                    // Queries WMI on the local machine name joined with the namespace passed in
                    // root, for example \\NAME\root\SecurityCenter2.
                    using var query = new ManagementObjectSearcher(@"\\" + Environment.MachineName + root, "SELECT * FROM " + productQueryString);
                    using var software = query.Get();

                    // With no instances, the heading is followed by None detected.
                    if (software.Count == 0)
                    {
                        list.AppendLine("None detected");
                        return;
                    }

                    var productNames = new List<string>();
                    foreach (var software1 in software)
                    {
                        // A null displayName becomes an empty string and is skipped, and duplicate
                        // names are listed once.
                        var name = (software1["displayName"] ?? "").ToString();

                        if (!string.IsNullOrEmpty(name) && !productNames.Contains(name))
                        {
                            productNames.Add(name);
                        }

                        software1.Dispose();
                    }

                    foreach (var name in productNames)
                    {
                        list.AppendLine(name);
                    }
                }
                catch (ManagementException)
                {
                    list.AppendLine();
                    // Append leaves the line open; the AppendLine after the catch ends it.
                    list.Append(CultureInfo.InvariantCulture, $"Windows machines require the 'Management and Monitoring Tools' Windows component to detect {productName} product information");
                }

                // Separates each product section with a blank line.
                list.AppendLine();
            }
        }
        catch
        {
            return string.Empty;
        }
    }

    private static void ExportAndZip(string logName, ZipArchive zip, string query = "*")
    {
        // A new GUID gives each export its own temporary .evtx path.
        var tempFile = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.evtx");
        try
        {
            using var session = new EventLogSession();
            // The final true tolerates query errors during export; a missing log or other failure
            // throws out of this method after the temporary file is cleaned up.
            session.ExportLog(logName, PathType.LogName, query, tempFile, true);

            // The entry is named after the log, so "PatientBase Log" becomes "PatientBase
            // Log.evtx".
            zip.CreateEntryFromFile(tempFile, logName + ".evtx", CompressionLevel.Optimal);
        }
        finally
        {
            if (File.Exists(tempFile))
            {
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }
    }

    /// <summary>
    /// Read once during type initialization, so a later change to AppPathManager.LogFilesDirectory
    /// is not seen here.
    /// </summary>
    private static readonly string _logDirectory = AppPathManager.LogFilesDirectory;
    private static readonly string _infoFullPath = Path.Combine(_logDirectory, INFO_FILENAME);
    /// <summary>
    /// The log folder and the info file in it, for the log-file dialog that packs them itself.
    /// </summary>
    public static string LOG_DIRECTORY => _logDirectory;
    public static string INFO_FULLPATH => _infoFullPath;

    /// <summary>
    /// ZipLogFiles reads this folder only when includeNoahLogs is set.
    /// </summary>
    private static readonly string _noahLogFilesDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HIMSA", "Noah", "Logs");

    /// <summary>
    /// Key read by ReadRegistryKey for the Windows product name, release and build values.
    /// </summary>
    private const string RegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
}
