/*
 * Computes the application's well-known folders: per-user and all-users data folders under a fixed
 * company/product pair, a separate license folder, the configuration folder (with an app-settings
 * override) and the running assembly's install directory. Some getters cache their result in a
 * static field on first use. The common-data getters instead check for their folder and create it
 * on every call. It also grants the Everyone group full control over a file and chooses an unused
 * numbered dump-file name.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using ProFit.Framework.Components;

namespace ProFit.Framework.Configuration
{
    public class AppPathManager
    {
        public const string UNTRANSLATED_COMPANY_NAME = "Zenrovio";
        public const string UNTRANSLATED_PRODUCT_NAME = "Pro Fit";
        public const string UNTRANSLATED_PRODUCT_NAME_NO_SPACE = "ProFit";

        /// <summary>
        /// Shared by SetFilePermissionsToEveryone; the group name comes from SidTranslator.
        /// </summary>
        static FileSystemAccessRule FullControlForEveryone = new FileSystemAccessRule(SidTranslator.EveryoneGroupName,
                                                                                      FileSystemRights.FullControl, AccessControlType.Allow);

        static string _cachedLocalApplicationDataDirectory = null;
        /// <summary>
        /// The path is cached but not created here; MachineConfigurationData creates it before
        /// writing its file.
        /// </summary>
        public static string LocalApplicationDataDirectory
        {
            get
            {
                if (_cachedLocalApplicationDataDirectory == null)
                {
                    _cachedLocalApplicationDataDirectory = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        UNTRANSLATED_COMPANY_NAME,
                        UNTRANSLATED_PRODUCT_NAME_NO_SPACE);   
                }
                
                return _cachedLocalApplicationDataDirectory;
            }
        } 

        /// <summary>
        /// Rebuilt on every call and created if missing, so callers can write into it directly;
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        public static string CommonApplicationDataDirectory
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), UNTRANSLATED_COMPANY_NAME, UNTRANSLATED_PRODUCT_NAME_NO_SPACE);

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        /// <summary>
        /// Same create-on-demand behaviour as CommonApplicationDataDirectory, but under a separate
        /// vendor and product folder pair.
        /// </summary>
        public static string CommonApplicationDataLicenseDirectory
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenrovio Laboratories", "InspireOS");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return path;
            }
        }
        

        /// <summary>
        /// Adds an allow-FullControl rule for Everyone to the file's existing ACL, without
        /// replacing it. Only UnauthorizedAccessException is swallowed; any other exception reaches
        /// the caller.
        /// </summary>
        public static void SetFilePermissionsToEveryone(string fileName)
        {   
            try
            {
                var file = new FileInfo(fileName);

                var fileSecurity = file.GetAccessControl();

                fileSecurity.AddAccessRule(FullControlForEveryone);
                
                file.SetAccessControl(fileSecurity);
            }
            catch(UnauthorizedAccessException)
            {
                //permissions may already be set correctly
            }
        }


        static string m_cachedDefaultMediaMapDirectory = null;
        public static string DefaultMediaMapDirectory
        {
            get
            {
                if(m_cachedDefaultMediaMapDirectory == null)
                {
                    // Built from this class's ConfigPath, which reads a different override key
                    // than AppConfigSettings.ConfigPath.
                    m_cachedDefaultMediaMapDirectory = Path.Combine(ConfigPath, "Default Media Map");
                }

                return m_cachedDefaultMediaMapDirectory;
            }
        }

        static string m_cachedConfigPath = null;
        /// <summary>
        /// Same resolution as AppConfigSettings.ConfigPath, except it reads the PFSNETConfigPath
        /// override and also strips a bare 5-character "file:" prefix.
        /// </summary>
        public static string ConfigPath
        {
            get
            {
                if(m_cachedConfigPath == null)
                {
                    string assemblyPath = Assembly.GetExecutingAssembly().Location;

                    if (assemblyPath.StartsWith("file:///"))
                    {
                        assemblyPath = assemblyPath.Substring(8);
                    }
                    else if(assemblyPath.StartsWith("file:"))
                    {
                        assemblyPath = assemblyPath.Substring(5);
                    }

                    string directoryPath = Path.GetDirectoryName(assemblyPath);

                    string configPathOverride = ConfigurationManager.AppSettings["PFSNETConfigPath"];
                    if(configPathOverride != null)
                    {
                        if(Path.IsPathRooted(configPathOverride))
                        {
                            directoryPath = configPathOverride;
                        }
                        else
                        {
                            directoryPath = Path.Combine(directoryPath, configPathOverride);
                            directoryPath = Path.GetFullPath(directoryPath);
                        }
                    }

                    // Keeps a drive root such as "D:\" but trims "D:\Cfg\" to "D:\Cfg".
                    if(directoryPath.EndsWith("\\") && (!directoryPath.EndsWith(":\\")))
                    {
                        directoryPath = directoryPath.Substring(0, directoryPath.Length - 1);
                    }

                    m_cachedConfigPath = directoryPath;
                }

                return m_cachedConfigPath;
            }
        }
        
        /// <summary>
        /// Probes prefix0.ext, prefix1.ext and so on in the local data folder and returns the first
        /// name not on disk. For example, with "crash", "dmp" and an existing crash0.dmp, it
        /// returns ...\crash1.dmp. The extension is passed without its dot, and the file is not
        /// created.
        /// </summary>
        public static string GetNextDumpPath(string fileNamePrefix, string fileExtension)
        {
            int currhint = 0;

            string path = Path.Combine(LocalApplicationDataDirectory, String.Format(CultureInfo.InvariantCulture, "{0}{1}.{2}", fileNamePrefix, currhint, fileExtension));

            while (File.Exists(path))
            {
                currhint++;
                path = Path.Combine(LocalApplicationDataDirectory, String.Format(CultureInfo.InvariantCulture, "{0}{1}.{2}", fileNamePrefix, currhint, fileExtension));
            }

            return path;            
        }

        static string _installationDirectory = null;
        /// <summary>
        /// The running assembly's folder, cached on first use; unlike ConfigPath it ignores any
        /// app-settings override.
        /// </summary>
        public static string InstallationDirectory
        {
            get
            {
                if (_installationDirectory == null)
                {
                    string installationPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    if (installationPath.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        installationPath = installationPath.Substring(8);
                    }

                    _installationDirectory = Path.GetDirectoryName(installationPath);
                }

                return _installationDirectory;
            }
        }
        
        public static string LogFilesDirectory
        {
            get
            {
                // The common data folder is created by its getter, but the Logs subfolder itself
                // is not.
                return Path.Combine(CommonApplicationDataDirectory, "Logs");
            }
        }
    }
}
