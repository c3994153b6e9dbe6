/*
 * Backs a dialog for choosing programmers. It fills Programmers either from the manager's known
 * programmers or by a cancellable streamed discovery, and it keeps at most one BLE programmer
 * selected. On OK it writes each available programmer's selection back to IProgrammerManager. Both
 * OK and Cancel end by raising CancelCommandExecuted. IsSearchingProgrammers is the shared busy
 * flag: it stays true for every load, disables the OK and Refresh commands, and is mirrored into
 * the collection view model. One CancellationTokenSource serves all searches; Cancel triggers it
 * during a search, and Dispose triggers it as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Framework.MVVM;


namespace ProFit.Application.GlobalViews.ProgrammerSelection
{
    /// <summary>
    /// ViewModel for ProgrammerSelectionViewModel
    /// </summary>
    public class ProgrammerSelectionViewModel : PropertyChangedViewModel, IDisposable
    {
        private static readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ProgrammerSelectionViewModel));

        private readonly IProgrammerManager _programmerManager;
        /// <summary>
        /// Once cancelled it stays cancelled, so a refresh started on this instance afterwards
        /// receives an already cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private string _findProgrammerErrorText;
        private bool _isSearchingProgrammers;
        private DelegateCommand _refreshProgrammersCommand;
        private DelegateCommand _oKCommand;
        private ICommand _cancelCommand;

        #region Constructor and Dispose
        /// <summary>
        /// Constructs the instance of the viewmodel.
        /// </summary>
        /// <param name="programmerManager">interface to programmer management</param>
        public ProgrammerSelectionViewModel(IProgrammerManager programmerManager)
        {
            Programmers = new ProgrammerCollectionViewModel();

            _programmerManager = programmerManager.ThrowIfNull(nameof(programmerManager));

            CancelCommand = new DelegateCommand(obj => Cancel());
            // OK first stores the selection and then reuses CancelCommand, so it also raises
            // CancelCommandExecuted. The search cancellation in Cancel is not meant to be reached
            // from here, since OK is disabled while searching.
            OKCommand = new DelegateCommand(obj =>
            {
                UpdateDetectedProgrammerConfigData();
                CancelCommand.Execute(null);
            }, obj => IsUserManagementEnabled && !IsSearchingProgrammers);
            // The execute delegate is async void, so the command returns at the first await. The
            // busy flag in CanExecute is what keeps a second refresh from being started during
            // one.
            RefreshProgrammersCommand = new DelegateCommand(ExecuteRefreshProgrammersAsync,
                obj => IsUserManagementEnabled && !IsSearchingProgrammers);
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        public void Dispose()
        {
            // Cancelling before disposing signals a discovery that is still running to stop.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        #endregion

        #region View Properties
        /// <summary>
        /// True when programmer is selected.
        /// </summary>
        public bool HasSelected => Programmers.Programmers.Any(p => p.IsSelected);

        /// <summary>
        /// Error text for FindProgrammers.
        /// </summary>
        public string FindProgrammerErrorText
        {
            get => _findProgrammerErrorText;
            private set => SetProperty(ref _findProgrammerErrorText, value);
        }

        /// <summary>
        /// True when programmer management is enabled, false otherwise.
        /// </summary>
        public bool IsUserManagementEnabled => _programmerManager.IsUserManagementEnabled;

        /// <summary>
        /// True when still search for programmers, false otherwise.
        /// </summary>
        public bool IsSearchingProgrammers
        {
            get => _isSearchingProgrammers;
            set
            {
                // The collection's flag is set on every assignment. The commands are only
                // re-evaluated when SetProperty reports a change.
                Programmers.IsSearchingProgrammers = value;

                if (SetProperty(ref _isSearchingProgrammers, value))
                {
                    OKCommand.FireCanExecuteChanged();
                    RefreshProgrammersCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Wrapped collection of programmers 
        /// </summary>
        public ProgrammerCollectionViewModel Programmers { get; }

        /// <summary>
        /// Command to refresh programmers
        /// </summary>
        public DelegateCommand RefreshProgrammersCommand
        {
            get => _refreshProgrammersCommand;
            set => SetProperty(ref _refreshProgrammersCommand, value);
        }

        /// <summary>
        /// Command to confirm the programmer selection
        /// </summary>
        public DelegateCommand OKCommand
        {
            get => _oKCommand;
            set => SetProperty(ref _oKCommand, value);
        }

        /// <summary>
        /// Command to cancel.
        /// </summary>
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            private set => SetProperty(ref _cancelCommand, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Cancels the ViewModel by raising the event CancelCommandExecuted
        /// </summary>
        public void Cancel()
        {
            // The shared source is only cancelled when a search is running. After a plain cancel
            // with no search, it stays usable for later refreshes.
            if (_isSearchingProgrammers)
            {
                _cancellationTokenSource.Cancel();
            }

            FireCancelCommandExecuted();
        }

        /// <summary>
        /// Raised when the view model has been cancelled.
        /// </summary>
        public event EventHandler CancelCommandExecuted;
        #endregion

        #region Private Methods

        private void UpdateDetectedProgrammerConfigData()
        {
            // Only programmers marked AvailableForUse are sent, each mapped to its selection
            // state. Dictionary.Add throws ArgumentException if two of them share the same
            // ProgrammerInfo.
            var availableProgrammers = new Dictionary<IProgrammerInformation, bool>();

            foreach (var detectedProgrammerViewModel in Programmers.Programmers
                         .Where(prog => prog.AvailableForUse))
            {
                availableProgrammers.Add(detectedProgrammerViewModel.ProgrammerInfo,
                    detectedProgrammerViewModel.IsSelected);
            }

            _programmerManager.UpdateProgrammerCollection(availableProgrammers);
        }

        private string CanGetAvailableProgrammers()
        {
            // Only the exact value "No" disables the search, and a missing key yields null, which
            // lets it proceed. An empty result means nothing blocks the search; any other result
            // becomes FindProgrammerErrorText.
            if (ConfigurationManager.AppSettings["EnableCommunications"] == "No")
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.EnableCommunicationDisabled);
            }
            
            // There are no validation reasons to stop searching for programmers right now
            return string.Empty;
        }

        /// <summary>
        /// Invoked when a new programmer has been discovered and the event has occurred
        /// </summary>
        /// <param name="programmerInformation">the programmer that has been discoverd</param>
        private async Task OnProgrammerDiscoveredAsync(IProgrammerInformation programmerInformation)
        {
            LogDetectedProgrammer(programmerInformation);

            await AddProgrammerAsync(programmerInformation);
        }

        /// <summary>
        /// Loads the DetectedProgrammerCollectionViewModel with DetectedProgrammerViewModels.
        /// The UI needs to ensure that after this call that automatic antenna detection as well
        /// as programmer management is turned OFF.
        /// Note that  IProgrammerManager.DiscoverProgrammersAsync must have been called before
        /// this method is called.
        /// </summary>
        public async Task InitializeWithProgrammersAsync()
        {
            // When no programmers are known yet, a fresh search is started.
            if (!_programmerManager.KnownProgrammers.Any() && IsUserManagementEnabled)
            {
                // With user management disabled this branch is skipped even when nothing is known.
                // The list is then filled from the known programmers, possibly none, and no
                // discovery runs.
                await RefreshAvailableProgrammersAsync();
            }
            else
            {
                // Otherwise the already known programmers are loaded.
                IsSearchingProgrammers = true;

                // The busy flag disables OK and Refresh while the factory builds each view model.
                // The finally resets it even if one add throws.
                try
                {
                    foreach (var programmer in _programmerManager.KnownProgrammers)
                    {
                        await AddProgrammerAsync(programmer);
                    }
                }
                finally
                {
                    IsSearchingProgrammers = false;
                }
            }
        }

        /// <summary>
        /// Unselect all programmers
        /// </summary>
        public void UnselectAll()
        {
            // This only changes the view models. The manager learns of it when OK runs
            // UpdateDetectedProgrammerConfigData.
            foreach (var programmer in Programmers.Programmers)
            {
                programmer.IsSelected = false;
            }
        }

        /// <summary>
        /// Remove event handlers from detected programmer view models then clear the collection.
        /// </summary>
        /// <remarks>
        /// Also call programmerManager.WaitForShutdownComplete so blank/unknown programmers are
        /// cleared.
        /// </remarks>
        private void ClearProgrammers()
        {
            foreach (var detectedProgrammerViewModel in Programmers.Programmers)
            {
                // Deselection happens while the handler is still attached, so any SelectedChanged
                // it raises still updates HasSelected. Detaching afterwards stops the discarded
                // view models from calling back into this instance.
                detectedProgrammerViewModel.IsSelected = false;
                detectedProgrammerViewModel.SelectedChanged -= Programmer_SelectedChanged;
            }

            // Called synchronously, so Clear runs only after WaitForShutdownComplete has returned.
            _programmerManager.WaitForShutdownComplete();
            Programmers.Clear();
        }

        /// <summary>
        /// Given a programmer environment info structure, this method will create and add
        /// a detected programmer view model.
        /// </summary>
        /// <param name="programmerInformation">programmer information structure</param>
        private async Task AddProgrammerAsync(IProgrammerInformation programmerInformation)
        {
            // Checking SelectedProgrammers restores the selection the manager already holds for
            // this programmer.
            var isSelected = _programmerManager.SelectedProgrammers.Contains(programmerInformation);
            var programmer =
                await DetectedProgrammerViewModelFactory.GetDetectedProgrammerViewModelAsync(programmerInformation,
                    isSelected);

            // The factory may return null. In that case the programmer is skipped and no handler
            // is attached.
            if (programmer != null)
            {
                programmer.SelectedChanged += Programmer_SelectedChanged;
                // HasSelected is computed on each read and raises no notice by itself, so it is
                // announced here and in Programmer_SelectedChanged.
                OnPropertyChanged(nameof(HasSelected));
                Programmers.Add(programmer);
            }
        }

        /// <summary>
        /// Event handler for programmer's selected state changing.
        /// </summary>
        /// <remarks>
        /// UI not allow to perform multi-select operations involving a Bluetooth programmer, the code here ensures only
        /// one Bluetooth programmer can be selected at a time. The MVVM way to accomplish this would have required an
        /// additional command and unnecessary dependency between the IconRadioButton view and a command.
        /// </remarks>
        private void Programmer_SelectedChanged(object sender, EventArgs e)
        {
            DetectedProgrammerViewModel prog = (DetectedProgrammerViewModel)sender;

            // Example: BLE programmer A is selected and the user selects BLE programmer B, so A is
            // found and deselected. If that raises SelectedChanged for A, this handler sees
            // A.IsSelected as false, the condition fails, and no loop forms. Non-BLE programmers
            // never trigger a deselection and are never deselected by one.
            if (prog.IsSelected && prog.ProgrammerType.IsBleProgrammer() &&
                Programmers.Programmers.Any(p => p.IsSelected && p.ProgrammerType.IsBleProgrammer() && p != prog))
            {
                Programmers.Programmers.First(p => p.IsSelected && p.ProgrammerType.IsBleProgrammer() && p != prog)
                    .IsSelected = false;
            }

            OnPropertyChanged(nameof(HasSelected));
        }

        /// <summary>
        /// Refresh available programmers.
        /// Search for attached and available programmers in background, updating maintenance commands on the UI.
        /// </summary>
        private async Task RefreshAvailableProgrammersAsync()
        {
            _log.Info("RefreshAvailableProgrammersAsync method was called");

            // The outer finally always clears the busy flag and logs completion, whatever the
            // inner block does.
            try
            {
                _log.Info("Starting refresh of detected programmers.");
                IsSearchingProgrammers = true;

                // Clearing first means the list only holds programmers found by this run.
                ClearProgrammers();

                try
                {
                    string canGetAvailableProgrammers = CanGetAvailableProgrammers();

                    if (string.IsNullOrEmpty(canGetAvailableProgrammers))
                    {
                        FindProgrammerErrorText = string.Empty;

                        // Results stream in one at a time, so each programmer is added as soon as
                        // it is found. The busy flag stays true until the stream ends or is
                        // cancelled.
                        var programmerDiscovery = _programmerManager.ProgrammerDiscovery;

                        // Start looking for programmers in the background
                        await foreach (var programmerInfo in programmerDiscovery.DiscoverProgrammersAsync(_cancellationTokenSource.Token))
                        {
                            var activeProgrammer = _programmerManager.GetActiveProgrammer(programmerInfo);

                            // Discontinued physical programmers are logged and left out of the
                            // list.
                            if (programmerInfo is IPhysicalProgrammerInformation {IsDiscontinued: true})
                            {
                                _log.Info(programmerInfo.ProgrammerType + " is discontinued.");
                                continue;
                            }

                            // When the manager already has a started programmer for this result,
                            // its ProgrammerInformation is used instead of the discovered one.
                            // AddProgrammerAsync then looks that object up in SelectedProgrammers.
                            await OnProgrammerDiscoveredAsync(activeProgrammer != null && activeProgrammer.IsStarted
                                ? activeProgrammer.ProgrammerInformation
                                : programmerInfo);
                        }
                    }
                    else
                    {
                        FindProgrammerErrorText = canGetAvailableProgrammers;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Do no-op in the operation was cancelled as this can only happen when the ViewModel
                    // is being closed. No need to log either since it's a normal situation.
                }
                catch (Exception exception)
                {
                    // Any other failure is logged and ends the search, and programmers already
                    // added stay in the list.
                    BasicLogManager.GetLogger(typeof(ProgrammerSelectionViewModel))
                        .Error(nameof(RefreshAvailableProgrammersAsync), exception);
                }
            }
            finally
            {
                IsSearchingProgrammers = false;
                _log.Info("Completing refresh of detected programmers.");
            }
        }

        /// <summary>
        /// Command to refresh the programmers.
        /// </summary>
        /// <param name="parameter">Command parameter</param>
        private async void ExecuteRefreshProgrammersAsync(object parameter)
        {
            BasicLogManager.GetLogger(typeof(ProgrammerSelectionViewModel)).Info("REFRESH has been selected for programmer search.");
            // Failures inside the refresh are caught in its own try blocks, because this async
            // void method has no Task to pass them to a caller.
            await RefreshAvailableProgrammersAsync();
        }

        /// <summary>
        /// Logs a message when a programmer is detected containing information about the programmer.
        /// </summary>
        /// <param name="programmerInfo">The information about the detected programmer.</param>
        private void LogDetectedProgrammer(IProgrammerInformation programmerInfo)
        {
            // The catch-all keeps a failing read of DisplayName or SerializedProgrammer from
            // aborting the discovery loop that calls this.
            try
            {
                _log.Info(string.Format(CultureInfo.InvariantCulture, "Programmer Detected - {0}: {1};",
                    programmerInfo.DisplayName, programmerInfo.SerializedProgrammer));
            }
            catch
            {
                _log.Info("Error logging detected programmer.");
            }
        }
        #endregion

        #region Helper
        private void FireCancelCommandExecuted()
        {
            // With no subscribers the event is simply not raised.
            CancelCommandExecuted?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
