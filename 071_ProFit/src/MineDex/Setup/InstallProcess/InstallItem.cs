/*
 * Wraps one XML element that describes a single setup step and exposes its attributes as typed
 * properties. Missing attributes read as empty strings, false or zero. The setters for Executable,
 * Uninstall and CommandLine write back into the same element, so later reads see the change.
 * Before running, CreateTemp asks QueryCopyTemp whether the executable sits off a fixed local
 * drive; if so, it copies the executable to a fresh temp folder and points Executable there, and
 * CleanupTemp removes that folder afterwards. InstallState and InstallCache raise PropertyChanged
 * for themselves and for the flag properties derived from them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using log4net;
using Microsoft.Win32;
using ProFit.Setup.Translation;

namespace ProFit.Setup.InstallProcess;

public class InstallItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected double _percetageComplete;
    protected System.Xml.Linq.XElement _element;
    protected State _state;
    protected Caching _cache;
    protected DirectoryInfo _diTmp;

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs by object.Equals. The
    /// returned flag lets callers notify dependent properties only on a real change.
    /// </summary>
    private bool SetProperty<T>(ref T storage, T value, string propertyName)
    {
        var flag = false;
        if (!object.Equals(storage, value))
        {
            storage = value;
            flag = true;
            NotifyPropertyChanged(propertyName);
        }
        return flag;
    }

    protected void NotifyPropertyChanged(string info)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
    protected string _name = string.Empty;
    protected string _installLocation = string.Empty;

    protected readonly ILog _log = LogManager.GetLogger(typeof(Installs));

    /// <summary>
    /// The InstallCache assignment goes through its setter, but _cache already holds Pending, the
    /// enum's zero value, so no notification is raised here.
    /// </summary>
    public InstallItem(System.Xml.Linq.XElement element)
    {
        _element = element;
        _percetageComplete = 0.0;
        _state = State.Pending;
        InstallCache = Caching.Pending;

        RemoveFeature = false;
        DebugMode = false;
        Canceled = false;
        Cached = false;
        CachedLocal = false;
    }

    public RegistryValue RegistryValue { get; set; }

    public RegistryKey RegistryKey { get; set; }

    public bool Canceled { get; set; }

    public bool Cached { get; set; }

    public bool CachedLocal { get; set; }

    /// <summary>
    /// Yields just this item; overrides can yield several.
    /// </summary>
    public virtual IEnumerable<InstallItem> GetInstallItems()
    {
        yield return this;
    }

    /// <summary>
    /// Reads only the first InstallCheck under Checks and passes missing CheckPath or CheckItem
    /// attributes on as empty strings. An element without Checks or InstallCheck children gives an
    /// empty string.
    /// </summary>
    public virtual string GetUninstallMsi()
    {
        var value = string.Empty;
        System.Xml.Linq.XElement element = _element.Element((System.Xml.Linq.XName)"Checks");
        if (element != null && element.Elements((System.Xml.Linq.XName)"InstallCheck").Count() > 0)
        {
            System.Xml.Linq.XElement xelement = element.Elements((System.Xml.Linq.XName)"InstallCheck").First();
            if (xelement != null)
            {
                var checkPath = xelement.Attribute((System.Xml.Linq.XName)"CheckPath") == null ? string.Empty : xelement.Attribute((System.Xml.Linq.XName)"CheckPath").Value;
                var checkItem = xelement.Attribute((System.Xml.Linq.XName)"CheckItem") == null ? string.Empty : xelement.Attribute((System.Xml.Linq.XName)"CheckItem").Value;
                value = UninstallItem.GetUninstallMSI(checkPath, checkItem);
            }
        }
        return value;
    }

    public string InstallLocation { get; set; }

    public bool DebugMode { get; set; }

    /// <summary>
    /// Rebuilt from the XML on every read. Root, Key and Remove are required: a missing one throws
    /// NullReferenceException, and Remove must parse with bool.Parse ("true" or "false", any case)
    /// or FormatException is thrown.
    /// </summary>
    public virtual List<RegistryKey> RegistryKeys
    {
        get
        {
            return _element.Elements("RegistryEntries").Elements("RegistryKey").Select(registryEntry => new RegistryKey
            {
                Root = registryEntry.Attribute("Root").Value,
                Key = registryEntry.Attribute("Key").Value,
                Remove = bool.Parse(registryEntry.Attribute("Remove").Value)
            }).ToList();
        }
    }

    /// <summary>
    /// Name and Value are optional and default to empty strings. Type is required and parsed
    /// case-insensitively, so "dword" becomes RegistryValueKind.DWord, while an unknown name throws
    /// ArgumentException.
    /// </summary>
    public virtual List<RegistryValue> RegistryValues
    {
        get
        {
            return _element.Elements((System.Xml.Linq.XName)"RegistryEntries").Elements((System.Xml.Linq.XName)"RegistryValue").Select(registryEntry => new RegistryValue
            {
                Root = registryEntry.Attribute((System.Xml.Linq.XName)"Root").Value,
                Key = registryEntry.Attribute((System.Xml.Linq.XName)"Key").Value,
                Name = registryEntry.Attribute((System.Xml.Linq.XName)"Name") == null ? string.Empty : registryEntry.Attribute((System.Xml.Linq.XName)"Name").Value,
                Value = registryEntry.Attribute((System.Xml.Linq.XName)"Value") == null ? string.Empty : registryEntry.Attribute((System.Xml.Linq.XName)"Value").Value,
                ValueKind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), registryEntry.Attribute((System.Xml.Linq.XName)"Type").Value, true)
            }).ToList();
        }
    }

    /// <summary>
    /// In uninstall mode the target from GetUninstallMsi replaces Exec entirely. For Target
    /// location, Exec is joined to InstallLocation, e.g. "C:\App" and "bin\setup.msi" give
    /// "C:\App\bin\setup.msi". Path.Combine returns the second path when it is rooted, so an
    /// absolute path stored by CreateTemp passes through unchanged.
    /// </summary>
    public virtual string Executable
    {
        get
        {
            if (this.Uninstall)
                return this.Uninstaller;
            string stringAttribute = this.GetStringAttribute("Exec");
            if (this.ExecutableLocation == InstallItem.ExecLocation.Target)
                return Path.Combine(this.InstallLocation, stringAttribute);
            return stringAttribute;
        }
        set
        {
            System.Xml.Linq.XAttribute xattribute = _element.Attribute((System.Xml.Linq.XName)"Exec");
            if (xattribute == null)
                _element.Add(new System.Xml.Linq.XAttribute((System.Xml.Linq.XName)"Exec", value.ToString()));
            else
                xattribute.Value = value.ToString();
        }
    }

    /// <summary>
    /// Stored via bool.ToString as "True" or "False", which GetBoolAttribute reads back because it
    /// compares case-insensitively.
    /// </summary>
    public virtual bool Uninstall
    {
        get => this.GetBoolAttribute("UninstallMode");
        set
        {
            System.Xml.Linq.XAttribute xattribute = this._element.Attribute((System.Xml.Linq.XName)"UninstallMode");
            if (xattribute == null)
                this._element.Add(new System.Xml.Linq.XAttribute((System.Xml.Linq.XName)"UninstallMode", value.ToString()));
            else
                xattribute.Value = value.ToString();
        }
    }

    public bool RemoveFeature { get; set; }

    /// <summary>
    /// CustomCmdline, when present, takes precedence and is resolved through CustomCommandLine. The
    /// setter writes only Cmdline, so while CustomCmdline exists, values assigned here are not what
    /// the getter returns.
    /// </summary>
    public virtual string CommandLine
    {
        get
        {
            System.Xml.Linq.XAttribute xattribute = this._element.Attribute((System.Xml.Linq.XName)"CustomCmdline");
            if (xattribute != null)
                return new CustomCommandLine().Retrieve(xattribute.Value);
            return this.GetStringAttribute("Cmdline");
        }
        set
        {
            System.Xml.Linq.XAttribute xattribute = this._element.Attribute((System.Xml.Linq.XName)"Cmdline");
            if (xattribute == null)
                this._element.Add(new System.Xml.Linq.XAttribute((System.Xml.Linq.XName)"Cmdline", value.ToString()));
            else
                xattribute.Value = value.ToString();
        }
    }

    /// <summary>
    /// Copying is skipped in RollbackMode or when QueryCopyTemp finds a fixed local source, but the
    /// item is still marked Cached either way. Both branches wait in 2-second polls, with no limit,
    /// for the source to appear. FileDir "Dir" (any case), or an Executable containing a directory
    /// separator, copies the whole containing folder; a bare file name copies just that file.
    /// Executable is then pointed at the copy.
    /// </summary>
    public virtual void CreateTemp()
    {
        bool copyTemp;
        FileInfo fi;
        this.QueryCopyTemp(out copyTemp, out fi);
        if (copyTemp && !this.RollbackMode)
        {
            this.InstallCache = Caching.Caching;
            var guid = Guid.NewGuid();
            string tempPath = Path.GetTempPath();
            // A new GUID-named folder under the temp path keeps each item's copy apart, and
            // CleanupTemp deletes it later.
            this._diTmp = Directory.CreateDirectory(Path.Combine(tempPath, guid.ToString()));
            var stringAttribute = this.GetStringAttribute("FileDir");
            if (string.Compare(stringAttribute, "Dir", true, CultureInfo.InvariantCulture) == 0)
            {
                while (!Directory.Exists(fi.DirectoryName))
                    Thread.Sleep(2000);
                copyDirectory(fi.DirectoryName, this._diTmp.FullName);
                this.Executable = Path.Combine(this._diTmp.FullName, fi.Name);
            }
            else
            {
                _log.Debug("Caching: " + this.Executable);
                while (!File.Exists(this.Executable))
                {
                    _log.Debug("Waiting-File Not Found: " + this.Executable);
                    Thread.Sleep(2000);
                }
                if (this.Executable.Contains(new string(Path.DirectorySeparatorChar, 1)))
                {
                    copyDirectory(fi.DirectoryName, this._diTmp.FullName);
                    this.Executable = Path.Combine(this._diTmp.FullName, fi.Name);
                }
                else
                {
                    FileInfo tmpFi = new FileInfo(Path.Combine(this._diTmp.FullName, fi.Name));
                    this.CreateTempFile(tmpFi);
                    this.Executable = tmpFi.FullName;
                }
            }
            this.CachedLocal = true;
        }
        this.InstallCache = Caching.Cached;
        this.Cached = true;
    }

    /// <summary>
    /// Creates the target folder if needed and overwrites any existing file of the same name.
    /// </summary>
    protected virtual void CreateTempFile(FileInfo tmpFi)
    {
        Directory.CreateDirectory(tmpFi.DirectoryName);
        File.Copy(Executable, tmpFi.FullName, true);
    }

    /// <summary>
    /// A local path such as "D:\setup\a.msi" parses with Basic host type and is copied only when
    /// its drive is not Fixed, e.g. an optical, removable or network drive. A UNC path such as
    /// "\\server\share\a.msi" has a real host, so it is always copied.
    /// </summary>
    public virtual void QueryCopyTemp(out bool copyTemp, out FileInfo fi)
    {
        copyTemp = false;
        fi = new FileInfo(this.Executable);
        var directoryInfo = new DirectoryInfo(fi.FullName);
        var uri = new Uri(directoryInfo.FullName);
        if (uri.HostNameType == UriHostNameType.Basic)
        {
            if (new DriveInfo(directoryInfo.Root.FullName).DriveType != DriveType.Fixed)
                copyTemp = true;
        }
        else
            copyTemp = true;
        // The shared NeedsCaching flag is only raised here, never cleared, so once one item needs
        // caching it stays true.
        if (!ProgramArgumentMode.Instance.NeedsCaching)
            ProgramArgumentMode.Instance.NeedsCaching = copyTemp;
    }

    /// <summary>
    /// Does nothing if CreateTemp made no folder. Deletion errors are logged and swallowed, so they
    /// never reach the caller.
    /// </summary>
    public void CleanupTemp()
    {
        if (this._diTmp == null)
            return;
        _log.Info("Removing Temp");
        try
        {
            Directory.Delete(this._diTmp.FullName, true);
        }
        catch
        {
            _log.Info("Failed to remove temp files");
        }
    }

    /// <summary>
    /// Defaults to Media; Enum.IsDefined is case-sensitive, so only the exact names "Target",
    /// "Media" or "Local" are used.
    /// </summary>
    public InstallItem.ExecLocation ExecutableLocation
    {
        get
        {
            InstallItem.ExecLocation executableLocation = InstallItem.ExecLocation.Media;
            var stringAttribute = this.GetStringAttribute("ExecLocation");
            if (Enum.IsDefined(typeof(InstallItem.ExecLocation), stringAttribute))
                executableLocation = (InstallItem.ExecLocation)Enum.Parse(typeof(InstallItem.ExecLocation), stringAttribute, true);
            return executableLocation;
        }
    }

    public string MfgIcon => this.GetStringAttribute("MfgIcon");

    public string Uninstaller => this.GetUninstallMsi();

    public bool SkipNewVersionFoundFailure => this.GetBoolAttribute("AllowNewerVersion");

    /// <summary>
    /// Uses the same exact-name rule as ExecutableLocation but defaults to Test, so a lower-case
    /// "msi" yields Test, not Msi.
    /// </summary>
    public InstallItem.SoftwareInstallType InstallType
    {
        get
        {
            InstallItem.SoftwareInstallType softwareInstallType = InstallItem.SoftwareInstallType.Test;
            var stringAttribute = this.GetStringAttribute("ExecType");
            if (Enum.IsDefined(typeof(InstallItem.SoftwareInstallType), stringAttribute))
                softwareInstallType = (InstallItem.SoftwareInstallType)Enum.Parse(typeof(InstallItem.SoftwareInstallType), stringAttribute, true);
            return softwareInstallType;
        }
    }

    /// <summary>
    /// Missing or unparsable values give 0. NumberStyles.Any with the invariant culture accepts
    /// forms such as "1,024" (read as 1024) or " 512 ".
    /// </summary>
    public int InstallSize => this.GetintAttribute("ExecSizeKb");

    public int ReportThisErrorCode => this.GetintAttribute("ReportThisErrorCode");

    public int InstallDisk => this.GetintAttribute("Disk");

    public string CatID => this.GetStringAttribute("CATID");

    public string SetupName => this.GetStringAttribute("Name");

    /// <summary>
    /// With no explicit name, the CATID is looked up through InstallerTranslator; if that gives
    /// nothing, the Name attribute gets a "z_" prefix, e.g. "Drivers" becomes "z_Drivers". The
    /// setter ignores null or empty values, so a set name cannot fall back to the lookup, and it
    /// notifies even when unchanged.
    /// </summary>
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(this._name))
            {
                string str = InstallerTranslator.GetString(this.GetStringAttribute("CATID"));
                if (string.IsNullOrEmpty(str))
                    return "z_" + this.SetupName;
                return str;
            }
            return this._name;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
                return;
            this._name = value;
            this.NotifyPropertyChanged(nameof(Name));
        }
    }

    public bool RollbackMode { get; set; }

    public bool Rollback => this.GetBoolAttribute("Rollback");

    /// <summary>
    /// Only the text "true" in any case counts; "1", "yes" or a missing attribute all give false.
    /// </summary>
    protected virtual bool GetBoolAttribute(string attributeName)
    {
        return this._element.Attribute((System.Xml.Linq.XName)attributeName) != null && this._element.Attribute((System.Xml.Linq.XName)attributeName).Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
    }

    protected virtual string GetStringAttribute(string attributeName)
    {
        if (this._element.Attribute((System.Xml.Linq.XName)attributeName) != null)
            return this._element.Attribute((System.Xml.Linq.XName)attributeName).Value;
        return string.Empty;
    }

    protected virtual int GetintAttribute(string attributeName)
    {
        var result = 0;
        if (this._element.Attribute((System.Xml.Linq.XName)attributeName) != null)
            int.TryParse(this._element.Attribute((System.Xml.Linq.XName)attributeName).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        return result;
    }

    /// <summary>
    /// Recursively copies every file and subfolder of Src into Dst, creating folders and
    /// overwriting files. A separator is first appended to Dst so names can be joined by plain
    /// concatenation.
    /// </summary>
    protected static void copyDirectory(string Src, string Dst)
    {
        if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
            Dst += new string(Path.DirectorySeparatorChar, 1);
        if (!Directory.Exists(Dst))
            Directory.CreateDirectory(Dst);
        foreach (string fileSystemEntry in Directory.GetFileSystemEntries(Src))
        {
            if (Directory.Exists(fileSystemEntry))
                copyDirectory(fileSystemEntry, Dst + Path.GetFileName(fileSystemEntry));
            else
                File.Copy(fileSystemEntry, Dst + Path.GetFileName(fileSystemEntry), true);
        }
    }

    /// <summary>
    /// At most one storyboard flag is true, and only while executing; the HardwareAcceleration
    /// setting picks which one.
    /// </summary>
    public bool SoftwareStoryboardRunning => !HardwareAcceleration.Instance.Enabled && this.IsExecuting;

    public bool HardwareStoryboardRunning => HardwareAcceleration.Instance.Enabled && this.IsExecuting;

    public bool IsProgressCaching => this.InstallCache == Caching.Caching;

    public bool IsProgressCached => this.InstallCache == Caching.Cached;

    /// <summary>
    /// A step needing a reboot counts as completed, and Exception counts as failed alongside Fail.
    /// </summary>
    public bool IsCompleted => this.InstallState == State.Complete || this.InstallState == State.Reboot;

    public bool IsFailed => this.InstallState == State.Fail || this.InstallState == State.Exception;

    public bool IsExecuting => this.InstallState == State.Executing;

    public virtual Caching InstallCache
    {
        get => this._cache;
        set
        {
            if (!this.SetProperty(ref this._cache, value, nameof(InstallCache)))
                return;
            this.NotifyPropertyChanged("IsProgressCaching");
            this.NotifyPropertyChanged("IsProgressCached");
        }
    }

    /// <summary>
    /// A real change also notifies every flag derived from the state, so bound views update
    /// together.
    /// </summary>
    public virtual State InstallState
    {
        get => this._state;
        set
        {
            if (!this.SetProperty(ref this._state, value, nameof(InstallState)))
                return;
            this.NotifyPropertyChanged("HardwareStoryboardRunning");
            this.NotifyPropertyChanged("SoftwareStoryboardRunning");
            this.NotifyPropertyChanged("IsExecuting");
            this.NotifyPropertyChanged("IsCompleted");
            this.NotifyPropertyChanged("IsFailed");
        }
    }

    public double PercentageComplete
    {
        get => this._percetageComplete;
        set => this.SetProperty(ref this._percetageComplete, value, nameof(PercentageComplete));
    }

    /// <summary>
    /// Moves from Pending to Caching while CreateTemp copies, to Cached when CreateTemp ends, and
    /// to Installing when MsiInstall.Execute starts.
    /// </summary>
    public enum Caching
    {
        Pending,    // 0
        Caching,    // 1
        Cached,     // 2
        Installing, // 3
    }

    public enum ExecLocation
    {
        Target,
        Media,
        // 115's install loop: a step run from the machine itself, re-registered on rollback.
        Local,
    }

    public enum SoftwareInstallType
    {
        Msi,
        Exe,
        Reg,
        Zip,
        Test,
        // 115's install loop: the shortcuts step, an MSI package; a zip step run by the loop's zip worker.
        ZeroTouch,
        ZipOnly,
    }

    public enum State
    {
        Pending,
        Executing,
        Complete,
        Reboot,
        Fail,
        Exception,
        // 115's install loop and SetupModel: the states the steps set, under its names (a step that removed a
        // feature completes; a step rolled back or refused ends in Fail, as MsiInstall sets it for a rollback),
        // and its own None, which no step sets.
        None = 8,
        /// <summary>
        /// Aliases share the values of the members they name, so Success or InstallCompleted
        /// compares equal to Complete and makes IsCompleted true; likewise Failed and Abort count
        /// in IsFailed.
        /// </summary>
        NotInstalled = Pending,
        InstallCompleted = Complete,
        UninstallCompleted = Complete,
        Success = Complete,
        Failed = Fail,
        Abort = Fail,
    }
}
