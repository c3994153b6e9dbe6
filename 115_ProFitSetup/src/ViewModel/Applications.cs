/*
 * Decides which setup features to install or remove from an XML feature tree, then runs the chosen
 * installers on background threads. At construction the tree is read and every Feature element is
 * checked, and InstallCandidate and Installed attributes are written back into it. Install turns
 * the root's Feature children into install items and then either records them or starts three
 * workers: one pre-creates temp copies, one runs non-zip installers one at a time with recovery on
 * failure, and one runs zip-only items once the core components item succeeds. The workers
 * coordinate only through shared flags polled every 500 ms, and the completion events fire once
 * all of those flags show the run is over. The class also checks the chosen install location for
 * free drive space and a forbidden path.
 */
namespace ProFit.Setup.ViewModel

{
    #region References

    using System;

    using System.Collections.Generic;

    using System.Globalization;

    using System.IO;

    using System.ComponentModel;

    using System.Linq;

    using System.Diagnostics;

    using System.Text;

    using System.Xml.Linq;

    using log4net;

    using ProFit.Setup.InstallProcess;

    using ProFit.Setup.Model;

    using ProFit.Setup.Translation;
    using Microsoft.Win32;
    using RegistryKey = Microsoft.Win32.RegistryKey;
    using System.Threading;
    using System.Windows.Threading;
    #endregion

    /// <summary>
    /// Holds the feature documents, the queued install items and the worker flags for one run.
    /// Nothing resets the flags after a run, so a second Install on the same instance starts with
    /// the flags as the first run left them.
    /// </summary>
    public class Applications : IDisposable

    {
        private readonly ILog _log = LogManager.GetLogger(typeof(Applications));

        #region fields

        /// <summary>
        /// Sum of ExecSizeKb for install candidates that the queueing pass decided to skip. Install
        /// reports it once, before the workers start, so progress counts those features as already
        /// done.
        /// </summary>
        private int _skipProgress;

        private SetupViewModel _svm;
        private BackgroundWorker _backgroundWorker;
        private BackgroundWorker _backgroundCacheWorker;
        private BackgroundWorker _backgroundWorkerZips;

        /// <summary>
        /// One ExecSizeKb value per item queued for install, in queue order; uninstall items add
        /// nothing. GetCurrentItemSize exposes this list directly.
        /// </summary>
        private List<int> _InstallSizes = new List<int>();

        /// <summary>
        /// True while a non-zip installer launched by the main worker is running. The worker sets
        /// it before each launch and polls it, and si_CompleteEvent or si_ErrorEvent clears it to
        /// end the wait.
        /// </summary>
        private bool _installing;

        /// <summary>
        /// Zip counterpart of _installing, cleared by si_ZipCompleteEvent. The main worker also
        /// waits on it before it sets _everythingDone.
        /// </summary>
        private bool _installingZips;
        /// <summary>
        /// Holds the zip worker back. Only si_CompleteEvent clears it, when the core components
        /// item ends in a state other than Failed or Abort. The main worker also reads it to choose
        /// its recovery path.
        /// </summary>
        private bool _LockedZips = true;

        /// <summary>
        /// Makes the zip worker return without installing anything. It is set when the core
        /// components item fails or aborts, and by CancelInstall.
        /// </summary>
        private bool _abortZips;
        /// <summary>
        /// Third condition checked by _backgroundWorker_RunWorkerCompleted. No completion event is
        /// raised until the main worker reaches its end, or until CancelInstall, the cache worker
        /// or a record run sets this flag.
        /// </summary>
        private bool _everythingDone;

        /// <summary>
        /// Holds "&lt;icon&gt;=1 " pairs that are appended to the shortcuts item's command line;
        /// for example, icons A and B give "A=1 B=1 ".
        /// </summary>
        private StringBuilder _MfgIcons = new StringBuilder();

        /// <summary>
        /// Shortcut feature names, joined with commas into an ADDLOCAL= property. This is used only
        /// when the user is modifying an existing install.
        /// </summary>
        private List<string> _AddLocal = new List<string>();

        /// <summary>
        /// Working copy of the feature tree. CheckNodes and ReevaluateSilentInstall write
        /// attributes into it, and silent mode replaces it entirely with the tree read from the ini
        /// file.
        /// </summary>
        private XDocument _installsAndFeaturesDoc;
        

        /// <summary>
        /// A second, separate load of the same file that no check writes to; Install passes it to
        /// SilentRecord.InstallOnDemand.
        /// </summary>
        private XDocument _initalinstallsAndFeaturesDoc;

        private string _installLocation = AppSettings.GetDefaultInstallationDirectory();
        
        #endregion

        #region Constructor

        /// <summary>
        /// Loading and checking the feature tree happens here, so construction does file I/O, runs
        /// every install check, and may block on a modal prompt raised from CheckNodes.
        /// </summary>
        public Applications(SetupViewModel svm)

        {
            this._svm = svm;
            this.Installs = new Installs();
            this.GetApplicationsAndFeatures();
        }

        #endregion

        #region dispose

        /// <summary>
        /// Only waits for the workers; it releases nothing and cancels nothing, so call
        /// CancelInstall first to end a run early.
        /// </summary>
        public void Dispose()
        {
            // Blocks the caller in one-second steps until every worker is idle. Workers that were
            // never created, because no install ran, are skipped.
            while (_backgroundWorker != null && _backgroundWorker.IsBusy)
            {
                Thread.Sleep(1000);
            }
            while (_backgroundCacheWorker != null && _backgroundCacheWorker.IsBusy)
            {
                Thread.Sleep(1000);
            }
            while (_backgroundWorkerZips != null && _backgroundWorkerZips.IsBusy)
            {
                Thread.Sleep(1000);
            }

            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable

        #region properties

        /// <summary>
        /// Forwarded from each SoftwareInstall by si_DiskPromptEvent, with this object as the
        /// sender.
        /// </summary>
        public event EventHandler<DiskPromptEventArgs> DiskPromptEvent;

        /// <summary>Event raised when item is Installed
        /// </summary>
        public event EventHandler<InstallItemCompleteEventArgs> InstallItemCompleteEvent;

        /// <summary>
        /// Raised from _backgroundWorker_RunWorkerCompleted once no install or zip install is
        /// running and _everythingDone is set.
        /// </summary>
        public event EventHandler<EventArgs> InstallCompleteEvent;

        /// <summary>
        /// Raised for each progress change of an installer in the main loop; handlers receive the
        /// main worker's DoWorkEventArgs as the event args.
        /// </summary>
        public event EventHandler<EventArgs> InstallStepEvent;

        /// <summary>
        /// Raised at the end of every CheckInstallLocation, whether the location passed or failed,
        /// so listeners re-read InstallErrorMessage and InstallEnabled.
        /// </summary>
        public event EventHandler<EventArgs> InstallErrorMsgEvent;

        
        private FeatureViewModel _featureViewModel;


        /// <summary>
        /// Get the featureViewModel
        /// </summary>
        public FeatureViewModel FeatureViewModel
        {
            // Built lazily from whatever _installsAndFeaturesDoc holds on first access, then
            // cached. A later replacement of the document in silent mode therefore does not reach
            // a view model that already exists.
            get
            {
                return this._featureViewModel ??
                       (this._featureViewModel = new FeatureViewModel(this._installsAndFeaturesDoc, this, _svm));
            }
        }

      
        /// <summary>
        /// Created by StartMonitoringInstallLocation. As a DispatcherTimer, its Tick runs on the
        /// dispatcher thread that created it, so CheckInstallLocation and its event run on that
        /// thread too.
        /// </summary>
        private DispatcherTimer _installLocationTimer;
        public string InstallLocation
        {
            get { return this._installLocation; }
            // Every assignment re-validates at once, so each set can change InstallEnabled and
            // InstallErrorMessage and always fires InstallErrorMsgEvent.
            set
            {
                this._installLocation = value;
                CheckInstallLocation();
            }
        }

        /// <summary>
        /// Enter Installation Issues when install location does not conform to requirements
        /// </summary>
        public void CheckInstallLocation()
        {
            // The drive comes from the path root; for example, "D:\Apps\Setup" gives "D:\". A
            // relative path yields an empty root, and DriveInfo throws on that.
            DriveInfo SelectedDrive = new DriveInfo(Path.GetPathRoot(this.InstallLocation));
            // SpecialFolder.Desktop.ToString() is the enum name "Desktop", so this rejects any
            // location containing that text, case-sensitively: "C:\Users\x\Desktop\App" fails,
            // while "C:\desktop\App" passes.
            bool notOnDesktopPartition = !this.InstallLocation.Contains(Environment.SpecialFolder.Desktop.ToString());
            // 2^30 is 1,073,741,824 bytes, so the 2.5 GB floor below is 2,684,354,560 bytes of
            // free space on the drive.
            double SPACE_TO_GB = Math.Pow(2, 30);
            if (SelectedDrive.AvailableFreeSpace >= (2.5 * SPACE_TO_GB) && notOnDesktopPartition)
            {
                // The timer calls this method every second. Logging only when the free space
                // changes keeps the log from repeating, and because the field starts at
                // long.MinValue, the first valid check always logs.
                if (SelectedDrive.AvailableFreeSpace != this._lastAvailableFreeSpace)
                {
                    _log.Info($"Installation location is valid and contains {SelectedDrive.AvailableFreeSpace} kB of free space");
                    this._lastAvailableFreeSpace = SelectedDrive.AvailableFreeSpace;
                }
                // A valid location sets the message to null, not back to the empty string it
                // starts with.
                this.InstallErrorMessage = null;
                this.InstallEnabled = true;
            }
            else
            {
                // When the path contains "Desktop" and the drive is also short of space, only the
                // desktop message is shown.
                if (!notOnDesktopPartition)
                {
                    this.InstallErrorMessage = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Msg_InstallPathCannotBeInCertainLocationsDesktop);
                }
                else
                {
                    this.InstallErrorMessage = InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.Msg_InstallPathCannotHasInsufficientDrive);
                }
                this.InstallEnabled = false;
            }
            this.InstallErrorMsgEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Polls once a second, so changes in free space on the chosen drive update the error state
        /// without the user editing the path. Each call creates and starts a new timer.
        /// </summary>
        public void StartMonitoringInstallLocation()
        {
            this._installLocationTimer = new DispatcherTimer();
            this._installLocationTimer.Interval = TimeSpan.FromSeconds(1);
            this._installLocationTimer.Tick += (s, e) => { CheckInstallLocation(); };
            this._installLocationTimer.Start();
        }

        public void StopMonitoringInstallLocation()
        {
            // The null-conditional call makes stopping before any start a no-op.
            this._installLocationTimer?.Stop();
        }

        /// <summary>
        /// Both fields are written by CheckInstallLocation and read by listeners of
        /// InstallErrorMsgEvent.
        /// </summary>
        public string InstallErrorMessage = string.Empty;
        public bool InstallEnabled = true;
        private long _lastAvailableFreeSpace = long.MinValue;

        /// <summary>
        /// Created empty in the constructor. InstallUninstallFeatures fills its InstallDataList,
        /// and every worker walks that list in insertion order.
        /// </summary>
        public Installs Installs
        {
            get;
            private set;
        }


        /// <summary>
        /// Totals the feature view model's tree through GetSizes, creating the view model on first
        /// use.
        /// </summary>
        public int TotalInstallSize
        {
            get
            {
                return 0 + this.GetSizes(this.FeatureViewModel.FeatureList);
            }
        }

        /// <summary>
        /// Whether the install was canceled by the user
        /// </summary>
        private bool Canceled
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Depth-first sum of Size over checked features; an unchecked feature skips its whole
        /// subtree, even if its children are checked. Example: a checked parent of 100 with a
        /// checked child of 50 and an unchecked child of 30 gives 150, and an unchecked parent
        /// gives 0.
        /// </summary>
        private int GetSizes(List<FeatureItemViewModel> list)

        {
            var result = 0;
            foreach (FeatureItemViewModel feature in list)
            {
                if (!feature.IsChecked) continue;
                result += feature.Size;
                if (feature.HasChildren())
                {
                    result += GetSizes(feature.FeatureList);
                }
            }

            return result;
        }



        /// <summary>
        /// The order matters. Silent mode may replace the document and location first, the queueing
        /// pass then reads the document, the run is then either recorded or started, and
        /// SilentRecord.InstallOnDemand always gets the untouched initial document. This method
        /// returns once the workers have started; completion arrives through events.
        /// </summary>
        public void Install(string installLocation)

        {
            OverrideInstallIfModeIsSilent(ref installLocation);

            // Passing false makes the pass decide per feature; true would only queue removal of
            // features whose PreviouslyInstalled is "true".
            const bool UNINSTALL_OVERRIDE = false;
            string installed = InstallUninstallFeatures(_installsAndFeaturesDoc.Root, installLocation, UNINSTALL_OVERRIDE);

            // Reports the queued feature names, in the form "A; B; ", through ProgramArgumentMode
            // tracking.
            Dictionary<string, string> trackerObject = new Dictionary<string, string>();
            trackerObject.Add("Installed Features", installed);
            ProgramArgumentMode.Instance.Track(trackerObject);
            OverrideInstallIfModeIsRecord(installLocation);
            SilentRecord.InstallOnDemand(this._initalinstallsAndFeaturesDoc);
        }

        /// <summary>
        /// Acts only in silent mode. SilentInstall.ini in the parent of the current directory holds
        /// the install location on its first line and a full feature XML document after it; that
        /// document replaces the working one. If the file is missing, StreamReader throws.
        /// </summary>
        private void OverrideInstallIfModeIsSilent(ref string installLocation)
        {
            if (!ProgramArgumentMode.Instance.IsSilent) { return; }

            _log.Info("We are in Silent mode");

            var silentIniFile = Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).FullName, "SilentInstall.ini");
            _log.Info($"Ini File: {silentIniFile}");
            _log.Info($"Does file exist: {File.Exists(silentIniFile)}");
            using (TextReader rdr = new StreamReader(silentIniFile))
            {
                // read installLocation
                string originalInstallLocation = rdr.ReadLine();
                _log.Debug($"   InstallLocation from ini file: {originalInstallLocation}");
                string silentProgramFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string silentProgramFilesX86Directory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                // Moves locations under the 32-bit program files folder to the native one; on
                // 64-bit Windows, "C:\Program Files (x86)\App" becomes "C:\Program Files\App".
                if (originalInstallLocation.Contains(silentProgramFilesX86Directory, StringComparison.OrdinalIgnoreCase))
                {
                    originalInstallLocation = originalInstallLocation.Replace(silentProgramFilesX86Directory, silentProgramFilesDirectory);
                }

                _log.Info($"   Final InstallLocation: {originalInstallLocation}");
                installLocation = originalInstallLocation;

                // re-evaluate silent install sheet
                string installXMLString = rdr.ReadToEnd();
                // XDocument.Parse throws on malformed content. The parsed tree has none of
                // CheckNodes' InstallCandidate values until ReevaluateSilentInstall writes them.
                this._installsAndFeaturesDoc = XDocument.Parse(installXMLString);

                ReevaluateSilentInstall(this._installsAndFeaturesDoc.Root);
            }
        }

        /// <summary>
        /// Walks Feature elements at every depth, re-runs their checks and writes InstallCandidate.
        /// Installed, non-required features that have an UninstallCmd become removals: Exec is set
        /// to that command and Cmdline to "REMOVE=ALL ". Unlike CheckNodes, it writes no Installed
        /// attribute and shows no prompt.
        /// </summary>
        private void ReevaluateSilentInstall(XElement node)
        {
            if (node == null) { return; }

            _log.Debug("RE-EVALUATE INSTALLS!");

            foreach (var feature in node.Elements("Feature"))
            {
                var checks = feature.Element("Checks");
                bool preReq = GetBoolAttribute(feature, "PreReq");
                _log.Debug($"PreReq Check {feature.FirstAttribute.Value}");
                var installCandidate = InstallCheck.Check(checks);

                _log.Debug("Is " + feature.FirstAttribute.Value + " needed? " + installCandidate.ToString(CultureInfo.InvariantCulture));

                // need to abort
                var specialNote = this.GetStringAttribute(feature, "SpecialNote");
                if (installCandidate
                && !string.IsNullOrEmpty(specialNote)
                && specialNote.Equals("WinMediaPlayer", StringComparison.InvariantCultureIgnoreCase))
                {
                    _log.Info("Need to abort, Windows Media Player needed on a server");
                    // Only the flag is set here; the feature stays an install candidate.
                    ProgramArgumentMode.Instance.MediaPlayerNeeded = true;
                }

                this.PutAttribute(feature, "InstallCandidate", installCandidate.ToString(CultureInfo.InvariantCulture));
                var installed = InstallCheck.Installed(feature);
                var required = GetBoolAttribute(feature, "Required");
                if (installed && !required)
                {
                    var uninstall = GetStringAttribute(feature, "UninstallCmd");
                    if (!string.IsNullOrEmpty(uninstall))
                    {
                        PutAttribute(feature, "Exec", uninstall);
                        PutAttribute(feature, "Cmdline", "REMOVE=ALL ");
                    }
                }
                this.ReevaluateSilentInstall(feature);
            }
        }

        /// <summary>
        /// Record mode saves the location and the evaluated document through SilentRecord.Now and
        /// then reports a finished run without running any installer; any other mode starts the
        /// workers.
        /// </summary>
        private void OverrideInstallIfModeIsRecord(string installLocation)
        {
            if (ProgramArgumentMode.Instance.IsRecord)
            {
                SilentRecord.Now(installLocation, this._installsAndFeaturesDoc);
                this.NotifyUserRecordingIsDone();
            }
            else
            {
                this.Install();
            }
        }

        /// <summary>
        /// Marks every queued item InstallCompleted and sets the flags the completion handler
        /// requires, then calls that handler directly. The handler does not read its args, so null
        /// is passed, and the completion events are raised on the calling thread.
        /// </summary>
        private void NotifyUserRecordingIsDone()
        {
            foreach (var item in Installs.InstallDataList)
            {
                item.InstallState = InstallItem.State.InstallCompleted;
            }

            this._installing = false;
            this._installingZips = false;
            this._everythingDone = true;
            this._backgroundWorker_RunWorkerCompleted(this, null);
        }

        /// <summary>
        /// Starts three workers at once, all sharing Installs.InstallDataList: the cache worker
        /// pre-creates temp copies, the main worker runs non-zip items, and the zip worker waits on
        /// _LockedZips. Call it only after the queueing pass, because the workers read the list as
        /// it stands.
        /// </summary>
        private void Install()
        {
            // Progress for skipped features is sent before any item runs, with the bool argument
            // set to false.
            if (this._skipProgress > 0)
            {
                this.InstallItemCompleteEvent(this, new InstallItemCompleteEventArgs(this._skipProgress, false));
            }

            // Set before any worker starts; the main worker keeps it set while its items run.
            this._installing = true;

            // No completion or progress handler is hooked to this worker, so its end is not
            // reported.
            this._backgroundCacheWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            this._backgroundCacheWorker.DoWork += this._backgroundCacheWorker_DoWork;
            this._backgroundCacheWorker.RunWorkerAsync();

            this._backgroundWorker = new BackgroundWorker
                                         {
                                             WorkerReportsProgress = true,
                                             WorkerSupportsCancellation = true
                                         };
            this._backgroundWorker.DoWork += this._backgroundWorker_DoWork;
            // The main and zip workers share one completion handler. It raises the completion
            // events only from a worker that ends after both install flags are clear and
            // _everythingDone is set.
            this._backgroundWorker.RunWorkerCompleted += this._backgroundWorker_RunWorkerCompleted;
            this._backgroundWorker.ProgressChanged += this._backgroundWorker_ProgressChanged;
            this._backgroundWorker.RunWorkerAsync();

            this._backgroundWorkerZips = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            this._backgroundWorkerZips.DoWork += this._backgroundZipWorker_DoWork;
            // Same shared handler as the main worker; see _backgroundWorker_RunWorkerCompleted for
            // the conditions it checks.
            this._backgroundWorkerZips.RunWorkerCompleted += this._backgroundWorker_RunWorkerCompleted;
            this._backgroundWorkerZips.ProgressChanged += this._backgroundWorkerZip_ProgressChanged;
            this._backgroundWorkerZips.RunWorkerAsync();
        }

        /// <summary>
        /// Cancel a running install.
        /// </summary>
        public void CancelInstall()

        {
            // Only the main and cache workers receive CancelAsync; the zip worker is stopped
            // through _abortZips instead.
            if (this._backgroundWorker.IsBusy)
            {
                this._backgroundWorker.CancelAsync();
            }

            if (this._backgroundCacheWorker.IsBusy)
            {
                this._backgroundCacheWorker.CancelAsync();
            }

            this._everythingDone = true;
            this._abortZips = true;
            // Canceled ends the zip worker's wait, and si_CancelEvent answers the installer's
            // cancel query with it once before resetting it.
            this.Canceled = true;
            // The reason is recorded in the shared run mode object, where failure reporting can
            // read it.
            ProgramArgumentMode.Instance.FailedInstaller = "User Canceled.";
        }

        #region Install

        /// <summary>
        /// A missing attribute gives false. Only the text "true", in any case, counts as true, so
        /// "1" or "yes" read as false.
        /// </summary>
        private bool GetBoolAttribute(XElement element, string attributeName)
        {
            return element.Attribute(attributeName) != null
                && element.Attribute(attributeName).Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// A missing attribute reads as the empty string, the same as an attribute whose value is
        /// empty.
        /// </summary>
        private string GetStringAttribute(XElement element, string attributeName)
        {
            return element.Attribute(attributeName) != null
                ? element.Attribute(attributeName).Value
                : string.Empty;
        }

        /// <summary>
        /// Adds the attribute or overwrites its value, so repeated checks never create duplicates.
        /// </summary>
        private void PutAttribute(XElement feature, string attribute, string val)
        {
            XAttribute att = feature.Attribute(attribute);
            if (att == null)
            {
                feature.Add(new XAttribute(attribute, val));
            }
            else
            {
                att.Value = val;
            }
        }

        /// <summary>
        /// load Features, send features to install if their properties say they should.  otherwise nothing is done.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="installLocation"> </param>
        /// <param name="unInstallOverride">Uninstall the features that were previously installed.</param>
        /// <returns>A string representing the features queued for install.</returns>
        private string InstallUninstallFeatures(XElement node, string installLocation, bool unInstallOverride)

        {
            // Walks only the direct Feature children of node; nested features reach the workers
            // through InstallCompositeItem. It returns the queued install names as "A; B; ", with
            // uninstalls left out.
            StringBuilder featuresInstalled = new StringBuilder();
            if (node == null) { return string.Empty; }

            var installingOrUninstalling = Installing.Ignore;

            foreach (var feature in node.Elements("Feature"))
            {
                string local = this.GetStringAttribute(feature, "Local");
                bool required = this.GetBoolAttribute(feature, "Required");
                bool looseVersionCheck = this.GetBoolAttribute(feature, "SameVersion");
                bool selectByDefault = this.GetBoolAttribute(feature, "Default");
                bool installCandidate = this.GetBoolAttribute(feature, "InstallCandidate");
                bool installed = this.GetBoolAttribute(feature, "Installed");
                bool redirectable = this.GetBoolAttribute(feature, "Redirectable");
                bool userMarkedForRemoval = this.GetBoolAttribute(feature, "Remove");
                // The same attribute is read two ways below: as a string it is the prior version,
                // and as a bool it is true only for the text "true". With
                // PreviouslyInstalled="2.1", previouslyInstalledVersion is non-empty but
                // assetAlreadyInstalled is false, so no uninstall branch can be taken.
                string previouslyInstalledVersion = this.GetStringAttribute(feature, "PreviouslyInstalled");

                // start by assuming we'll skip this item.
                installingOrUninstalling = Installing.Ignore;


                // previouslyInstalledVersion has the Value if it was already installed
                bool assetAlreadyInstalled = this.GetBoolAttribute(feature, "PreviouslyInstalled");


                // user marked for removal allows us to uninstall an item without browsing the feature tree
                // By setting the 'Required' to false the item will be uninstalled when they install their single item delete. 
                if (userMarkedForRemoval)
                {
                    // A feature marked Remove is treated as not required, which lets the uninstall
                    // branches below pick it up.
                    required = false;
                }

                // we are uninstalling in this round
                if (unInstallOverride && assetAlreadyInstalled)
                {
                    // With the override, removal depends only on PreviouslyInstalled being "true";
                    // candidacy and Required are ignored.
                    installingOrUninstalling = Installing.Uninstall;
                }
                else if (!unInstallOverride)
                {
                    // Features that are not candidates stay Ignore and add nothing to
                    // _skipProgress.
                    if (installCandidate)
                    {
                        // INSTALL
                        if (string.IsNullOrEmpty(previouslyInstalledVersion))
                        {
                            // A feature with no prior version is installed only if it is required;
                            // otherwise it is skipped.
                            if (required) { installingOrUninstalling = Installing.Install; }
                        }
                        else if (looseVersionCheck == false ||
                            ProgramArgumentMode.Instance.IsSilent)
                        {
                            // Reached with a strict version check or in silent mode. Required
                            // features are installed again even if already present, and
                            // non-required ones whose PreviouslyInstalled is "true" are removed.
                            if (required) { installingOrUninstalling = Installing.Install; }

                            // UNINSTALL
                            else if (!required && assetAlreadyInstalled)
                            {
                                installingOrUninstalling = Installing.Uninstall;
                            }
                        }
                        else
                        // Don't Uninstall2 in manual case and overlay.
                        {
                            // INSTALL
                            if (required && !assetAlreadyInstalled)
                            {
                                // Loose check outside silent mode: install only what is missing
                                // and remove only what is unwanted. Trace: a candidate with
                                // PreviouslyInstalled="true", SameVersion="true" and
                                // Required="true" matches neither branch, so it stays Ignore and
                                // its ExecSizeKb joins _skipProgress.
                                installingOrUninstalling = Installing.Install;
                            }
                            // UNINSTALL
                            else if (!required && assetAlreadyInstalled)
                            {
                                installingOrUninstalling = Installing.Uninstall;
                            }
                        }
                    }
                }

                // Each feature leads to exactly one outcome: queued for install, queued for
                // removal, or counted as skipped progress.
                switch (installingOrUninstalling)
                {
                    case Installing.Install:
                        // installing is A-OK
                        InstallItem item = this.GetInstallItem(feature);

                        // Only Redirectable features take the chosen location; others keep the
                        // location their item was built with.
                        if (redirectable)
                        {
                            item.InstallLocation = installLocation;
                        }

                        // ADD manufacturing ICON?
                        if (!string.IsNullOrEmpty(item.MfgIcon))
                        {
                            _log.Debug("Adding MfgIcon " + item.MfgIcon);
                            this._MfgIcons.Append(item.MfgIcon);
                            this._MfgIcons.Append("=1 ");
                            _AddLocal.Add(item.MfgIcon + "Shortcuts");
                            // Each icon adds "<icon>=1 " to the shortcut command line and
                            // "<icon>Shortcuts" to the ADDLOCAL list. ZENROVIO also adds a
                            // start-menu shortcut feature.
                            if (item.MfgIcon.Equals("ZENROVIO"))
                            {
                                _AddLocal.Add(item.MfgIcon + "ShortcutsStart");
                            }
                        }

                        // The display name goes into the returned summary string followed by "; ".
                        featuresInstalled.Append(item.Name + "; ");
                        Installs.InstallDataList.Add(item);
                        // A missing ExecSizeKb counts as 0 and is logged as an error. A
                        // non-numeric value makes Convert.ToInt32 throw, which stops the whole
                        // pass.
                        string execKb = this.GetStringAttribute(feature, "ExecSizeKb");
                        var execSize = (execKb == string.Empty) ? 0 : Convert.ToInt32(execKb, CultureInfo.InvariantCulture);
                        if (execSize == 0)
                        {
                            _log.Error("----------Install size 0: " + item.Name);
                        }

                        _InstallSizes.Add(execSize);
                        break;
                    case Installing.Uninstall:
                        InstallItem uninstallItem = this.GetInstallItem(feature);
                        // The display name comes from the translation key "Un" plus CATID; for
                        // example, CATID "X" looks up "UnX".
                        string uninstallCatId = "Un" + this.GetStringAttribute(feature, "CATID");
                        uninstallItem.Name = InstallerTranslator.GetString(uninstallCatId);
                        // Both RemoveFeature and Uninstall are set, so the item reads as a removal
                        // however it is checked.
                        uninstallItem.RemoveFeature = true;

                        uninstallItem.Uninstall = true;
                        // "REMOVE=ALL " is placed in front of the item's existing command line;
                        // for example, "FOO=1" becomes "REMOVE=ALL FOO=1".
                        uninstallItem.CommandLine = "REMOVE=ALL " + uninstallItem.CommandLine;
                        Installs.InstallDataList.Add(uninstallItem);
                        break;
                    case Installing.Ignore:
                        // installing does not have to occur. this is OK.
                        // remove all zips from the estimate.
                        if (installCandidate)
                        {
                            // The skipped candidate's size is added to the progress that Install
                            // reports up front.
                            string execKbz = this.GetStringAttribute(feature, "ExecSizeKb");

                            this._skipProgress += (execKbz == string.Empty)
                                                      ? 0
                                                      : Convert.ToInt32(execKbz, CultureInfo.InvariantCulture);
                        }

                        break;
                }
            }

            return featuresInstalled.ToString();
        }

        /// <summary>
        /// A feature with any nested Feature element becomes a composite item; any other feature
        /// becomes a plain item.
        /// </summary>
        private InstallItem GetInstallItem(XElement feature)
        {
            if (feature.Elements("Feature").Count() > 0)
            {
                return new InstallCompositeItem(feature);
            }
            return new InstallItem(feature);
        }

        /// <summary>
        /// Pre-creates temp data for each item that is still NotInstalled, in list order, while the
        /// main worker runs alongside it. When it stops on cancel, it sets _everythingDone.
        /// </summary>
        private void _backgroundCacheWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var theWorker = (BackgroundWorker)sender;
            foreach (var currentInstall in Installs.InstallDataList)
            {
                if (currentInstall.InstallState == InstallItem.State.NotInstalled)
                {
                    if (theWorker.CancellationPending == false || this.Canceled == false)
                    {
                        currentInstall.CreateTemp();
                    }
                    else
                    {
                        this._everythingDone = true;
                        return;
                    }
                }
            }
        }

        #region Zip Install Code

        private void _backgroundZipWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var theWorker = (BackgroundWorker)sender;
            // The zip worker waits until si_CompleteEvent sees the core components succeed and
            // clears _LockedZips, or until Canceled or _abortZips is set. Without this wait, zip
            // items would unpack before the core install finishes.
            while (this._LockedZips && !this.Canceled && !this._abortZips)
            {
                Thread.Sleep(Constants.FiveHundredMillisecond);
            }

            if (this._abortZips)
            {
                return;
            }

            // Only NotInstalled zip-only items are handled here, and these are exactly the items
            // the main worker skips.
            foreach (var currentInstall in Installs.InstallDataList)
            {
                if (currentInstall.InstallState != InstallItem.State.NotInstalled ||
                    currentInstall.InstallType != InstallItem.SoftwareInstallType.ZipOnly)
                {
                    continue;
                }

                // Set before Execute, so the completion callback that clears it ends the wait
                // below.
                this._installingZips = true;
                if (ProgramArgumentMode.Instance.IsLogging)
                {
                    this._log.Info("Setting " + currentInstall.Name + " Debug on");
                    currentInstall.DebugMode = true;
                }

                if (theWorker.CancellationPending)
                {
                    break;
                }

                this._log.Info("Installing: " + currentInstall.Name);
                SoftwareInstall si = new SoftwareInstall(currentInstall);
                si.CompleteEvent += si_ZipCompleteEvent;
                si.Execute();
                // Polls every 500 ms. On cancel, it marks the item canceled and stops waiting
                // itself, instead of waiting for the completion callback.
                while (this._installingZips)
                {
                    Thread.Sleep(Constants.FiveHundredMillisecond);
                    if (theWorker.CancellationPending)
                    {
                        si.InstallData.Canceled = true;
                        this._installingZips = false;
                    }
                }

                this._log.Info("Completed - " + currentInstall.Name);
                // A finished item reports its InstallSize as positive progress. Any other end
                // state reports the size negated and stops the loop, and that negative value makes
                // _backgroundWorkerZip_ProgressChanged call CancelInstall.
                if (currentInstall.InstallState == InstallItem.State.InstallCompleted
                    || currentInstall.InstallState == InstallItem.State.UninstallCompleted)
                {
                    // increment currect item.
                    this.Installs.InstalledCount++;
                    theWorker.ReportProgress(currentInstall.InstallSize);
                    continue;
                }

                theWorker.ReportProgress(-currentInstall.InstallSize);
                break;
            }

            // Cleared on every exit path after the wait, so the main worker's final wait can end.
            this._installingZips = false;
        }

        #endregion

        /// <summary>
        /// Do Install Background Work
        /// </summary>
        /// <param name="sender">The Background worker</param>
        /// <param name="e">EventArgs</param>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs non-zip items one at a time in list order and stops at the first failure. On a
            // failed fresh install it then either rolls back or re-runs local items. It writes the
            // InstallComplete registry value, waits for the zip worker and sets _everythingDone.
            var theWorker = (BackgroundWorker)sender;
            // stack for uninstalling items in the order of completed install items
            Stack<InstallItem> uninstalls = new Stack<InstallItem>();
            // stack for registering and unregistering items in the order of completed registering items
            var registerAssets = new List<InstallItem>();
            // stack for cleaning zip items
            var cleanup = new Stack<InstallItem>();

            bool failedInstall = false;
            bool canceled = false;
            this._log.Info("Starting Installs!");

            // this only gets in the registry for a fresh start
            if (!ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
            {
                // A fresh install sets InstallComplete to "false" in the 64-bit HKLM view before
                // anything runs; the end of the worker sets it to "true".
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey key = hive.CreateSubKey("SOFTWARE\\Zenrovio\\ProFit"))
                    {
                        key.SetValue("InstallComplete", "false", RegistryValueKind.String);
                    }
                }
            }

            // Each item lands in at most one list, by first match: Rollback, else a local
            // executable, else zip-only. The stacks enumerate the last-pushed item first.
            foreach (var install in Installs.InstallDataList)
            {
                if (install.Rollback)
                {
                    this._log.Debug("Uninstaller " + install.Uninstaller);
                    uninstalls.Push(install);
                }
                else if (install.ExecutableLocation == InstallItem.ExecLocation.Local)
                {
                    this._log.Debug("Adding " + install.Name + " to the registry stack");
                    registerAssets.Add(install);
                }
                else if (install.InstallType == InstallItem.SoftwareInstallType.ZipOnly)
                {
                    this._log.Debug("Adding " + install.Name + " to the Cleanup stack");
                    cleanup.Push(install);
                }
            }

            foreach (var currentInstall in Installs.InstallDataList)
            {
                // Items already handled are skipped, and so are zip-only items, which belong to
                // the zip worker.
                if (currentInstall.InstallState != InstallItem.State.NotInstalled ||
                    currentInstall.InstallType == InstallItem.SoftwareInstallType.ZipOnly)
                // zips work in the background
                {
                    continue;
                }
                // iterate over items that we haven't installed
                this._installing = true;
                if (ProgramArgumentMode.Instance.IsLogging)
                {
                    this._log.Info("Setting " + currentInstall.Name + " Debug on");
                    currentInstall.DebugMode = true;
                }

                // user cancel
                if (theWorker.CancellationPending)
                {
                    canceled = true;
                }

                // When a cancel is pending, the item is not launched and the run counts as failed.
                // The loop still goes on, so every remaining item is skipped the same way.
                if (!theWorker.CancellationPending)
                {
                    this._log.Info("Installing: " + currentInstall.Name);
                    // The shortcuts item gets the icon properties appended. With icons A and B and
                    // the command line "X", it becomes "X A=1 B=1 ", plus "
                    // ADDLOCAL=AShortcuts,BShortcuts" when the user is modifying the install.
                    if (currentInstall.InstallType == InstallItem.SoftwareInstallType.ZeroTouch &&
                        currentInstall.CatID.Equals("Installing_InspireShortcuts", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this._log.Debug("Shortcuts Command line");
                        currentInstall.CommandLine = currentInstall.CommandLine + " " +
                                                     this._MfgIcons.ToString();

                        // Special handling for the shortcuts. This needs to be ADDLOCAL for the Shortcut features
                        if (ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
                        {
                            string shortcutAdd = string.Join(",", this._AddLocal);
                            currentInstall.CommandLine = currentInstall.CommandLine + " ADDLOCAL=" + shortcutAdd;
                        }
                    }

                    // launch installer
                    SoftwareInstall si = new SoftwareInstall(currentInstall);
                    // The completion and error events end the wait below, the cancel event is
                    // answered from Canceled, and disk prompts and silent exceptions are passed on
                    // to this class's listeners.
                    si.CancelEvent += new EventHandler<CancelEventArgs>(si_CancelEvent);
                    si.DiskPromptEvent += new EventHandler<DiskPromptEventArgs>(this.si_DiskPromptEvent);
                    si.CompleteEvent += new EventHandler<EventArgs>(this.si_CompleteEvent);
                    si.ErrorEvent += new EventHandler<EventArgs>(this.si_ErrorEvent);
                    si.SilentExceptionEvent += ThrowSilentException;
                    si.ProgressChanged += (o, args) => { InstallStepEvent?.Invoke(this, e); };
                    si.Execute();
                    // Waits until a callback clears _installing. A cancel only marks the item; the
                    // loop keeps waiting for the installer to report back.
                    while (this._installing)
                    {
                        Thread.Sleep(Constants.FiveHundredMillisecond);
                        if (theWorker.CancellationPending)
                        {
                            si.InstallData.Canceled = true;
                            canceled = true;
                        }
                    }

                    this._log.Info("++++ Is rollback item: " + currentInstall.Rollback.ToString(CultureInfo.InvariantCulture));

                    // Any end state other than InstallCompleted or UninstallCompleted counts as
                    // failure and stops the loop, leaving later items NotInstalled.
                    if (currentInstall.InstallState != InstallItem.State.InstallCompleted &&
                        currentInstall.InstallState != InstallItem.State.UninstallCompleted)
                    {
                        // we failed to install this time. our install failed.
                        failedInstall = true;
                        break;
                    }
                    else
                    {
                        // increment currect item.
                        this.Installs.InstalledCount++;
                        // The positive size reaches listeners through
                        // _backgroundWorker_ProgressChanged as InstallItemCompleteEvent.
                        theWorker.ReportProgress(currentInstall.InstallSize);
                    }
                }
                else
                {
                    failedInstall = true;
                }

                this._log.Info("End of " + currentInstall.Name);
            }

            this._log.Debug("### failedInstall " + failedInstall.ToString(CultureInfo.InvariantCulture));
            this._log.Debug("### ProFit Core Finished " + (!this._LockedZips).ToString(CultureInfo.InvariantCulture));
            // Recovery runs only on a failed fresh install. If the core components item had
            // succeeded, Rollback items are undone; otherwise, local-executable items are run
            // again.
            if (failedInstall && !ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
            {
                // if we failed, then go ahead and roll back the rest
                if (!this._LockedZips)
                {
                    this._log.Debug("Starting Uninstall cycle");
                    _log.Debug("Checking " + uninstalls.Count.ToString() + " items");

                    // first uninstall any cores
                    foreach (var uninstall in uninstalls)
                    {
                        // The stack yields items in reverse push order, so the last Rollback item
                        // in the list is undone first. Items still NotInstalled also qualify.
                        bool needsUninstalling = uninstall.InstallState == InstallItem.State.InstallCompleted ||
                             uninstall.InstallState == InstallItem.State.UninstallCompleted ||
                             uninstall.InstallState == InstallItem.State.NotInstalled;

                        this._log.Debug("#### Name: " + uninstall.Name);
                        this._log.Debug("#### Uninstaller: " + uninstall.Uninstaller);
                        this._log.Debug("#### Needs Uninstalling? " + needsUninstalling.ToString());

                        // if we have an uninstaller and we've installed something then undo it.
                        if (string.IsNullOrEmpty(uninstall.Uninstaller) == false && needsUninstalling)
                        {
                            this._installing = true;
                            this._log.Debug("#### Uninstalling: " + uninstall.Name);

                            // switch the executable and emulate an Uninstall exe
                            uninstall.Executable = uninstall.Uninstaller;
                            // Swapping Executable for Uninstaller and renaming the item turns it
                            // into a removal run, which SetRollback marks on the installer.
                            string uninstallCatId = "Un" + uninstall.CatID;
                            uninstall.Name = InstallerTranslator.GetString(uninstallCatId);

                            // launch uninstaller
                            SoftwareInstall si = new SoftwareInstall(uninstall);
                            si.SetRollback(true);
                            si.DiskPromptEvent += new EventHandler<DiskPromptEventArgs>(this.si_DiskPromptEvent);
                            si.CompleteEvent += new EventHandler<EventArgs>(si_CompleteEvent);
                            si.ErrorEvent += new EventHandler<EventArgs>(this.si_ErrorEvent);
                            si.SilentExceptionEvent += ThrowSilentException;
                            si.Execute();
                            while (this._installing)
                            {
                                Thread.Sleep(Constants.FiveHundredMillisecond);
                            }

                            // Rollback moves on to the next item only when this one ends in Abort,
                            // which reports negative progress. Any other end state stops the
                            // rollback.
                            if (uninstall.InstallState == InstallItem.State.Abort)
                            {
                                this.Installs.InstalledCount++;

                                // increment currect item.
                                theWorker.ReportProgress(-uninstall.InstallSize);
                                continue;
                            }

                            break;
                        }
                    }

                    // Zip items that completed are marked Abort, because the run is being undone.
                    foreach (var thisInstall in cleanup)
                    {
                        if (thisInstall.InstallState == InstallItem.State.InstallCompleted)
                        {
                            thisInstall.InstallState = InstallItem.State.Abort;
                        }
                    }

                    this._installing = false;
                }
                else
                {
                    // zip in progress
                    foreach (var thisInstall in registerAssets)
                    {
                        // Only local items that never ran and whose executable file exists are run
                        // again.
                        bool needsRegistering = thisInstall.InstallState == InstallItem.State.NotInstalled;
                        bool exists = File.Exists(thisInstall.Executable);
                        this._log.Debug("#### Name: " + thisInstall.Name);
                        this._log.Debug("#### exists: " + exists.ToString());
                        this._log.Debug("#### Needs Re-registering? " + needsRegistering.ToString());

                        if (exists && needsRegistering)

                        {
                            this._installing = true;

                            // The loop below waits up to 20 × 500 ms, about ten seconds, while a
                            // process with that name is running, and then continues regardless.
                            int count = 0;
                            // NoahClient will reload and re-register Noah during its lifetime
                            // pause here briefly to continue registering NOAH
                            while (IsProcessRunning("NoahClient") && count < 20)
                            {
                                this._log.Debug("NoahClient running, pausing...");
                                Thread.Sleep(Constants.FiveHundredMillisecond);
                                count++;
                            }

                            this._log.Debug("#### Re-registering: " + thisInstall.Name);

                            string uninstallCatId = "Un" + thisInstall.CatID;
                            // The display name is switched to the "Un" plus CatID translation, as
                            // in the rollback path.
                            thisInstall.Name = InstallerTranslator.GetString(uninstallCatId);

                            // launch installer
                            SoftwareInstall si = new SoftwareInstall(thisInstall);
                            si.DiskPromptEvent += new EventHandler<DiskPromptEventArgs>(this.si_DiskPromptEvent);
                            si.CompleteEvent += new EventHandler<EventArgs>(si_CompleteEvent);
                            si.ErrorEvent += new EventHandler<EventArgs>(this.si_ErrorEvent);
                            si.SilentExceptionEvent += ThrowSilentException;
                            si.Execute();
                            // Unlike the main loop, a cancel here stops the wait at once.
                            while (this._installing)
                            {
                                Thread.Sleep(Constants.FiveHundredMillisecond);
                                if (theWorker.CancellationPending)
                                {
                                    break;
                                }
                            }
                            // Any end state except Abort counts as success and reports negative
                            // progress; Abort stops the loop.
                            if (thisInstall.InstallState != InstallItem.State.Abort)
                            {
                                this.Installs.InstalledCount++;

                                // increment currect item.
                                theWorker.ReportProgress(-thisInstall.InstallSize);
                                continue;
                            }

                            // we failed to reregister
                            break;
                        }

                        // Items that were not run again and are InstallCompleted are marked Abort.
                        if (thisInstall.InstallState == InstallItem.State.InstallCompleted)
                        {
                            thisInstall.InstallState = InstallItem.State.Abort;
                        }
                    }

                    this._installing = false;
                }
            }

            // InstallComplete becomes "true" when no item failed, or when the run was canceled.
            if (!failedInstall || canceled)
            {
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey key = hive.CreateSubKey("SOFTWARE\\Zenrovio\\ProFit"))
                    {
                        key.SetValue("InstallComplete", "true", RegistryValueKind.String);
                    }
                }
            }

            // When the user is modifying the install, both flags are forced clear, so this worker
            // does not wait for zips.
            if (ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
            {
                this._installingZips = false;
                this._installing = false;
            }

            // zip installs
            if (this._installingZips)
            {
                // Otherwise the worker blocks until the zip worker clears _installingZips, so
                // completion cannot fire while zips are still unpacking.
                this._log.Info("Zip install still in progress");
                while (this._installingZips)
                {
                    Thread.Sleep(Constants.FiveHundredMillisecond);
                }
            }

            // all install-rollback has completed
            this._everythingDone = true;
        }

        /// <summary>
        /// Takes a process name without ".exe" and returns true when at least one process with that
        /// name exists on the local machine.
        /// </summary>
        private bool IsProcessRunning(string _process)
        {
            bool val = false;
            if (Process.GetProcessesByName(_process).Length > 0)
            {
                val = true;
            }
            return val;
        }

        /// <summary>
        /// Answers the installer's cancel query from Canceled and then resets it, so only the first
        /// query after CancelInstall gets Cancel = true.
        /// </summary>
        private void si_CancelEvent(object sender, CancelEventArgs e)
        {
            if (this.Canceled)
            {
                e.Cancel = true;
            }

            this.Canceled = false;
        }

        /// <summary>
        /// Passes the installer's disk prompt on unchanged, with this object as the sender.
        /// </summary>
        private void si_DiskPromptEvent(object sender, DiskPromptEventArgs e)
        {
            if (this.DiskPromptEvent != null)
            {
                this.DiskPromptEvent(this, e);
            }
        }

        /// <summary>
        /// Only ends the wait; the main worker then detects the failure from the item's
        /// InstallState.
        /// </summary>
        private void si_ErrorEvent(object sender, EventArgs e)
        {
            this._installing = false;
        }

        /// <summary>
        /// Sets backgound worker to no longer continue install
        /// </summary>
        /// <param name="sender">Install Engine</param>
        /// <param name="e">EventArgs</param>
        private void si_CompleteEvent(object sender, EventArgs e)
        {
            // The core components item is recognised by its display name matching the translated
            // BuildCoreComponents string, and its end state decides whether zips unlock or abort.
            // Every call clears _installing.
            var name = ((SoftwareInstall)sender).InstallData.Name;
            var _state = ((SoftwareInstall)sender).InstallData.InstallState;

            if (name.Equals(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.BuildCoreComponents), StringComparison.InvariantCultureIgnoreCase))
            {
                // abort the zip installs if the core components failed
                if (_state == InstallItem.State.Failed || _state == InstallItem.State.Abort)
                {
                    this._abortZips = true;
                }
                else
                {
                    // still progressing
                    this._LockedZips = false;
                }
            }

            this._installing = false;
        }

        /// <summary>
        /// Sets backgound worker to no longer continue install
        /// </summary>
        /// <param name="sender">Zip Install Engine</param>
        /// <param name="e">EventArgs</param>
        private void si_ZipCompleteEvent(object sender, EventArgs e)
        {
            // Ends the zip worker's wait; success or failure is read from the item's state
            // afterwards.
            this._installingZips = false;
        }

        /// <summary>
        /// Reads from an xml file for a Projects name, installation directory and features.
        /// </summary>
        private void GetApplicationsAndFeatures()

        {
            // Prefers the setup XML file in the parent of the current directory; otherwise the
            // bare file name is handed to FileIO.GetResource.
            FileInfo installInit = new FileInfo(Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).ToString(), "ProFit.Setup.xml"));
            if (installInit.Exists)
            {
                // The file is read twice, so the working document and the initial document are
                // separate objects.
                this._installsAndFeaturesDoc = Read(installInit.FullName);
                this._initalinstallsAndFeaturesDoc = Read(installInit.FullName);
            }
            else
            {
                this._installsAndFeaturesDoc = Read("ProFit.Setup.xml");
                this._initalinstallsAndFeaturesDoc = Read("ProFit.Setup.xml");
            }

            if (this._installsAndFeaturesDoc != null)
            {
                this.CheckNodes(this._installsAndFeaturesDoc.Root);
            }
        }

        /// <summary>
        /// Read an XLM file by filename.
        /// </summary>
        /// <param name="filename">The full path to the file</param>
        /// <returns>An XDocument file for quering for get installs and features.</returns>
        private XDocument Read(string filename)

        {
            // How the name is resolved is left to FileIO.GetResource; the stream and reader are
            // closed once the document has loaded.
            using (Stream stream = FileIO.GetResource(filename, string.Empty, string.Empty))
            {
                using (TextReader installReader = new StreamReader(stream))
                {
                    return XDocument.Load(installReader);
                }
            }
        }

        /// <summary>
        /// Recurses to every depth. For each Feature it runs the checks, logs the result and writes
        /// InstallCandidate and Installed. The Remove attribute only changes the log text here.
        /// </summary>
        private void CheckNodes(XElement node)
        {

            if (node != null)
            {
                foreach (XElement feature in node.Elements("Feature"))
                {
                    bool remove = this.GetBoolAttribute(feature, "Remove");
                    XElement checks = feature.Element("Checks");
                    this._log.Debug("Check " + feature.FirstAttribute);
                   
                    bool installCandidate = InstallCheck.Check(checks);

                    if (installCandidate)
                    {
                        if (!remove)
                        {
                            this._log.Debug(feature.FirstAttribute.Value + " is needed.");
                        }
                        else
                        {
                            this._log.Debug(feature.FirstAttribute.Value + " is installed, but must be uninstalled.");
                        }
                    }

                    // need to abort for machines that need media player for domain controls
                    var specialNote = this.GetStringAttribute(feature, "SpecialNote");
                    if (installCandidate
                    && !string.IsNullOrEmpty(specialNote)
                    && specialNote.Equals("WinMediaPlayer", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this._log.Info("Need to abort, Windows Media Player needed on a server");
                        ProgramArgumentMode.Instance.MediaPlayerNeeded = true;
                        // On OSVersion 6 or higher, the feature stops being a candidate and a
                        // modal prompt blocks until it is closed; on lower versions, only the flag
                        // is set.
                        if (ProgramArgumentMode.Instance.MediaPlayerNeeded && ProgramArgumentMode.Instance.OSVersion >= 6)
                        {
                            installCandidate = false;
                            new PromptWindow(InstallerTranslator.GetString(ProFitStringEnums.ProFitInstallerStringKeys.PromptToInstallWindowsMediaPlayer)).ShowDialog();
                        }
                    }

                    this.PutAttribute(feature, "InstallCandidate", installCandidate.ToString(CultureInfo.InvariantCulture));
                    bool installed = InstallCheck.Installed(feature);
                    this.PutAttribute(feature, "Installed", installed.ToString(CultureInfo.InvariantCulture));
                    this.CheckNodes(feature);
                }
            }
        }

        /// <summary>
        /// Forwards the reported value, an item size that turns negative during recovery, as the
        /// InstallItemCompleteEvent argument.
        /// </summary>
        private void _backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (this.InstallItemCompleteEvent != null)
            {
                this.InstallItemCompleteEvent(this, new InstallItemCompleteEventArgs(e.ProgressPercentage));
            }
        }

        /// <summary>
        /// Positive values are forwarded as progress; any other value cancels the whole install
        /// before it is forwarded.
        /// </summary>
        private void _backgroundWorkerZip_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // assumption: after zip is installed, progress is reported if zips haven't failed
            if (this.InstallItemCompleteEvent != null)
            {
                // install progressed
                if (e.ProgressPercentage > 0)
                {
                    this.InstallItemCompleteEvent(this, new InstallItemCompleteEventArgs(e.ProgressPercentage));
                    return;
                }

                // install failed
                this.CancelInstall();

                this.InstallItemCompleteEvent(this, new InstallItemCompleteEventArgs(e.ProgressPercentage));
            }
        }

        /// <summary>
        /// Notify we're done with  back ground work.
        /// </summary>
        /// <param name="sender">Bakgground worker</param>
        /// <param name="e">EventArgs</param>
        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // need to double check all work is completed.
            // we don't want to release because the zip installs are trying to unzip while an exe install is demanded by the UI
            if (!this._installing && !this._installingZips && this._everythingDone)
            {
                // The final event carries 9999999 or -9999999, chosen by the Failed flag of the
                // SetupModel that is the event's target. For a multicast event, Target is the
                // target of the last subscribed handler.
                if (this.InstallItemCompleteEvent != null)
                {
                    if (((SetupModel)this.InstallItemCompleteEvent.Target).Failed)
                    {
                        this.InstallItemCompleteEvent(this, new InstallItemCompleteEventArgs(-9999999));
                    }
                    else
                    {
                        this.InstallItemCompleteEvent(this, new InstallItemCompleteEventArgs(9999999));
                    }
                }

                if (this.InstallCompleteEvent != null)
                {
                    this.InstallCompleteEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Outcome of the queueing pass for a single feature.
        /// </summary>
        private enum Installing
        {
            Install,
            Uninstall,
            Ignore
        }

        #endregion

        #region Estimate Time

        /// <summary>
        /// Returns the live list, so callers see the same sizes and can change them.
        /// </summary>
        public List<int> GetCurrentItemSize { get { return this._InstallSizes; } }
        #endregion

        #region MSI Exception Handler
        public event EventHandler<SilentExceptionEventArgs> SilentExceptionEvent;

        /// <summary>
        /// Forwards installer silent exceptions to this class's SilentExceptionEvent, with this
        /// object as the sender; nothing is thrown here.
        /// </summary>
        private void ThrowSilentException(object sender, SilentExceptionEventArgs e)
        {
            _log.Info("Applications ThrowSilentException");

            if (SilentExceptionEvent != null)
                SilentExceptionEvent(this, e);
        }
        #endregion
    }
}
