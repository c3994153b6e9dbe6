/*
 * Runs the installer's main window: on load it sizes itself, records hardware acceleration, makes
 * the user deal with conflicting running programs, and sends machine and version statistics to
 * tracking through ProgramArgumentMode.Instance, the shared state most methods here read or write.
 * Cancelling, from the Cancel command or while closing, goes through one Yes/No prompt that asks
 * the view model to stop the install and sets the exit code. The closing handlers then either
 * block the close or let it through, turning a non-zero exit code into a SilentException. The file
 * also defines the routed commands, a scaling value converter and a property-change base class.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using Microsoft.Win32;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.ViewModel;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

namespace ProFit.Setup
{
    #region Commands

    // define the commands.
    public static class AppCommand
    {
        /// <summary>
        /// Static routed commands, so every element bound to AppCommand.cancel or AppCommand.finish
        /// shares the same instance.
        /// </summary>
        public static RoutedUICommand cancel = new RoutedUICommand("Cancel", "Cancel", typeof(AppCommand));
        public static RoutedUICommand finish = new RoutedUICommand("Finish", "Finish", typeof(AppCommand));

        public static string Version
        {
            get
            {
                // Read again on every get, so a binding always sees the current MarketVersion.
                return ProgramArgumentMode.Instance.MarketVersion.ToString();
            }
            set { }
        }
        public static string VersionShort
        {
            get
            {
                return ProgramArgumentMode.Instance.MarketVersion.ToString(2);
            }
            set { }
        }
    }

    #endregion

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        readonly ILog _log = LogManager.GetLogger(typeof(MainWindow));
        readonly SetupViewModel _setupViewModel;
        /// <summary>
        /// Starts true so a plain click on a draggable area moves the window.
        /// </summary>
        bool _dragging = true;
        /// <summary>
        /// Set by NoahRunningPrompt and read later in MainWindow_Loaded, so that call must run
        /// before the media player check.
        /// </summary>
        int majorVersion;
        /// <summary>
        /// While false, OnClosing always asks for cancel confirmation before deciding whether to
        /// close.
        /// </summary>
        bool iodRunning;

        public MainWindow()
        {
            InitializeComponent();

            //the setupviewmodel needs some graphic's commands
            TaskbarItemInfo = new TaskbarItemInfo();

            // Created only after TaskbarItemInfo exists, because the view model is handed this
            // window and uses its graphic commands.
            _setupViewModel = new SetupViewModel(this);

            DataContext = _setupViewModel;

            // explode any default skin resources
            ApplicationResourceManager.LoadResources(_setupViewModel.Manufacturer.Skin, true, null);

            // load the resource dictionary so our styles work
            var resDict = System.Windows.Application.LoadComponent(new Uri("ProFit.Setup;component/setup.xaml", UriKind.Relative)) as ResourceDictionary;
            // Merged into the application-wide resources rather than the window's, so other
            // windows such as PromptWindow resolve the same styles.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(resDict);

            SetupViewModel.AddManufacturerLogoToApplicationResources();
                       
            Title = _setupViewModel.Title;
            _log.Debug("Setting Title to: " + Title);
            
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Together with Window_Initialized, this keeps the window on top only until its first
            // render, so it appears in front and then behaves like a normal window.
            Topmost = false;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Topmost = true;
        }


        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Caps the height at 664 but leaves 100 pixels of screen: a 768-high screen gives
            // min(664, 668) = 664, a 720-high screen gives 620.
            Height = Math.Min(664d, SystemParameters.PrimaryScreenHeight - 100);

            StringBuilder sb = new StringBuilder();
            sb.Append("Hardware Acceleration Enabled: ");
            // The result goes into shared state and is reported below as Machine: HW-Excel.
            if (HardwareAcceleration.Instance.EnableDisable(this))
            {
                ProgramArgumentMode.Instance.HWExcel = true;
                sb.Append("Yes");
            }
            else
            {
                ProgramArgumentMode.Instance.HWExcel = false;
                sb.Append("No");
            }

            // Both prompts block until the conflicting programs are gone or the user cancels; the
            // Noah check also fills majorVersion for the next step.
            NoahRunningPrompt();
            InspireRunningPrompt();

            // The message gets 11, or 10 when majorVersion is below 6; e.g. a registry version
            // "6.1" gives 11.
            if (ProgramArgumentMode.Instance.MediaPlayerNeeded && ProgramArgumentMode.Instance.IsServer)
            {
                var mMajorVersion=  11;
                if (majorVersion<6)
                {
                    mMajorVersion =  10;
                }
                new PromptWindow(string.Format(CultureInfo.CurrentCulture, Translation.InstallerTranslator.GetString(ProFitInstallerStringKeys.Proprietary_144086), mMajorVersion)) { Owner = this }.ShowDialog();
                // Close does not return from this method, so the statistics below are still
                // gathered and tracked.
                Close();
            }

            Dictionary<string, string> stats = new Dictionary<string, string>()
            {
                { "Machine: CPU", ProgramArgumentMode.Instance.GetCPUInfo },
                { "Machine: RAM", ProgramArgumentMode.Instance.GetRAMInfo },
                { "Machine: HW-Excel", ProgramArgumentMode.Instance.HWExcel.ToString(CultureInfo.InvariantCulture) },
                { "Machine: Operating System", ProgramArgumentMode.Instance.OSVersion.ToString(CultureInfo.InvariantCulture) },
                { "Machine: OS SP", ProgramArgumentMode.Instance.ServicePackNumber.ToString(CultureInfo.InvariantCulture) },
                { "Installer: Version", ProgramArgumentMode.Instance.CurrentVersion.ToString() }
            };
            // A setup directory under the common application data folder is counted as an updater
            // launch; any other location counts as Default.
            if (ProgramArgumentMode.Instance.SetupDirectory.Contains(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)))
            {
                stats.Add("InspireInstall Source", "Updater");
            }
            else
            {
                stats.Add("InspireInstall Source", "Default");
            }

            var prevVersion = ProgramArgumentMode.Instance.PreviousVersion;
            string previousVersion = string.Empty;
            // A missing previous version is reported as an empty string rather than skipped.
            if (prevVersion != null)
                previousVersion = prevVersion.ToString();

            stats.Add("Installer: Previous Version", previousVersion);
            // Tracking must be started before Track sends the collected statistics.
            ProgramArgumentMode.Instance.StartTracking();
            
            ProgramArgumentMode.Instance.Track(stats);
            Topmost = false;
        }

        private static void KillProcess(string process)
        {
            // Kills every process with that name, not just the first match.
            Process[] iod = Process.GetProcessesByName(process);
            foreach (Process i in iod)
            {
                i.Kill();
                // Waits up to 60 seconds per process before moving on, so a stubborn process
                // cannot hold the installer forever.
                i.WaitForExit(60000);
            }
        }
        private static void KillProcess(string[] _processes)
        {
            foreach (string p in _processes)
            {
                KillProcess(p);
            }
        }
        private static bool IsRunning(string process)
        {
            bool retVal = false;
            // Matches by process name without the .exe extension; any match counts as running.
            if (Process.GetProcessesByName(process).Length > 0)
            {
                retVal = true;
            }
            return retVal;            
        }
        private bool IsRunning(string[] _processes)
        {
            bool retVal = false;

            foreach (string p in _processes)
            {
                // The || short-circuits, so after the first running name the remaining names are
                // not queried.
                retVal = retVal || IsRunning(p);
            }
            return retVal;
        }
        
        private void NoahRunningPrompt()
        {  
            try
            {
                // Takes only the first character of CurrentVersion as the major version, e.g.
                // "6.1" gives 6.
                var sVersion = (string)(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion").GetValue("CurrentVersion"));
                majorVersion = Convert.ToInt16(sVersion.Substring(0,1), CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any failure, such as a missing key or value, falls back to 6, which keeps the
                // Noah check active.
                majorVersion = 6;
            }
            
            // Repeats while a process named Noah is running; the answer only decides whether Close
            // is requested, and nothing here ends Noah itself.
            while (IsRunning("Noah") && majorVersion > 5)
            {
                PromptWindow pw = new PromptWindow(String.Format(CultureInfo.CurrentCulture, Translation.InstallerTranslator.GetString(ProFitInstallerStringKeys.Proprietary_141389), Environment.NewLine));
                pw.SetOKCancel();
                pw.Owner = this;
                pw.ShowDialog();
                if (pw.getAnswer() == false)
                {
                    Close();
                }
            }
        }
        private void InspireRunningPrompt()
        {
            // The tray updater is ended without asking the user.
            var lStopUpdater = new string[] { "ProFitUpdater.SystemTray" };
            if (IsRunning(lStopUpdater))
            {
                KillProcess(lStopUpdater);
            }

            var l3Processes = new string[] { "ProFit.Host.Standalone", "ProFit.Host.Noah4Host", "ProFit.Host.PatientBase" };
            // Keeps prompting until none of the three host processes is running.
            while(IsRunning(l3Processes))
            {
                PromptWindow pw = new PromptWindow(String.Format(CultureInfo.CurrentCulture, Translation.InstallerTranslator.GetString(ProFitInstallerStringKeys.Proprietary_141390), Environment.NewLine));
                pw.SetOKCancel();
                pw.Owner = this;
                pw.ShowDialog();
                if (pw.getAnswer() == false)
                {
                    Close();
                }
                else
                {
                    // OK kills all three hosts; the loop then re-checks in case any survived.
                    KillProcess(l3Processes);
                }
            }
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // Only exit code -10 gets special handling here; other codes close with no prompt.
                if (ProgramArgumentMode.Instance.ExitCode == -10)
                {
                    bool bAccepted = true;
                    if (!iodRunning)
                    {
                        // Because iodRunning is never set in this class, the confirmation prompt
                        // is shown here.
                        bAccepted = CancelAccepted();
                    }
                    if (bAccepted)
                    {
                        // Even after a confirmed cancel, the window stays open while an install
                        // step is active.
                        if (ProgramArgumentMode.Instance.InstallActive)
                        {
                            e.Cancel = true;
                        }
                        else
                        {
                            e.Cancel = false;
                            // Calls the base method only on this path, after clearing Cancel.
                            base.OnClosing(e);
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }                
            }
            catch (Exception ex)
            {
                // Any failure during closing is rethrown wrapped, with the original as the inner
                // exception.
                throw new SilentException("Silent Exception", ex);
            }                 
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // FindName returns null when no element named Cancel exists, so the confirmation is
            // only asked when that button is present.
            var bCancel = FindName("Cancel");
            if ((bCancel != null) && !CancelAccepted())
            {
                e.Cancel = true;
            }
            if (!e.Cancel)
            {
                var exitCode = ProgramArgumentMode.Instance.ExitCode;
                // A close that goes through with a non-zero exit code raises SilentException
                // carrying that code.
                if (exitCode != 0)
                {
                    throw new SilentException("Silent Exception", exitCode);
                }
            }
        }

        #region cancel button stuff

        private void CancelCommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cancel is always available, whatever step the install is at.
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CancelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both Cancel buttons are disabled only after the user confirms, so a second cancel
            // cannot start.
            if (CancelAccepted())
            {
                var btn = FindName("Cancel");
                DisableButton(btn);
                // The view model keeps its own button area, whose Cancel element is disabled as
                // well.
                btn = _setupViewModel.Buttons.FindName("Cancel");
                DisableButton(btn);
            }
            e.Handled = true;
        }       

        /// <summary>
        /// User wants to cancel, check to see if they meant it
        /// </summary>
        bool CancelAccepted()
        {
            var pw = new PromptWindow(Translation.InstallerTranslator.GetString(ProFitInstallerStringKeys.Proprietary_141392));
            pw.SetYesNo();
            pw.Owner = this;
            pw.ShowDialog();
                        
            var bStatus = pw.getAnswer();
            // The exit code and close happen only when the user says Yes and the view model
            // reports the install was cancelled.
            if (bStatus && _setupViewModel.CancelInstall())
            {
                // 1602 is the code Windows Installer uses for a user cancel; setting it before
                // Close lets the closing handlers see it.
                ProgramArgumentMode.Instance.ExitCode = 1602;
                Close();
            }
            // Returns the user's answer even when CancelInstall returned false.
            return bStatus;
        }
        void DisableButton(object o)
        {
            // Null or non-UIElement results from FindName are ignored.
            var btn = o as UIElement;
            if (btn != null)
            {
                btn.IsEnabled = false;
            }
        }
        #endregion

        #region finish button stuff

        private void FinishCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            _setupViewModel.Finish();
        }

        #endregion

        #region drag, no drag

        private void Drag(object sender, MouseButtonEventArgs e)
        {
            // When IgnoreDrag ran for this click, DragMove is skipped once; the flag is then reset
            // so the next click drags again.
            if (_dragging)
            {
                DragMove();
            }

            _dragging = true;
        }

        private void IgnoreDrag(object sender, MouseButtonEventArgs e)
        {
            // Clearing the flag lets controls inside a draggable area take clicks without moving
            // the window.
            _dragging = false;
        }
        #endregion
    }


    /// <summary>
    /// generic conversion.
    /// </summary>
    public class MultiplyConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// the multiplication factor
        /// </summary>
        public double Factor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double or the cast throws; e.g. Factor 0.5 turns 200 into
            // 100.
            return (double)value * this.Factor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Inverse of Convert: with Factor 0.5, 100 goes back to 200.
            return (double)value / this.Factor;
        }
    }    

    /// <summary>
    /// a host for calling Property Changed
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// the event that is fired when a property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the given property to the new value and fires the property changed event
        /// if the property is actually changed
        /// </summary>
        protected bool SetProperty<T>(ref T stored, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string changedProperty = null)
        {
            // Uses object.Equals, so a value equal to the stored one returns false and raises no
            // event.
            if (Equals(stored, newValue))
            {
                return false;
            }

            stored = newValue;
            // CallerMemberName fills changedProperty with the calling property's name when none is
            // passed.
            OnPropertyChanged(changedProperty);
            return true;
        }


        /// <summary>
        /// Raises the property changed event for the given property
        /// </summary>
        /// <param name="propertyName">the name of the property that was changed</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Checks for subscribers because raising an event with none attached would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
