/*
 * Runs a product installer only when it is newer than what is installed, and writes every step to
 * an append-mode log file. Main redirects console output to the log. It reads the installed
 * version through MsiUtilities and compares it with the file version of the Setup.exe that sits
 * beside this executable. If the installed version is older or missing, it runs Setup.exe with
 * passive or silent switches and returns that exit code. Its own codes are -10 for a missing
 * Setup.exe, -11 for a bad argument and -12 for any exception. The service's executable version is
 * logged before and after through a registry lookup.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace Bootstrapper
{
    class Program
    {
        static int Main(string[] args)
        {
            
            // The log folder sits under the machine-wide common application data folder, so all
            // users' runs write to the same file.
            string logDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"HIMSA\Noah\Logs");
            string logFilePath = System.IO.Path.Combine(logDir, "Zendavex_Bootstrapper.log");
            System.Version installedVersion = null;

            try
            {
                // Ensure log directory exists
                Directory.CreateDirectory(logDir);

                // Appending keeps the history of earlier runs, and redirecting both console
                // streams sends every later Console.WriteLine, including those in the helpers,
                // into this file.
                using (StreamWriter writer = new StreamWriter(logFilePath, true)) // Append mode
                {
                    writer.AutoFlush = true; // Ensure logs are written immediately
                    Console.SetOut(writer);
                    Console.SetError(writer);

                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Bootstrapper started.");
                    var installedVersions = MsiUtilities.GetInstalledVersionsFromUpgradeCode("{95469C46-5FC3-4C2C-BB6F-23F71B0EF93D}");
                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Installed ModuleApiService Version: {installedVersions.FirstOrDefault()}, Count: {installedVersions.Count}");
                    if(installedVersions.Count>0)
                    {
                        // Only the first related product is compared. A version string that
                        // Version cannot parse throws and ends in the -12 path.
                        installedVersion = new Version(installedVersions.First());
                    }
                    LogModuleApiServiceVersionInformation();
                    
                    // BaseDirectory is the folder of this executable, which need not be the
                    // process's working directory.
                    string setupExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup.exe");

                    if (!File.Exists(setupExePath))
                    {
                        Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Error: Setup.exe not found in the current directory.");
                        return -10;
                    }

                    string msiArgs = "/v\"/qb\""; // Default to /passive
                    // Only args[0] is checked, ignoring case; other arguments are ignored. With no
                    // arguments, the passive default stays.
                    if (args.Length > 0)
                    {
                        switch (args[0].ToLower())
                        {
                            case "/passive":
                                msiArgs = "/v\"/qb\"";
                                break;
                            case "/silent":
                                // The /s switch is added only in the silent case, and msiexec's
                                // /qn runs with no UI where /qb shows a basic progress UI.
                                msiArgs = "/s /v\"/qn\"";
                                break;
                            default:
                                Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Invalid argument. Use /passive or /silent.");
                                return -11;
                        }
                    }

                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Installed Setup.exe File Version: {installedVersion}");

                    var setupExeFileVersion = FileVersionInfo.GetVersionInfo(setupExePath);
                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] This Setup.exe File Version: {setupExeFileVersion.FileVersion} (Product Version: {setupExeFileVersion.ProductVersion})");

                    var setupExeVersion = new Version(setupExeFileVersion.FileVersion);
                    // When nothing is installed, installedVersion stays null and setup always runs; an installed
                    // version equal to or above the package file version returns 0 without running
                    // setup.
                    if (installedVersion != null && installedVersion >= setupExeVersion)
                    {
                        Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] No update required");
                        LogModuleApiServiceVersionInformation();
                        return 0;
                    }

                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Running installation with arguments: {msiArgs}");
                    int exitCode = RunProcess(setupExePath, msiArgs);
                    
                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] exitCode: {exitCode}");

                    Console.WriteLine(exitCode == 0
                        ? $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Installation completed successfully."
                        : $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Installation failed with exit code: {exitCode}");

                    LogModuleApiServiceVersionInformation();

                    // Setup's exit code, or -1 from RunProcess, becomes the bootstrapper's own
                    // exit code.
                    return exitCode;
                }
            }
            catch (Exception e)
            {
                // Ensure directory exists before writing exception log
                Directory.CreateDirectory(logDir);
                // By this point the using block has disposed the writer, so the log file is free
                // to append to directly.
                File.AppendAllText(logFilePath, $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Error: {e.Message}{Environment.NewLine}");
                return -12;
            }
        }

        /// <summary>
        /// Logs the service executable's file and product versions. When GetServiceFilePath returns
        /// null or the file is gone, File.Exists is false and nothing is logged.
        /// </summary>
        static void LogModuleApiServiceVersionInformation()
        {
            string nimServicePath = GetServiceFilePath("ModuleApiService");
            if (File.Exists(nimServicePath))
            {
                var nimFileInfo = FileVersionInfo.GetVersionInfo(nimServicePath);
                Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] ModuleApiService.exe: File Version: {nimFileInfo.FileVersion} (Product Version: {nimFileInfo.ProductVersion})");
            }
        }

        /// <summary>
        /// Starts the file without a window, blocks until it exits and returns its exit code. Any
        /// exception is logged and turns into -1.
        /// </summary>
        static int RunProcess(string filePath, string arguments)
        {
            Process process = null;

            try
            {
                process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = filePath,
                        Arguments = arguments,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };

                process.Start();
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (System.Exception e)
            {
                Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Error: {e.Message}");
                if (process != null)
                {
                    Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Process ExitCode: {process.ExitCode}");
                }
                return -1;
            }
        }

        /// <summary>
        /// Reads the service's ImagePath from its registry key under the local machine hive. It
        /// returns null when the key or value is absent or the read throws.
        /// </summary>
        static string GetServiceFilePath(string serviceName)
        {
            try
            {
                string registryPath = @"SYSTEM\CurrentControlSet\Services\" + serviceName;
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryPath))
                {
                    if (key != null)
                    {
                        var imagePath = key.GetValue("ImagePath");
                        if (imagePath != null)
                        {
                            // Remove quotes and any command-line args
                            return imagePath.ToString().Trim('"').Split(new[] { ".exe" }, System.StringSplitOptions.None)[0] + ".exe";
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine($"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}] Error retrieving service path for {serviceName}: {e.Message}");
            }
            return null;
        }     
    }
}
