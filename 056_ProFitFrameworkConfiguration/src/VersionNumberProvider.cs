/*
 * Reports version numbers of the installed application and its companion components by reading XML
 * .ver files, a plain-text version file, assembly file versions and the registry. A single lazily
 * created instance is reached through Instance. Most version properties resolve their file path
 * through a lazily built private path property and cache their result in a field, so later reads
 * skip the disk. VerFileXMLDataProvider parses the XML .ver files into major, minor, build and
 * revision parts. ManufacturerComparer folds manufacturer names that differ only in case or
 * symbols. GenerateSmallVersionNumberReport combines three of these sources into one XML string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PRINOZO.TeldeLia.ComponentFramework.Data;
using Microsoft.Win32;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Framework.Configuration
{
    public class VersionNumberProvider
    {

        #region Fields (11)
        /// <summary>
        /// Returned by the version properties when a file is missing or unreadable.
        /// ProFitVersionDisplayShort compares against it so it does not split this text.
        /// </summary>
        public static readonly string UnknownVersion = "Unknown";

        /// <summary>
        /// Lazy with its default thread-safety mode runs the constructor at most once, even when
        /// several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<VersionNumberProvider> _instance = new Lazy<VersionNumberProvider>(() =>
        {
            return new VersionNumberProvider();
        });

        /// <summary>
        /// Private so that Instance is the only way to get an object, and every caller shares one
        /// set of cached values.
        /// </summary>
        private VersionNumberProvider()
        {
        }

        /// <summary>
        /// Static and settable by any caller through OfficeSystemName. It stays null until
        /// assigned, and the getter turns null into an empty string.
        /// </summary>
        protected static string _OfficeSystemName = null;
        /// <summary>
        /// These fields are caches: null means not yet computed, and the properties below fill them
        /// on first read.
        /// </summary>
        private string _DSLv5Version;
        private string _dormerex2Version;
        private string _dormerex2VersionAssembly;
        private string _proFitAssembly;
        private string _proFitAssemblyVersion;
        private string _proFitBuildVersion;
        private string _proFitMarketingVerFile;
        private string _proFitVerFile;
        private string _proFitVersionDisplay;
        private string _melverexVerFile;
        private string _melverexVersion;
        #endregion Fields

        #region Properties (8)

        public static VersionNumberProvider Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// Built once from the installation directory. Both the PRINOZO report row and
        /// DORMEREX2Version read this assembly's file version.
        /// </summary>
        private string Dormerex2VersionAssembly
        {
            get
            {
                if (_dormerex2VersionAssembly == null)
                {
                    _dormerex2VersionAssembly = Path.Combine(AppPathManager.InstallationDirectory, "ProFit.Core.dll");
                }
                return _dormerex2VersionAssembly;
            }
        }

        /// <summary>
        /// This path sits under the common data path rather than the installation directory. Its
        /// file name starts with melverex, and CreateDataRowFromVerFile relies on that to read the
        /// file as plain text.
        /// </summary>
        private string MelverexVerFile
        {
            get
            {
                if (_melverexVerFile == null)
                {
                    _melverexVerFile = Path.Combine(TeldeLiaDataPath.CommonInstance.GetCommonDataPath(), @"ZenrovioProductData", @"melverex.Data.ver");
                }
                return _melverexVerFile;
            }
        }

        /// <summary>
        /// ProFitBuildVersion reads all four parts from this file, while ProFitDisplayVersion takes
        /// only its build and revision.
        /// </summary>
        private string ProFitVerFile
        {
            get
            {
                if (_proFitVerFile == null)
                {
                    _proFitVerFile = Path.Combine(AppPathManager.InstallationDirectory, "ProFit.ver");
                }
                return _proFitVerFile;
            }
        }

        /// <summary>
        /// Supplies only the major and minor parts of ProFitDisplayVersion.
        /// </summary>
        private string ProFitMarketingVerFile
        {
            get
            {
                if (_proFitMarketingVerFile == null)
                {

                    _proFitMarketingVerFile = Path.Combine(AppPathManager.InstallationDirectory, "ProFitMarketing.ver");
                }
                return _proFitMarketingVerFile;
            }
        }

        private string ProFitVersionAssembly
        {
            get
            {
                if (_proFitAssembly == null)
                {
                    _proFitAssembly = Path.Combine(AppPathManager.InstallationDirectory, "ProFit.App.dll");
                }
                return _proFitAssembly;
            }
        }

        #endregion Properties
        #region Methods

        public static string OfficeSystemName
        {
            get
            {
                if (_OfficeSystemName == null)
                {
                    return "";
                }
                return _OfficeSystemName;
            }
            set
            {
                _OfficeSystemName = value;
            }
        }

        /// <summary>
        /// Reads the subkey names under a fixed HKLM key, opened read-only, and never returns null:
        /// a missing key or any registry error yields a one-entry placeholder array.
        /// </summary>
        public string[] InstalledManufacturers
        {
            get
            {
                string[] subKeyNames = null;
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit\Manufacturers", false);
                    // OpenSubKey returns null when the key is absent; subKeyNames then stays null
                    // and the placeholder below is used.
                    if (rk != null)
                    {
                        subKeyNames = rk.GetSubKeyNames();
                    }
                }
                catch (Exception)
                {
                    subKeyNames = null;
                }
                if (subKeyNames == null)
                {
                    subKeyNames = new[] { "Unable to get manufacturer listing" };
                }
                // Keeps the first name of each group the comparer treats as equal, in
                // GetSubKeyNames order. For example, Prinovan-Group, PrinovanGroup and Other
                // reduce to Prinovan-Group and Other. The loop below then leaves Prinovan-Group
                // unchanged, because it does not contain PrinovanGroup exactly.
                subKeyNames = subKeyNames.Distinct(new ManufacturerComparer()).ToArray();
                for (var i = 0; i < subKeyNames.Count(); i++)
                {
                    // Any name containing PrinovanGroup is reduced to that one name, so its
                    // variants show under a single label.
                    if (subKeyNames[i].Contains("PrinovanGroup"))
                    {
                        subKeyNames[i] = "PrinovanGroup";
                    }
                }
                return subKeyNames;
            }
        }
        /// <summary>
        /// Locale and TargetAudience read through to the translation context on every call without
        /// caching, so they follow any change made there.
        /// </summary>
        public string Locale
        {
            get { return TranslationContext.CurrentLocale; }
        }

        public string TargetAudience
        {
            get { return TranslationContext.CurrentTargetAudience; }
        }

        /// <summary>
        /// Reads the file version of ProFit.App.dll once. If the file is missing or unreadable,
        /// FileVersionInfo throws, the error is logged, and Unknown is cached so the file is not
        /// checked again.
        /// </summary>
        public string ProFitAssemblyVersion
        {
            get
            {
                if (_proFitAssemblyVersion == null)
                {
                    try
                    {
                        var info = FileVersionInfo.GetVersionInfo(ProFitVersionAssembly);
                        _proFitAssemblyVersion = info.FileVersion;
                    }
                    catch (Exception e)
                    {
                        BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(e.Message);
                        _proFitAssemblyVersion = UnknownVersion;
                    }
                }
                return _proFitAssemblyVersion;
            }
        }

        /// <summary>
        /// Joins the four parts of ProFit.ver: Major 4, Minor 9, Build 130 and Revision 7 give
        /// 4.9.130.7. UpdaterPersistedSettings.Load writes this value into the updater settings on
        /// every load.
        /// </summary>
        public string ProFitBuildVersion
        {
            get
            {
                if (_proFitBuildVersion == null)
                {
                    if (File.Exists(ProFitVerFile))
                    {
                        // There is no try block here, so a malformed file makes
                        // VerFileXMLDataProvider throw out of this getter and nothing is cached.
                        var verFile = new VerFileXMLDataProvider(ProFitVerFile);
                        // The parts are already strings, so these conversions pass the text
                        // through unchanged.
                        var maj = Convert.ToString(verFile.Major, CultureInfo.CurrentCulture);
                        var min = Convert.ToString(verFile.Minor, CultureInfo.CurrentCulture);
                        var build = Convert.ToString(verFile.Build, CultureInfo.CurrentCulture);
                        var rev = Convert.ToString(verFile.Revision, CultureInfo.CurrentCulture);
                        _proFitBuildVersion = string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", maj, min, build, rev);
                    }
                    else
                    {
                        // A missing file is not cached: the field stays null and each later read
                        // checks the disk again, so a file that appears later is picked up.
                        _proFitBuildVersion = null;
                        return UnknownVersion;
                    }
                }
                return _proFitBuildVersion;
            }
        }

        public string ProFitDisplayVersion
        {
            get
            {
                if (_proFitVersionDisplay == null)
                {
                    var buildExists = File.Exists(ProFitVerFile);
                    var marketingExists = File.Exists(ProFitMarketingVerFile);
                    if (buildExists && marketingExists)
                    {
                        var marketingVerFile = new VerFileXMLDataProvider(ProFitMarketingVerFile);
                        var verFile = new VerFileXMLDataProvider(ProFitVerFile);
                        var maj = Convert.ToString(marketingVerFile.Major, CultureInfo.CurrentCulture);
                        var min = Convert.ToString(marketingVerFile.Minor, CultureInfo.CurrentCulture);
                        var build = Convert.ToString(verFile.Build, CultureInfo.CurrentCulture);
                        var rev = Convert.ToString(verFile.Revision, CultureInfo.CurrentCulture);
                        _proFitVersionDisplay = string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", maj, min, build, rev);
                    }
                    else
                    {
                        _proFitVersionDisplay = null;
                        return UnknownVersion;
                    }
                }
                return _proFitVersionDisplay;
            }
        }

        public string ProFitVersionDisplayShort
        {
            get
            {
                if (ProFitDisplayVersion == UnknownVersion)
                {
                    return UnknownVersion;
                }
                var version = ProFitDisplayVersion.Split('.');
                return string.Join(".", version, 0, 2);
            }
        }

        /// <summary>
        /// Follows the same pattern as ProFitAssemblyVersion but for ProFit.Core.dll: a failure is
        /// logged and Unknown is cached.
        /// </summary>
        public string DORMEREX2Version
        {
            get
            {
                if (_dormerex2Version == null)
                {
                    try
                    {
                        var info = FileVersionInfo.GetVersionInfo(Dormerex2VersionAssembly);
                        _dormerex2Version = info.FileVersion;
                    }
                    catch (Exception e)
                    {
                        BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(e.Message);
                        _dormerex2Version = UnknownVersion;
                    }
                }
                return _dormerex2Version;
            }
        }

        /// <summary>
        /// Unlike ProFitBuildVersion, a missing file caches Unknown here, so the file is not looked
        /// for again while this instance lives.
        /// </summary>
        public string MelverexVersion
        {
            get
            {
                if (_melverexVersion == null)
                {
                    try
                    {
                        // The melverex file is plain text, not XML; the trimmed content is used as the
                        // version.
                        _melverexVersion = File.Exists(MelverexVerFile) ? File.ReadAllText(MelverexVerFile, Encoding.UTF8).Trim() : UnknownVersion;
                    }
                    catch (Exception e)
                    {
                        BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(e.Message);
                        _melverexVersion = UnknownVersion;
                    }
                }
                return _melverexVersion;
            }
        }

        public string DSLv5Version
        {
            get
            {
                if (_DSLv5Version == null)
                {
                    string strDSLFile = Path.Combine(AppPathManager.InstallationDirectory, "DSLmio.dll");

                    if (File.Exists(strDSLFile))
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(strDSLFile);
                        _DSLv5Version = string.Format(CultureInfo.CurrentCulture, "{0}.{1}",
                            info.FileMajorPart, info.FileMinorPart);
                    }
                    else
                    {
                        strDSLFile = "";
                    }
                }
                return _DSLv5Version;
            }
        }
        /// <summary>
        /// Builds XML with one row each for the application, PRINOZO and Melverex. All columns are written
        /// as attributes, and the schema is left out.
        /// </summary>
        public string GenerateSmallVersionNumberReport()
        {
            // The DataSet and its table share this name, so the output is a root element of that
            // name holding one element of the same name per row.
            var strTableName = "PFSVersionInfo";
            using (var dsVerInfo = new DataSet(strTableName))
            {

                using (DataTable dt = new DataTable(strTableName))
                {
                    DataRow dr = null;
                    dt.Columns.Add("Mode", typeof(bool)).ColumnMapping = MappingType.Attribute;
                    dt.Columns.Add("Description", typeof(string)).ColumnMapping = MappingType.Attribute;
                    dt.Columns.Add("Version", typeof(string)).ColumnMapping = MappingType.Attribute;
                    dt.Columns.Add("CreationDate", typeof(string)).ColumnMapping = MappingType.Attribute;
                    dt.Columns.Add("ModifiedDate", typeof(string)).ColumnMapping = MappingType.Attribute;

                    dsVerInfo.Tables.Add(dt);
                    // AllowNew only governs adding rows through the default view; the Rows.Add
                    // calls below are not affected.
                    dsVerInfo.Tables[0].DefaultView.AllowNew = false;

                    // Row order is fixed: application, PRINOZO, Melverex. A missing or unreadable
                    // file still yields a row, with empty version and date columns.
                    dr = CreateDataRowFromVerFile(dt, UITranslator.GetString(ProFitStringKeys.APPLICATION_NAME), ProFitVerFile);
                    dsVerInfo.Tables[0].Rows.Add(dr);

                    dr = CreateDataRowFromAssembly(dt, "PRINOZO", Dormerex2VersionAssembly);
                    dsVerInfo.Tables[0].Rows.Add(dr);

                    // Goes through the ver-file path, but the file name starts with melverex, so
                    // CreateDataRowFromVerFile reads it as plain text rather than XML.
                    dr = CreateDataRowFromVerFile(dt, "Melverex", MelverexVerFile);
                    dsVerInfo.Tables[0].Rows.Add(dr);

                    // 2000 is only the starting capacity; the stream grows if the report is
                    // longer.
                    using (var ms = new MemoryStream(2000))
                    using (XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8))
                    {
                        dsVerInfo.WriteXml(xtw, XmlWriteMode.IgnoreSchema);
                        // The stream holds the UTF-8 bytes the writer produced, so they are
                        // decoded with the same encoding to get the string.
                        return new String(Encoding.UTF8.GetChars(ms.ToArray()));
                    }
                }
            }
        }

        /// <summary>
        /// Fills Description, Version and the two date columns. A null or missing file leaves the
        /// version and dates empty. A failure partway keeps whatever was set before it, so
        /// unparsable XML gives dates but no version. Read errors are logged and swallowed.
        /// </summary>
        private DataRow CreateDataRowFromVerFile(DataTable dt, string strLabel, string verFileName)
        {
            String strCreationDate = "";
            String strModifiedDate = "";
            String strVersion = "";

            DataRow dr = dt.NewRow();

            if (verFileName != null && File.Exists(verFileName))
            {
                try
                {
                    FileInfo fi = GetFileInfo(verFileName);
                    strCreationDate = fi.CreationTime.ToString(CultureInfo.CurrentCulture);
                    strModifiedDate = fi.LastAccessTime.ToString(CultureInfo.CurrentCulture);

                    // Melverex version files hold plain text; all others are XML version files.
                    if (fi.Name.StartsWith("melverex"))
                    {
                        strVersion = File.ReadAllText(verFileName, Encoding.UTF8).Trim();
                    }
                    else
                    {
                        VerFileXMLDataProvider verFile = new VerFileXMLDataProvider(verFileName);
                        strVersion = verFile.FullVersion;
                    }
                }
                catch (Exception e)
                {
                    BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(e.Message);
                }
            }
            // A null label becomes an empty string so the Description cell is never null.
            if (strLabel == null)
            {
                strLabel = "";
            }

            dr["Description"] = strLabel;
            dr["Version"] = strVersion;
            dr["CreationDate"] = strCreationDate;
            dr["ModifiedDate"] = strModifiedDate;

            return dr;
        }

        /// <summary>
        /// Builds the same row layout as CreateDataRowFromVerFile, but takes the version from the
        /// assembly's file version instead of a .ver file.
        /// </summary>
        private DataRow CreateDataRowFromAssembly(DataTable dt, string strLabel, string assemblyFileName)
        {
            String strCreationDate = "";
            String strModifiedDate = "";
            String strVersion = "";

            DataRow dr = dt.NewRow();

            if (assemblyFileName != null && File.Exists(assemblyFileName))
            {
                try
                {
                    FileInfo fi = GetFileInfo(assemblyFileName);
                    strCreationDate = fi.CreationTime.ToString(CultureInfo.CurrentCulture);
                    strModifiedDate = fi.LastAccessTime.ToString(CultureInfo.CurrentCulture);

                    var info = FileVersionInfo.GetVersionInfo(assemblyFileName);
                    strVersion = info.FileVersion;

                }
                catch (Exception e)
                {
                    BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(e.Message);
                }
            }
            if (strLabel == null)
            {
                strLabel = "";
            }

            dr["Description"] = strLabel;
            dr["Version"] = strVersion;
            dr["CreationDate"] = strCreationDate;
            dr["ModifiedDate"] = strModifiedDate;

            return dr;
        }

        /// <summary>
        /// Wrapper for the FileInfo constructor, just to make this class more unit testable.
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        private FileInfo GetFileInfo(string strFilePath)
        {
            return new FileInfo(strFilePath);
        }

        #endregion Methods
    }

    /// <summary>
    /// Reads every value in its constructor, so each instance reflects the file as it was when
    /// created.
    /// </summary>
    class VerFileXMLDataProvider
    {
        #region Fields (8)

        private string _buildVersion;
        private string _fileName;
        private string _fullVersion;
        private string _majorVersion;
        private string _minorVersion;
        private string _revisionVersion;

        #endregion Fields

        #region Constructors (1)

        public VerFileXMLDataProvider(string fileName)
        {
            // Throws a plain Exception for a missing file. The callers in this file check
            // File.Exists first.
            if (!File.Exists(fileName))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, "Version file {0} doesn't exist", fileName));
            }
            _fileName = fileName;
            // real initializer
            PullVersionNumbers();
        }

        #endregion Constructors

        #region Properties (6)

        public string Build
        {
            get { return _buildVersion; }
        }

        public string FullVersion
        {
            get { return _fullVersion; }
        }

        public string Major
        {
            get { return _majorVersion; }
        }

        public string Minor
        {
            get { return _minorVersion; }
        }

        public string Revision
        {
            get { return _revisionVersion; }
        }

        #endregion Properties

        #region Methods

        // real initializer
        private void PullVersionNumbers()
        {
            // XML stuff
            XmlDocument xdoc = new XmlDocument();
            // Expects a root Version element with Major, Minor, Build and Revision child elements,
            // each holding text. If one is absent, SelectSingleNode returns null and the
            // FirstChild access throws.
            xdoc.Load(_fileName);
            _majorVersion = xdoc.SelectSingleNode("Version/Major").FirstChild.Value;
            _minorVersion = xdoc.SelectSingleNode("Version/Minor").FirstChild.Value;
            _buildVersion = xdoc.SelectSingleNode("Version/Build").FirstChild.Value;
            _revisionVersion = xdoc.SelectSingleNode("Version/Revision").FirstChild.Value;
            // Uses the same pattern as ProFitBuildVersion, so FullVersion and ProFitBuildVersion
            // agree for the same file.
            _fullVersion = string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}.{3}", _majorVersion, _minorVersion, _buildVersion, _revisionVersion);
        }

        #endregion Methods
    }


    /// <summary>
    /// Treats strings as equal when they differ only in case or symbols, e.g. "Prinovan-Group" and
    /// "PrinovanGroup".
    /// </summary>
    class ManufacturerComparer : IEqualityComparer<string>
    {
        #region Methods

        #region ManufacturerComparer Members

        /// <summary>
        /// Spaces count as symbols too, so Prinovan Group equals PrinovanGroup. Two nulls compare
        /// as equal.
        /// </summary>
        public bool Equals(string a, string b)
        {
            //Compare strings ignoring case and symbols, for example Prinovan-Group should match PrinovanGroup.
            int compareResult = string.Compare(a, b, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreSymbols);
            if (compareResult == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the comparer object's own hash, which is the same for every string, so Distinct
        /// puts all names in one bucket and settles every match through Equals.
        /// </summary>
        public int GetHashCode(string obj)
        {
            return base.GetHashCode();
        }

        #endregion ManufacturerComparer Members
        #endregion Methods
    }
}
