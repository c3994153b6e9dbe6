/*
 * Drives the installer window as one view model: the constructor picks the first step from the
 * requirement check and the command-line mode, then Welcome, InstallationSetup, InstallSoftware
 * and InstallComplete each swap the Page objects bound to the window regions and advance the task
 * list. SetupModel does the install work and reports back through events wired in the constructor;
 * those handlers update the progress view model, prompt for disks or finish the run.
 * ProgramArgumentMode.Instance is shared state read for silent and modify modes and written for
 * InstallActive, ExitCode and tracking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using ProFit.Framework.Components;
using ProFit.Setup.Frame_Pages;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Model;
using ProFit.Setup.Translation;
using ProFit.Setup.ViewModel;
using ProFitStringEnums;

namespace ProFit.Setup.ViewModel
{
    public class SetupViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and handed to the ProgressPage built in Welcome, so
        /// every install event reports to the same progress state.
        /// </summary>
        private readonly ProgressPageViewModel _progressPageViewModel;
        private readonly Window _window;
        private readonly SetupModel _setupModel;
        private ICommand _finishCommand;
        private ICommand _installationSetupCommand;
        private ICommand _installSoftwareCommand;
        /// <summary>
        /// The outcome flags below are set by InstallComplete, which gives FinishedPage this object
        /// as its DataContext.
        /// </summary>
        private bool _failed;
        private bool _cancelled;
        private bool _finished;
        private bool _finishedSuccessfully;
        private bool _userIsModifyingInstall;
        private bool _rebootRequired;
        private bool _agreedToLicense;
        private bool _installStarted;

        private TaskPageViewModel TaskPageViewModel { get; set; }
        private ItemInstallationPageModel ItemInstallationPageModel { get; set; }

        /// <summary>
        /// This logger is keyed to the App type, while ThrowSilentException fetches one keyed to
        /// this class.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger(typeof(App));
        public Manufacturer Manufacturer { get; }

        /// <summary>
        /// Model events are subscribed before any step runs, because a silent start calls
        /// InstallSoftware inside this constructor and the model's events can then follow at any
        /// time.
        /// </summary>
        public SetupViewModel(Window mainWnd)
        {
            _window = mainWnd;

            _setupModel = new SetupModel(this);
            _setupModel.DiskPromptEvent += SetupModel_DiskPromptEvent;
            _setupModel.InstallItemCompleteEvent += SetupModel_InstallItemCompleteEvent;
            _setupModel.InstallCompleteEvent += SetupModel_InstallCompleteEvent;
            _setupModel.InstallStepEvent += SetupModel_InstallStepEvent;
            _setupModel.InstallErrorMsgEvent += SetupModel_InstallErrorMsgEvent;
            _setupModel.SilentExceptionEvent += ThrowSilentException;

            _progressPageViewModel = new ProgressPageViewModel(_setupModel, mainWnd);

            TaskPageViewModel = new TaskPageViewModel();
            ItemInstallationPageModel = new ItemInstallationPageModel(_setupModel.Installs);

            // Only the first loaded manufacturer brands this window; an empty manufacturer file
            // makes First throw here.
            var d = new ManufacturersData();
            Manufacturer = d.Manufacturers.First();

            // A failed requirement check shows only the requirements page; silent mode hides the
            // window and installs at once; modify mode skips the welcome step; otherwise the
            // wizard opens on Welcome.
            if (!ProgramInstallRequirements.Met())
            {
                InstallRequirementsNotMet();
            }
            else
            {
                if (ProgramArgumentMode.Instance.IsSilent)
                {
                    HideWindow();
                    InstallSoftware();
                }
                else
                {
                    if ((ProgramArgumentMode.Instance.UserIsModifyingTheInstall()))
                    {
                        InstallationSetup();
                    }
                    else
                    {
                        Welcome();
                    }
                }
            }
        }

        /// <summary>
        /// The clone makes manufacturerLogo a separate object from toolbarLogo;
        /// ResourceDictionary.Add throws on a duplicate key, so this can run only once per
        /// application.
        /// </summary>
        public static void AddManufacturerLogoToApplicationResources()
        {
            var logo = ((DrawingGroup)System.Windows.Application.Current.Resources["toolbarLogo"]).Clone();
            System.Windows.Application.Current.Resources.Add("manufacturerLogo", logo);
        }

        public void SetupModel_InstallStepEvent(Object sender, EventArgs e)
        {
            _progressPageViewModel.FakeStep();
        }

        private void HideWindow()
        {
            // With logging enabled the window stays visible even in silent mode.
            if (!ProgramArgumentMode.Instance.IsLogging)
            {
                this._window.Hide();
            }
        }

        public void SetupModel_DiskPromptEvent(Object sender, DiskPromptEventArgs e)
        {
            // Model events can arrive on another thread; the handler re-enters itself through the
            // window's dispatcher because the prompt windows, owned by this window, must be
            // created on its thread.
            if (!this._window.Dispatcher.CheckAccess())
            {
                this._window.Dispatcher.Invoke(new EventHandler<DiskPromptEventArgs>(SetupModel_DiskPromptEvent), new[] { sender, e });
            }
            else
            {
                // A positive disk number asks for a resource disk: the modal prompt repeats until
                // the file named by e.Exec exists. Refresh is needed because FileInfo caches
                // Exists, so without it the loop would never see the file appear.
                if (e.Disk > 0)
                {
                    FileInfo file = new FileInfo(e.Exec);
                    while (!file.Exists)
                    {
                        PromptWindow prompt = new PromptWindow(String.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.CopyProFitResourceDisk), e.Disk));
                        prompt.Owner = this._window;
                        prompt.ShowDialog();
                        file.Refresh();
                    }
                }
                else
                {
                    // A disk number of zero or below means the install directory is changing; the
                    // OK/Cancel answer is not read here.
                    PromptWindow prompt = new PromptWindow(InstallerTranslator.GetString(ProFitInstallerStringKeys.ChangingInstallDirectory));
                    prompt.SetOKCancel();
                    prompt.Owner = this._window;
                    prompt.ShowDialog();
                }
            }
        }

        public void SetupModel_InstallCompleteEvent(Object sender, EventArgs e)
        {
            InstallComplete();
        }

        /// <summary>
        /// InstallErrorMessage and InstallEnabled only forward to the model, so they must be
        /// announced again for bindings to read the new values.
        /// </summary>
        public void SetupModel_InstallErrorMsgEvent(Object sender, EventArgs e)
        {
            OnPropertyChanged("InstallErrorMessage");
            OnPropertyChanged("InstallEnabled");
        }

        void SetupModel_InstallItemCompleteEvent(object sender, InstallItemCompleteEventArgs e)
        {
            if (e.ShowProgress)
            {
                _progressPageViewModel.Step(e.InstallSize);

                // Scrolls the item list on every eighth installed item: InstalledCount 16 scrolls,
                // 17 does not. The null check covers item events that arrive before
                // InstallSoftware has created the page.
                if (InstallationProgress != null && ((SetupModel)sender).Installs.InstalledCount % 8 == 0)
                {
                    InstallationProgress.ScrollInstallItems();
                }
            }
            else
            {
                // Items reported without progress reset the feature weights from their size
                // instead of stepping the bar.
                _progressPageViewModel.ResetFeatureWeights(e.InstallSize);
            }
        }

        /// <summary>
        /// LicenseText is computed from the current locale, so a language change announces it
        /// again.
        /// </summary>
        public void LanguagePage_languageChanged(Object sender, EventArgs e)
        {
            OnPropertyChanged("LicenseText");
        }

        /// <summary>
        /// The cancel flag is set on the model every time. Before InstallSoftware has created the
        /// installation page this returns true; afterwards it also asks the model to cancel and
        /// returns false.
        /// </summary>
        public Boolean CancelInstall()
        {
            _setupModel.InstallCancelled = true;
            if (InstallationProgress != null)
            {
                _setupModel.CancelInstall();
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Each command is created on first read and then reused, so bindings always see the same
        /// instance.
        /// </summary>
        public ICommand FinishCommand => _finishCommand ?? (_finishCommand = new Command(p =>
                 {
                     Finish();
                 }));

        public void Finish()
        {
            this._window.Close();
        }

        #region Setup Stuff

        private void Welcome()
        {
            // The language page starts on the current culture name, and its Local value is copied
            // into the model so later steps use it.
            TaskProgress = new TasksPage(TaskPageViewModel, this, ProgramArgumentMode.Instance.UserIsModifyingTheInstall());

            CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture; //sets default language to user's local
            Language = new LanguagePage(ci.Name);
            _setupModel.Local = ((LanguagePage)Language).GetLocal();

            ((LanguagePage)Language).SelectedLanguageChanged += LanguagePage_languageChanged;

            BillBoard = new LicensePage(this);

            Buttons = new CancelNextButtonPage(this);

            // Only this step creates the overall progress page; silent and modify starts never set
            // OverallPercentComplete.
            OverallPercentComplete = new ProgressPage(_progressPageViewModel);

            TaskPageViewModel.ActivateWelcome();
        }
        #endregion

        #region Install Modified Stuff

        public ICommand InstallationSetupCommand =>
            _installationSetupCommand ?? (_installationSetupCommand = new Command(p =>
            {
                InstallationSetup();
            }));

        public void InstallationSetup()
        {
            // On the normal path the language was already chosen on the welcome step, so the
            // language region is emptied; modify mode skips welcome, so the language page is shown
            // here instead.
            if (!ProgramArgumentMode.Instance.UserIsModifyingTheInstall())
            {
                Language = new EmptyPage();
            }
            else
            {
                CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture; //sets default language to user's local
                Language = new LanguagePage(ci.Name);
                _setupModel.Local = ((LanguagePage)Language).GetLocal();
            }

            TaskProgress = new TasksPage(TaskPageViewModel, this, ProgramArgumentMode.Instance.UserIsModifyingTheInstall());

            BillBoard = new OptionsPage(_setupModel.FeatureViewModel);

            Buttons = new CancelInstallButtonPage(this);


            // Location monitoring starts here and is stopped by InstallSoftware before the install
            // begins.
            _setupModel.StartMonitoringInstallLocation();

            // ActivateSetup also marks the welcome task completed, even on the modify path where
            // welcome was never shown.
            TaskPageViewModel.ActivateSetup();
        }

        public void ToggleShowRequirements()
        {
            // Does nothing unless the options page is currently on the billboard.
            if (BillBoard is OptionsPage)
            {
                (BillBoard as OptionsPage).ShowRequirements = !(BillBoard as OptionsPage).ShowRequirements;
            }
        }
        #endregion

        #region Pattern Stuff

        /// <summary>
        /// The command is given this view model and the property name InstallEnabled, which
        /// SetupModel_InstallErrorMsgEvent announces again whenever the model's error state
        /// changes.
        /// </summary>
        public ICommand InstallSoftwareCommand => _installSoftwareCommand ?? (_installSoftwareCommand = new Command(p =>
        {
            InstallSoftware();
        }, this, "InstallEnabled"));

        public void InstallSoftware()
        {
            // Monitoring stops first so the install location is no longer tracked once installing
            // begins; the model's Install call comes last, after the pages and progress state are
            // ready for its events.
            _setupModel.StopMonitoringInstallLocation();

            ProgramArgumentMode.Instance.InstallActive = true;
            InstallStarted = true;

            Language = new EmptyPage();
            // Setting InstallationProgress is what makes CancelInstall pass later cancels on to
            // the model.
            InstallationProgress = new ItemInstallationsPage(ItemInstallationPageModel);
            BillBoard = new AdvertisementPage();
            Buttons = new CancelButtonPage();

            TaskPageViewModel.ActivateInstall();

            _progressPageViewModel.StepPage();
            _setupModel.Install();
        }

        #endregion

        public Boolean Failed
        {
            get { return _failed; }
            set { this.SetProperty(ref _failed, value, changedProperty: "Failed"); }
        }

        public Boolean Cancelled
        {
            get { return _cancelled; }
            set { this.SetProperty(ref _cancelled, value, changedProperty: "Cancelled"); }
        }

        public Boolean Finished
        {
            get { return _finished; }
            set { this.SetProperty(ref _finished, value, changedProperty: "Finished"); }
        }

        public Boolean FinishedSuccessfully
        {
            get { return _finishedSuccessfully; }
            set { this.SetProperty(ref _finishedSuccessfully, value, changedProperty: "FinishedSuccessfully"); }
        }

        public Boolean UserIsModifyingInstall
        {
            get { return _userIsModifyingInstall; }
            set { this.SetProperty(ref _userIsModifyingInstall, value, changedProperty: "UserIsModifyingInstall"); }
        }

        public Boolean RebootRequired
        {
            get { return _rebootRequired; }
            set { this.SetProperty(ref _rebootRequired, value, changedProperty: "RebootRequired"); }
        }

        public void InstallComplete()
        {
            // ExitCode is set to 0 here even for a failed or cancelled run, and this method does
            // not change it afterwards.
            ProgramArgumentMode.Instance.InstallActive = false;

            //default to installers success
            ProgramArgumentMode.Instance.ExitCode = 0;

            Language = new EmptyPage();

            UserIsModifyingInstall = ProgramArgumentMode.Instance.UserIsModifyingTheInstall();

            // The guard records the outcome flags only once, so a second completion event keeps
            // the first result; the pages, progress and tracking below still run again.
            if (!Finished)
            {
                Finished = true;

                Failed = _setupModel.Failed;
                Cancelled = _setupModel.InstallCancelled;
                // Success means neither failed nor cancelled: a cancelled run that did not fail
                // has Failed false, Cancelled true and FinishedSuccessfully false.
                FinishedSuccessfully = ((!_setupModel.Failed) && (!_setupModel.InstallCancelled));

                RebootRequired = _setupModel.RebootRequired;
            }

            BillBoard = new FinishedPage() { DataContext = this };

            // A failed or cancelled run marks the progress page failed and skips the trust file;
            // only a successful run writes it.
            if (_setupModel.Failed || _setupModel.InstallCancelled)
            {
                _progressPageViewModel.StepPageFailed();
            }
            else
            {
                _progressPageViewModel.StepPage();
                WriteFlashSecurityFile();
            }

            Buttons = new FinishButtonPage(this);

            // Duration is the time of day now minus the recorded start time, for example 14:05:30
            // minus 14:02:10 gives 00:03:20, which is then logged, tracked and stored under
            // InstallTime.
            TimeSpan now  = DateTime.Now.TimeOfDay;
            _log.Info(now.ToString() + " Finishing Up install");

            TimeSpan installLength = now.Subtract(ProgramArgumentMode.Instance.StartTime);
            _log.Info("Install took: " + installLength.ToString());

            // Install Successful is the negated Failed flag, so a cancelled run that did not fail
            // sends True; the failure reason is added only when the model failed.
            var sentValues = new Dictionary<string, string>
            {
                {"Install Successful", (!_setupModel.Failed).ToString(CultureInfo.InvariantCulture)}
            };
            if(_setupModel.Failed)
            {
                sentValues.Add("Install Failed Reason", ProgramArgumentMode.Instance.FailedInstaller);
            }
            sentValues.Add("Install Duration", installLength.ToString());
            sentValues.Add("Install Cached", ProgramArgumentMode.Instance.NeedsCaching.ToString(CultureInfo.InvariantCulture));
            ProgramArgumentMode.Instance.Track(sentValues);


            var reg = new RegistryEntries();
            reg.WriteKey("InstallTime", installLength.ToString());


            // Silent runs press the button named Finish through its UI automation invoke pattern,
            // so the run ends with no user input; interactive runs that need a reboot get a
            // non-modal prompt owned by the main window.
            if (ProgramArgumentMode.Instance.IsSilent)
            {
                UIElement finishButton = this.Buttons.FindName("Finish") as UIElement;
                AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(finishButton);
                IInvokeProvider invoker = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
                invoker.Invoke();
            }
            else if (RebootRequired)
            {
                new PromptWindow(InstallerTranslator.GetString(ProFitInstallerStringKeys.CompletedAndRebooting)) { Owner = System.Windows.Application.Current.MainWindow }.Show();
            }
        }

        /// <summary>
        /// Writes a trust configuration file under the system folder holding a comment line and the
        /// install location. An existing file is left as it is, the directory is created when
        /// missing, and any exception is only logged so completion continues.
        /// </summary>
        private void WriteFlashSecurityFile()
        {
            try
            {
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"Macromed\Flash\FlashPlayerTrust\inspirehelp.cfg");
                _log.Debug(@"Working with file: " + filePath);

                FileInfo file = new FileInfo(filePath);

                if (!file.Exists)
                {
                    DirectoryInfo myDirectory = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"Macromed\Flash\FlashPlayerTrust"));
                    if (!myDirectory.Exists)
                    {
                        myDirectory.Create();
                    }

                    _log.Debug("File Does not exist!");

                    StreamWriter sw = file.CreateText();
                    _log.Debug("File opened");

                    sw.WriteLine("#");
                    sw.WriteLine(_setupModel.InstallLocation);
                    _log.Debug("File written to");

                    sw.Close();
                    _log.Debug("File Closed");
                }
                else
                {
                    _log.Debug("File exists - Not changing.");
                }
            }
            catch (Exception error)
            {
                _log.Error(error.Message);
            }
        }

        /// <summary>
        /// The language page is built only for its constructor's effect and then discarded; any
        /// exception is swallowed so the requirements page is still reached.
        /// </summary>
        private void InstallRequirementsNotMet()
        {
            try
            {
                CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture; //sets default language to user's local
                new LanguagePage(ci.Name);
            }
            catch
            {
            }

            BillBoard = new RequirementsFailedPage();

            Buttons = new FinishButtonPage(this);

            // This is the only non-zero exit code this class sets.
            ProgramArgumentMode.Instance.ExitCode = 13;
        }

        #region Data Accessors

        public Boolean AgreedToLicense
        {
            get { return _agreedToLicense; }
            set { this.SetProperty(ref _agreedToLicense, value, changedProperty: "AgreedToLicense"); }
        }

        public String LicenseText
        {
            get
            {
                // CultureInfo throws for an unknown culture name, so
                // TranslationContext.CurrentLocale must hold a valid one.
                CultureInfo ci = new CultureInfo(TranslationContext.CurrentLocale);
                // SyleVo has its own EULA resource; every other brand uses the generic one,
                // looked up in the current translation locale.
                return Setup.Properties.Resources.ResourceManager.GetString(
                    Manufacturer.Name.Equals("SyleVo") ? "EULA_SyleVo" : "EULA",
                    ci);
            }
        }

        public Boolean ShouldShowCopyright
        {
            get
            {
                if(Manufacturer.Name.Equals("GallaVik"))
                {
                    return false;
                }

                return true;
            }
        }

        public String CopyrightText
        {
            get
            {
                ProFitInstallerStringKeys catId;
                if (Manufacturer.Name.Equals("Telriria"))
                {
                    catId = ProFitInstallerStringKeys.TelririaCopyright;
                }
                else if (Manufacturer.Name.Equals("SyleVo"))
                {
                    catId = ProFitInstallerStringKeys.SyleVoCopyright;
                }
                else
                {
                    // Any brand other than Telriria or SyleVo falls back to the Zenrovio text.
                    catId = ProFitInstallerStringKeys.ZenrovioCopyright;
                }
                // The chosen text is formatted with the current year as its only argument, using
                // the invariant culture.
                var year = DateTime.Now.Year;
                return String.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(catId), year);
            }
        }

        public String Title
        {
            get
            {
                ProFitInstallerStringKeys catId;
                if (Manufacturer.Name.Equals("Telriria"))
                {
                    catId = ProFitInstallerStringKeys.TelririaTitle;
                }
                else if (Manufacturer.Name.Equals("SyleVo"))
                {
                    catId = ProFitInstallerStringKeys.SyleVoTitle;
                }
                else
                {
                    catId = ProFitInstallerStringKeys.ZenrovioTitle;
                }

                // The chosen title is formatted with the market version text and the current year,
                // in that argument order, using the current culture.
                var year = DateTime.Now.Year;
                return String.Format(CultureInfo.CurrentCulture, InstallerTranslator.GetString(catId), ProgramArgumentMode.Instance.MarketVersion.ToString(), year);
            }
        }

        public Boolean InstallEnabled
        {
            get
            {
                // Forwards to the model; SetupModel_InstallErrorMsgEvent announces it again when
                // the model reports a change.
                return _setupModel.InstallEnabled;
            }
        }

        public String InstallErrorMessage
        {
            get
            {
                return _setupModel.InstallErrorMessage;
            }
        }

        public Boolean InstallStarted
        {
            get { return _installStarted; }
            set { this.SetProperty(ref _installStarted, value, changedProperty: "InstallStarted"); }
        }

        #region Pages

        /// <summary>
        /// Each page property backs one region of the window; the step methods replace whole pages
        /// rather than editing them, and SetProperty announces the change so the region shows the
        /// new page.
        /// </summary>
        private TasksPage _taskProgress;
        public TasksPage TaskProgress
        {
            get { return _taskProgress; }
            set { this.SetProperty(ref _taskProgress, value, changedProperty: "TaskProgress"); }
        }

        private ItemInstallationsPage _installationProgress;
        public ItemInstallationsPage InstallationProgress
        {
            get { return _installationProgress; }
            set { this.SetProperty(ref _installationProgress, value, changedProperty: "InstallationProgress"); }
        }

        private Page _language;
        public Page Language
        {
            get { return _language; }
            set { this.SetProperty(ref _language, value, changedProperty: "Language"); }
        }

        private Page _billBoard;
        public Page BillBoard
        {
            get { return _billBoard; }
            set { this.SetProperty(ref _billBoard, value, changedProperty: "BillBoard"); }
        }

        private Page _buttons;
        public Page Buttons
        {
            get { return _buttons; }
            set { this.SetProperty(ref _buttons, value, changedProperty: "Buttons"); }
        }

        private ProgressPage _overallPercentComplete;
        public Page OverallPercentComplete
        {
            get { return _overallPercentComplete; }
            // The setter casts to ProgressPage, so assigning any other kind of Page throws
            // InvalidCastException.
            set { this.SetProperty(ref _overallPercentComplete, (ProgressPage)value, changedProperty: "OverallPercentComplete"); }
        }

        #endregion

        #endregion

        /// <summary>
        /// Moves a model error event onto the window's dispatcher and throws a SilentException
        /// there carrying the model's error code, so the exception is raised on the UI thread.
        /// </summary>
        private void ThrowSilentException(object sender, SilentExceptionEventArgs e)
        {
            ILog log = log4net.LogManager.GetLogger(typeof(SetupViewModel));
            log.Info("SetupViewModel ThrowSilentException");

            if (!this._window.Dispatcher.CheckAccess())
            {
                this._window.Dispatcher.Invoke(new EventHandler<SilentExceptionEventArgs>(ThrowSilentException), this, e);
            }
            else
            {
                throw new SilentException("Silent Exception", e.ErrorCode);
            }
        }
    }

    /// <summary>
    /// Carries a numeric error code; the constructor that wraps an inner exception leaves ErrorCode
    /// at 0.
    /// </summary>
    internal class SilentException : ApplicationException
    {
        public SilentException(String s, int errorCode)
            : base(s)
        {
            this.ErrorCode = errorCode;
        }

        public SilentException(String s, Exception innerException)
            : base(s, innerException)
        {
        }

        public int ErrorCode
        {
            get;
            private set;
        }
    }
}
