/*
 * Collects installer diagnostics for support and offers to send them by mail or save them to the
 * desktop. On construction it writes Info.txt (OS, version and WMI-reported security products)
 * into the log directory and checks the registry for a mailto handler. Each action calls ZipFiles,
 * which packs Info.txt plus the customer text and the matching installer logs into one archive,
 * and then either copies it to the desktop or attaches it to a MAPI mail. The Closed handler is
 * how this model asks its host to close the window; EmailClientInstalled reports whether mail can
 * be tried.
 */
using System;
using System.IO;
using System.Windows;
using System.Management;
using System.Security.Permissions;
using System.Windows.Input;
using log4net;
using System.Collections.Generic;
using System.IO.Compression;
using System.Globalization;
using ProFit.Setup.Translation;

namespace ProFit.Setup.Setup_Log_Files
{
    public class SetupLogFilesViewModel : Zenrovio.Shared.Framework.MVVM.BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Invoked by Close with this model as sender and EventArgs.Empty; when nothing is
        /// attached, Close does nothing.
        /// </summary>
        public EventHandler Closed;

        private static readonly string _logDirectory = AppSettings.LogFilesDirectory;
        private static readonly string _infoPath = Path.Combine(_logDirectory, "Info.txt");
        /// <summary>
        /// Rebuilt from scratch by every ZipFiles call; both the desktop copy and the mail
        /// attachment read this file.
        /// </summary>
        private static readonly string _zipPath = Path.Combine(_logDirectory, "ProFitLogs.z_p");
        /// <summary>
        /// Resolved once per process from the current user's Desktop folder; ExecuteSaveToDesktop
        /// overwrites any earlier copy.
        /// </summary>
        private static readonly string _zipDesktopPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "ProFit_Install_Logs.z_p");
        /// <summary>
        /// Same folder as the log directory; ZipFiles scans every file in it for installer logs.
        /// </summary>
        private static readonly string _setupLogFileDirectory = _logDirectory;

        private bool _emailClientInstalled;

        public SetupLogFilesViewModel()
        {
            this.InspireSupportEmailDisplay = "softwaresupport@vendor.example";
            // Four translated paragraphs, each followed by a blank line; this text becomes the
            // mail body and is also appended to the copy of Info.txt inside the archive.
            this.CustomerText = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesText1) + Environment.NewLine + Environment.NewLine + InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesText2) + Environment.NewLine + Environment.NewLine + InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesText3) + Environment.NewLine + Environment.NewLine + InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesText4) + Environment.NewLine + Environment.NewLine;

            // Info.txt is written once, when the window opens, so later actions pack that
            // snapshot; ZipFiles skips it if the file could not be created.
            string infoFileContents = this.ConstructInfoFileContents();
            CreateInfoFile(infoFileContents);

            // Registry.GetValue returns null when the key is missing and the empty-string default
            // when the default value is missing; both cases give false below.
            var result = (string)Microsoft.Win32.Registry.GetValue(
                    @"HKEY_CLASSES_ROOT\mailto\shell\open\command",
                    string.Empty,
                    string.Empty);

            this.EmailClientInstalled = string.IsNullOrEmpty(result) ? false : true;
        }

        public string CustomerText { get; set; }
        public string InspireSupportEmailDisplay { get; set; }

        /// <summary>
        /// Any exception from zipping or copying counts as failure and shows the failure message;
        /// on success Closed is raised first and the success message is shown afterwards.
        /// </summary>
        public void ExecuteSaveToDesktop()
        {
            bool success = true;
            try
            {
                this.ZipFiles();
                File.Copy(_zipPath, _zipDesktopPath, true);                
            }
            catch (Exception)
            {
                success = false;
            }

            if(success)
            {
                this.Close();
            }

            string message = (success) ? InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesMessage2) : InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesMessage3);
            string caption = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.InstallationErrorsDialogTitle);
            MessageBox.Show(message, caption);
        }

        /// <summary>
        /// A false result from SendMail shows nothing here; only exceptions thrown while zipping or
        /// reading strings are logged.
        /// </summary>
        public void ExecuteSendEmail()
        {
            try
            {
                this.ZipFiles();

                // Send email
                var emailContentSubject = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesContentSubject);
                if (this.SendMail(this.InspireSupportEmailDisplay, emailContentSubject, this.CustomerText, _zipPath))
                {
                    // Display that email was successful
                    string message = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesMessage1);
                    string caption = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.InstallationErrorsDialogTitle);
                    MessageBox.Show(message, caption);
                    this.Close();
                }
            }
            catch (Exception error)
            {
                LogManager.GetLogger(GetType()).Error("Unable to send email", error);
            }
        }

        #region Utilities

        /// <summary>
        /// File.CreateText overwrites an existing Info.txt; write errors are logged rather than
        /// thrown, and the writer is closed whenever it was opened, even if WriteLine failed.
        /// </summary>
        private void CreateInfoFile(string contents)
        {
            // Create the logfile directory if it doesn't exist
            string logFileDirectory = _logDirectory;
            if (!System.IO.Directory.Exists(logFileDirectory))
            {
                System.IO.Directory.CreateDirectory(logFileDirectory);
            }

            StreamWriter sw = null;

            try
            {
                sw = File.CreateText(_infoPath);
                sw.WriteLine(contents);
            }
            catch (Exception error)
            {
                LogManager.GetLogger(GetType()).Error("Unable to create Info.txt", error);
            }

            if(sw != null)
            {
                sw.Close();
            }
        }

        /// <summary>
        /// Sections are appended in order (OS, version, security products); if one throws, the text
        /// gathered so far is kept and a note is added instead of failing the constructor.
        /// </summary>
        private string ConstructInfoFileContents()
        {
            string returnString = string.Empty;
            try
            {
                // Operating System Info
                returnString += this.GetOperatingSystemDetails();
                returnString = returnString + Environment.NewLine + Environment.NewLine;

                // ProFit build version
                returnString += "ProFit Version: " + InstallProcess.ProgramArgumentMode.Instance.MarketVersion.ToString() + Environment.NewLine + Environment.NewLine;
                
                // Anti Virus software

                // If we are using a version of windows less than or equal to 2003 (5)
                if (Environment.OSVersion.Version.Major <= 5)
                {
                    // Major version 5 or lower queries the older SecurityCenter WMI namespace;
                    // newer systems use SecurityCenter2.
                    returnString += this.GetAntivirusDetails(@"\root\SecurityCenter");
                }
                else
                {
                    returnString += this.GetAntivirusDetails(@"\root\SecurityCenter2");
                }
            }
            catch
            {
                returnString += "Unable to fully construct info.txt file" + Environment.NewLine + Environment.NewLine;
            }
            
            return returnString;
        }

        private string GetOperatingSystemDetails()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            return "Operating System version: " + osInfo.ToString() + Environment.NewLine +
                   "Operating System name: " + this.GetFriendlyOperatingSystemName();
        }

        /// <summary>
        /// The lookup key is the digits of Platform, Major and Minor joined as text; e.g. Win32NT
        /// (2) with version 6.1 gives "261", so the result is "Windows 7" followed by the service
        /// pack string. A two-digit part lengthens the key, e.g. 10.0 gives "2100", which is absent
        /// and yields "Unknown".
        /// </summary>
        private string GetFriendlyOperatingSystemName()
        {
            var osInfo = Environment.OSVersion;

            var map = new Dictionary<int, string>
            {
                {  0, "Windows 3.1"                 },
                {140, "Windows 95"                  },
                {1410, "Windows 98"                 },
                {1490, "Windows ME"                 },
                {2351, "Windows NT 3.51"            },
                {240, "Windows 4.0"                 },
                {250, "Windows 2000"                },
                {251, "Windows XP"                  },
                {252, "Windows 2003"                },
                {260, "Windows Vista/Server 2008"   },
                {261, "Windows 7"                   },
                {262, "Windows 8"                   },
                {263, "Windows 8.1"                 },
                {-1, "Unknown"                      }
            };

            var version =
                int.Parse(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}{1}{2}",
                         ((int)osInfo.Platform),
                         osInfo.Version.Major,
                         osInfo.Version.Minor), CultureInfo.InvariantCulture);

            string name;
            // Only a matched name gets the service pack appended; "Unknown" is returned alone.
            return map.TryGetValue(version, out name) ? string.Format(CultureInfo.InvariantCulture, "{0} {1}", name, osInfo.ServicePack) : map[-1];
        }

        /// <summary>
        /// Runs three WMI queries (antivirus, antispyware, firewall) against the given namespace on
        /// the local machine, listing each product's displayName or "None detected". Each query has
        /// its own ManagementException handler so one failing section still lets the others run;
        /// any other exception discards all text and returns an empty string.
        /// </summary>
        private string GetAntivirusDetails(string root)
        {
            try
            {
                string returnString = "Anti-Virus products installed:" + Environment.NewLine;

                try
                {
                    // Anti-Virus Product Info
                    var scope = @"\\" + Environment.MachineName + root;
                    var query = "SELECT * FROM AntivirusProduct";
                    var wmiSearcher = new ManagementObjectSearcher(scope, query);

                    // Get runs the query; Count is checked first so an empty result prints "None
                    // detected" instead of nothing.
                    var collection = wmiSearcher.Get();
                    if (collection.Count == 0)
                    {
                        returnString = returnString + "None detected" + Environment.NewLine;
                    }
                    else
                    {
                        foreach (var o in collection)
                        {
                            var anitivirusProduct = (ManagementObject)o;
                            returnString = returnString + anitivirusProduct["displayName"].ToString() + Environment.NewLine;
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    returnString = returnString + Environment.NewLine + "Windows XP machines require the 'Management and Monitoring Tools' Windows component to detect Anti-virus product information";
                }

                returnString += Environment.NewLine;
                returnString = returnString + "Anti-Spyware products installed:" + Environment.NewLine;

                try
                {
                    // Anti-Spyware Product Info
                    var scope = @"\\" + Environment.MachineName + root;
                    var query = "SELECT * FROM AntispywareProduct";
                    var wmiSearcher = new ManagementObjectSearcher(scope, query);

                    var collection = wmiSearcher.Get();
                    if (collection.Count == 0)
                    {
                        returnString = returnString + "None detected" + Environment.NewLine;
                    }
                    else
                    {
                        foreach (var o in collection)
                        {
                            var anispywareProduct = (ManagementObject)o;
                            returnString = returnString + anispywareProduct["displayName"].ToString() + Environment.NewLine;
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    returnString = returnString + "Windows XP machines require the 'Management and Monitoring Tools' Windows component to detect Anti-Spyware product information" + Environment.NewLine;
                }

                returnString += Environment.NewLine;
                returnString = returnString + "Firewall products installed:" + Environment.NewLine;

                try
                {
                    // Firewall Product Info
                    var scope = @"\\" + Environment.MachineName + root;
                    var query = "SELECT * FROM FirewallProduct";
                    var wmiSearcher = new ManagementObjectSearcher(scope, query);

                    var collection = wmiSearcher.Get();
                    if (collection.Count == 0)
                    {
                        returnString = returnString + "None detected" + Environment.NewLine;
                    }
                    else
                    {
                        foreach (var o in collection)
                        {
                            var firewallProduct = (ManagementObject)o;
                            returnString = returnString + firewallProduct["displayName"].ToString() + Environment.NewLine;
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    returnString = returnString + "Windows XP machines require the 'Management and Monitoring Tools' Windows component to detect Firewall product information" + Environment.NewLine;
                }

                // Sections are separated by one blank line, and each product takes its own line.
                return returnString;

            }            
            catch (Exception error)
            {
                // WMI Problem.. eat and go
            }

            return string.Empty;
        }

        public void ExecuteCancel()
        {
            this.Close();
        }

        /// <summary>
        /// Raises Closed synchronously; listeners run before this method returns, so code after a
        /// Close call still executes.
        /// </summary>
        private void Close()
        {
            if (this.Closed != null)
                this.Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// FileMode.Create truncates any previous archive. The wait cursor is restored in finally,
        /// while exceptions still reach the caller, where ExecuteSaveToDesktop reports them and
        /// ExecuteSendEmail logs them.
        /// </summary>
        private void ZipFiles()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                using (var zip = new FileStream(_zipPath, FileMode.Create))
                {
                    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                    {                        
                        if (File.Exists(_infoPath))
                        {
                            // Customer text is appended to a temporary copy, so Info.txt on disk
                            // keeps only the collected diagnostics.
                            File.Copy(_infoPath, _infoPath + "_temp", true);
                            using (var writer = File.AppendText(_infoPath + "_temp"))
                            {
                                writer.Write(Environment.NewLine + Environment.NewLine + "----------------------------  Customer Entered Text ----------------------------" + Environment.NewLine + Environment.NewLine);
                                writer.Write(this.CustomerText);
                            }
                            // To give the log file a nice file name
                            archive.CreateEntryFromFile(_infoPath + "_temp", Path.GetFileName(_infoPath), CompressionLevel.Optimal);
                            // Delete temp file
                            File.Delete(_infoPath + "_temp");
                        }

                        // The file list is read once before the loop, so the temporary copies made
                        // inside it are not picked up.
                        var logFiles = Directory.GetFiles(_setupLogFileDirectory);
                        foreach (var logFile in logFiles)
                        {
                            // The match is case-insensitive and tests the full path, not just the
                            // file name.
                            if (logFile.ToLowerInvariant().Contains("ii_") || logFile.ToLowerInvariant().Contains("profitinstall"))
                            {
                                // Each entry is read from a temporary copy, stored under the
                                // original file name, and the copy is then deleted.
                                File.Copy(logFile, logFile + "_temp", true);
                                // To give the log file a nice file name
                                archive.CreateEntryFromFile(logFile + "_temp", Path.GetFileName(logFile), CompressionLevel.Optimal);
                                // Delete temp file
                                File.Delete(logFile + "_temp");
                            }
                        }
                    }
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Returns true only when Send returns 0; any exception counts as -1. Closed is raised
        /// before Send, so the window can close even when sending then fails. A failure sets
        /// EmailClientInstalled to false, which notifies bound controls.
        /// </summary>
        private bool SendMail(string recipient, string subject, string body, string attachmentFilename)
        {
            // Initialize values
            int result;

            // Call managed mapi dll
            try
            {
                var mapi = new Win32Mapi.Mapi();

                // Reset the session if still open
                mapi.Reset();                
                mapi.AddRecip(recipient, null, false);
                mapi.Attach(attachmentFilename);

                // It's assumed they've added the email so might as well cloase the window, however, do not close if there was an error.
                this.Close();

                // Send the email
                result = mapi.Send(subject, body);

                // Logoff after sending
                mapi.Logoff();
            }
            catch
            {
                // There was an error of some kind
                result = -1;
            }

            if (result != 0)
            {
                this.EmailClientInstalled = false;
            }

            return result == 0;
        }

        #endregion // Utilities
        
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool EmailClientInstalled
        {
            get
            {
                return this._emailClientInstalled;
            }
            set
            {
                this._emailClientInstalled = value;
                this.OnPropertyChanged("EmailClientInstalled");
            }
        }

        /// <summary>
        /// Recomputed on every read from a translated template, filled with the support title and
        /// the support address; it raises no change notification of its own.
        /// </summary>
        public string NoClientMessage
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SetupLogFilesNoMailClient), InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.SoftwareSupportTitle), this.InspireSupportEmailDisplay);
            }
        }
    }
}
