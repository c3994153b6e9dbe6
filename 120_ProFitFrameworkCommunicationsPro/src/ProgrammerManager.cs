/*
 * Keeps track of which programmer devices are allowed, known, selected, running and current, and
 * starts and shuts them down. The allowed types come from app settings, and saved programmers are
 * restored from machine configuration. Known programmers, their selection and their running
 * instances live in one ProgrammerCollectionsManager, and every method here reads or changes that
 * shared state. Initialize must run before most other calls: it creates the null programmer and
 * makes it current, and later code falls back to it whenever the current device goes away.
 * Shutdowns are begun at once but tracked in a pending list, so a later call can wait for them to
 * finish.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.Discovery;
using ProFit.Framework.Communications.ProgrammerManagement.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

namespace ProFit.Framework.Communications.ProgrammerManagement
{
    /// <summary>
    /// Passes itself into discovery and into both factories as a collaborator. It raises
    /// ProgrammerCollectionChanged after almost every change to the collections, so listeners can
    /// see several events for one public call.
    /// </summary>
    public class ProgrammerManager : IProgrammerManager, IDisposable, IProgrammerStatusUpdater, IProgrammerRuntimeConfigurationProvider
    {
        /// <summary>
        /// Raised with a null sender, so handlers must read CurrentProgrammer from the manager
        /// rather than from the sender.
        /// </summary>
        public event EventHandler? CurrentProgrammerChanged;
        public event EventHandler? ProgrammerCollectionChanged;
        /// <summary>
        /// Starts true and becomes false only when the ZenvaTec runtime configuration runs in
        /// remote mode, which locks the device selection.
        /// </summary>
        public bool IsUserManagementEnabled { get; private set; } = true;

        /// <summary>
        /// The full candidate list, in order. GetAllowedProgrammerTypes keeps this order, and the
        /// test constructor uses the list as it is when no allowed types are given.
        /// </summary>
        private static readonly IList<ProgrammerType> _knownProgrammerTypes = new List<ProgrammerType>()
        {
            ProgrammerType.Speedport,
            ProgrammerType.Bluegiga,
            ProgrammerType.NoahlinkWireless,
            ProgrammerType.NoahlinkWireless2,
            ProgrammerType.HiPro,
            ProgrammerType.NoahlinkWired,
            ProgrammerType.ZenvaTec,
            ProgrammerType.WindowsBluetooth
        };

        /// <summary>
        /// Manufacturers that may use the ZenvaTec type without the EnableA1PForAllMfg setting.
        /// </summary>
        private static readonly IList<Manufacturer> _manufacturersAllowingZenvaTec = new List<Manufacturer>()
        {
            Manufacturer.Telriria,
            Manufacturer.Zenrovio
        };

        private readonly IList<ProgrammerType> _allowedProgrammerTypes;
        private readonly ProFit.Framework.Configuration.IMachineConfigurationData _machineConfigurationData;
        private readonly IProgrammerInformationFactory _programmerInformationFactory;
        private readonly IActiveProgrammerFactory _activeProgrammerFactory;
        /// <summary>
        /// Programmers whose shutdown has begun but has not been waited for. ShutdownProgrammers
        /// adds to it, and both WaitForShutdownComplete and waited shutdowns remove from it.
        /// </summary>
        private readonly List<IActiveProgrammerWithShutdown> _programmersToCompleteShutdown = new();

        private ProgrammerCollectionsManager _programmerCollectionsManager;
        private Func<ICommunicationsUI> _getCommunicationsUi;
        /// <summary>
        /// Cached result of IsInitialized. Once it is true it is never reset.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Created in Initialize. Members that dereference it with ! assume Initialize has already
        /// run.
        /// </summary>
        private IActiveProgrammer? _nullProgrammer;
        /// <summary>
        /// Created lazily by SelectRemoteFittingProgrammer. After RemoveRemoteFittingProgrammer it
        /// is reset to null on a background task.
        /// </summary>
        private IActiveProgrammer? _remoteFittingProgrammer;
        private bool _disposing;
        /// <summary>
        /// Only the ZenvaTec entry is ever written, so every other type gets null from
        /// GetProgrammerRuntimeConfiguration.
        /// </summary>
        private ConcurrentDictionary<ProgrammerType, IProgrammerRuntimeConfiguration> _runtimeConfigurations = new();
        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ProgrammerManager));

        public ProgrammerManager(ICommunicationsServiceProviderFactory serviceProviderFactory,
                                 IPatientDataProvider patientDataProvider,
                                 Func<ICloudRemoteSessionConnectionManager> getCloudRemoteSessionConnectionManager,
                                 IBeginInvoke beginInvoke)
        {
            // The production constructor checks the injected dependencies, reads the machine
            // configuration singleton and works out the allowed types from app settings before it
            // builds any collaborator.
            getCloudRemoteSessionConnectionManager.ThrowIfNull(nameof(getCloudRemoteSessionConnectionManager));
            serviceProviderFactory.ThrowIfNull(nameof(serviceProviderFactory));
            patientDataProvider.ThrowIfNull(nameof(patientDataProvider));
            beginInvoke.ThrowIfNull(nameof(beginInvoke));

            _machineConfigurationData = MachineConfigurationData.Instance;
            _allowedProgrammerTypes = GetAllowedProgrammerTypes();

            // Discovery gets the connected programmers through a lambda. It reads the collections
            // manager each time it runs, so later changes to the collections are visible to it.
            ProgrammerDiscovery = new ProgrammerDiscovery(_allowedProgrammerTypes, () => ConnectedProgrammers, null, this);
            _programmerCollectionsManager = new ProgrammerCollectionsManager();
            _programmerInformationFactory = new ProgrammerInformationFactory(ProgrammerDiscovery, this);
            _activeProgrammerFactory = new ActiveProgrammerFactory(serviceProviderFactory,
                                                                   beginInvoke,
                                                                   patientDataProvider,
                                                                   _allowedProgrammerTypes,
                                                                   this,
                                                                   getCloudRemoteSessionConnectionManager);

            _log.Info("_programmerCollectionsManager.Programmers.Count:  " + _programmerCollectionsManager.Programmers.Count());
        }

        /// <summary>
        /// Filters the known types by app settings. A type X is dropped when ExcludeProgrammerX is
        /// true, and a missing setting counts as false. For example, with no settings on a
        /// manufacturer outside the list, ZenvaTec and WindowsBluetooth are dropped and the other
        /// six types remain.
        /// </summary>
        private static IList<ProgrammerType> GetAllowedProgrammerTypes()
        {
            var ret = new List<ProgrammerType>();
            foreach (var progType in _knownProgrammerTypes)
            {
                bool isExcluded = AppConfigSettings.GetAppSettingBool($"ExcludeProgrammer{progType}") ?? false;
                if (isExcluded)
                {
                    continue;
                }
                // ZenvaTec is offered only to the listed makers, unless EnableA1PForAllMfg
                // opens it to all of them.
                if (progType == ProgrammerType.ZenvaTec
                    && !AppConfigSettings.GetAppSettingBool("EnableA1PForAllMfg").GetValueOrDefault()
                    && !_manufacturersAllowingZenvaTec.Any(mfg => mfg == ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer))
                {
                    continue;
                }

                // WindowsBluetooth is opt-in: it is kept only when
                // EnableWindowsBluetoothProgramming is true. A missing setting leaves it out.
                if (progType == ProgrammerType.WindowsBluetooth)
                {
                    if (!AppConfigSettings.GetAppSettingBool("EnableWindowsBluetoothProgramming").GetValueOrDefault())
                    {
                        continue;
                    }
                    else
                    {
                        ret.Add(progType);
                        continue;
                    }
                }
                ret.Add(progType);
            }
            return ret;
        }

        /// <summary>
        /// Lets each collaborator be injected. Unlike the other constructor it does not filter by
        /// app settings, and it stores machineConfigurationData exactly as given, with no fallback
        /// to the singleton. Callers that go on to Initialize must therefore supply it.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ProgrammerManager(ICommunicationsServiceProviderFactory serviceProviderFactory,
                                 IPatientDataProvider patientDataProvider,
                                 Func<ICloudRemoteSessionConnectionManager> getCloudRemoteSessionConnectionManager,
                                 IBeginInvoke beginInvoke,
                                 IList<ProgrammerType>? allowedProgrammerTypes = null,
                                 IMachineConfigurationData? machineConfigurationData = null,
                                 IProgrammerInformationFactory? programmerInformationFactory = null,
                                 IActiveProgrammerFactory? activeProgrammerFactory = null)
        {
            getCloudRemoteSessionConnectionManager.ThrowIfNull(nameof(getCloudRemoteSessionConnectionManager));
            serviceProviderFactory.ThrowIfNull(nameof(serviceProviderFactory));
            beginInvoke.ThrowIfNull(nameof(beginInvoke));
            patientDataProvider.ThrowIfNull(nameof(patientDataProvider));
            _machineConfigurationData = machineConfigurationData!;
            _allowedProgrammerTypes = allowedProgrammerTypes ?? _knownProgrammerTypes;
            ProgrammerDiscovery = new ProgrammerDiscovery(_allowedProgrammerTypes, () => ConnectedProgrammers, null, this);
            _programmerCollectionsManager = new ProgrammerCollectionsManager();
            _programmerInformationFactory = programmerInformationFactory ?? new ProgrammerInformationFactory(ProgrammerDiscovery, this);
            _activeProgrammerFactory = activeProgrammerFactory ?? new ActiveProgrammerFactory(serviceProviderFactory,
                                                                                              beginInvoke,
                                                                                              patientDataProvider,
                                                                                              _allowedProgrammerTypes,
                                                                                              this,
                                                                                              getCloudRemoteSessionConnectionManager);
            _log.Info("_programmerCollectionsManager.Programmers.Count:  " + _programmerCollectionsManager.Programmers.Count());
        }

        /// <summary>
        /// The order matters here. The UI function is stored first because
        /// StartSingleActiveProgrammer only starts programmers once IsInitialized sees a UI. Next,
        /// the null programmer is made current, so CurrentProgrammer is never null afterwards.
        /// Finally, runtime configurations are built before the saved programmers are loaded,
        /// because remote mode rewrites their selection flags.
        /// </summary>
        public void Initialize(Func<ICommunicationsUI> getCommunicationsUI, bool startSelectedProgrammers = true)
        {
            _getCommunicationsUi = getCommunicationsUI.ThrowIfNull(nameof(getCommunicationsUI));
            var nullProgrammerInfo = NullProgrammerInformation.Instance;
            _nullProgrammer = CreateNewActiveProgrammer(nullProgrammerInfo);
            AddActiveProgrammer(_nullProgrammer);
            StartSingleActiveProgrammer(_nullProgrammer);
            SetCurrentProgrammer(_nullProgrammer.ProgrammerInformation);
            _log.Info("Initialized and set to current programmer - new NullProgrammer Instance");

            // The same list instance is changed in place by both of the following calls, and parts
            // of it are written back to configuration.
            var savedProgrammers = _machineConfigurationData.SavedProgrammers;

            InitializeProgrammerRuntimeConfigurations(savedProgrammers);
            InitializeProgrammersFromSavedData(savedProgrammers, startSelectedProgrammers);
        }

        private void InitializeProgrammerRuntimeConfigurations(List<ISavedProgrammer> savedProgrammers)
        {
            // The UI function may return null. In that case no runtime configuration is created.
            var startupArgs = _getCommunicationsUi()?.CommandLineArguments;
            // Runtime configuration exists only when ZenvaTec is allowed and the UI provides
            // command-line arguments. Otherwise GetProgrammerRuntimeConfiguration returns null for
            // it.
            if (_allowedProgrammerTypes.Contains(ProgrammerType.ZenvaTec) && startupArgs != null)
            {
                ZenvaTecRuntimeConfiguration zenvaTecRuntimeConfig = new(PRINOZO.TeldeLia.ComponentFramework.Data.TeldeLiaDataPath.CommonInstance, startupArgs);
                _runtimeConfigurations[ProgrammerType.ZenvaTec] = zenvaTecRuntimeConfig;
                if (zenvaTecRuntimeConfig.Mode == ZenvaTecMode.Remote)
                {
                    // Remote mode needs a saved ZenvaTec entry. If there is none, one is created
                    // as selected. It is written back to configuration at once only on the first
                    // launch; otherwise it lives only in this in-memory list, which a later write
                    // may persist.
                    var savedProgrammer = savedProgrammers.FirstOrDefault(p => p.ProgrammerType == ProgrammerType.ZenvaTec);
                    if (savedProgrammer == null)
                    {
                        savedProgrammer = new SavedProgrammer(ZenvaTecProgrammerInformation.SerializedData, ProgrammerType.ZenvaTec, isSelected: true);
                        savedProgrammers.Add(savedProgrammer);
                        if (_machineConfigurationData.FirstLaunchOfApplication)
                        {
                            _machineConfigurationData.SavedProgrammers = savedProgrammers;
                        }
                    }
                    // In remote mode the ZenvaTec device becomes the only selected one, and
                    // user management is disabled so the selection cannot be changed.
                    foreach (var savedProg in savedProgrammers)
                    {
                        savedProg.IsSelected = false;
                    }

                    savedProgrammer.IsSelected = true;
                    IsUserManagementEnabled = false;
                }
            }
        }

        /// <summary>
        /// Restores saved programmers one by one. An entry is skipped when its type is not allowed,
        /// when its information fails to deserialize, or when it resolves to null. Discontinued
        /// physical devices are collected for removal, and the rest become known. A selected entry
        /// also becomes active when startSelectedProgrammers is true. In every case it is marked
        /// selected, unless it is a second wireless device.
        /// </summary>
        private void InitializeProgrammersFromSavedData(List<ISavedProgrammer> savedProgrammers, bool startSelectedProgrammers)
        {
            List<ISavedProgrammer> discontinued = new();

            foreach (var savedProgrammer in savedProgrammers)
            {
                // The saved entry holds a raw type value, which is wrapped in ProgrammerType so it
                // can be compared with the allowed list.
                if (!_allowedProgrammerTypes.Contains(new ProgrammerType(savedProgrammer.ProgrammerType)))
                {
                    _log.Info(savedProgrammer.ProgrammerType + " not allowed type.");
                    continue;
                }

                IProgrammerInformation programmerInfo;
                try
                {
                    programmerInfo = _programmerInformationFactory.GetProgrammerInformation(savedProgrammer);
                    _log.Info("Getting information for " + savedProgrammer.ProgrammerType + " programmer.");
                }
                catch (Exception ex)
                {
                    // A failed deserialization is logged as a warning and skipped. The entry stays
                    // in the saved list, so it is tried again on the next start.
                    BasicLogManager.GetLogger(typeof(ActiveProgrammer)).Warn($"Error deserializing {savedProgrammer.ProgrammerType} programmer.", ex);
                    continue;
                }

                if (programmerInfo is null)
                {
                    _log.Info(savedProgrammer.ProgrammerType + " is null, it may no longer have a programmer information class associated with it.");
                    continue;
                }

                // Discontinued devices are neither added nor selected. They are removed from the
                // saved list after the loop, so the collection being iterated is not changed
                // during the loop.
                if (programmerInfo is IPhysicalProgrammerInformation physical && physical.IsDiscontinued)
                {
                    _log.Info(savedProgrammer.ProgrammerType + " is discontinued.");
                    discontinued.Add(savedProgrammer);
                    continue;
                }
                _log.Info("Adding saved " + savedProgrammer.ProgrammerType + " programmer.");
                _programmerCollectionsManager.AddProgrammer(programmerInfo);
                if (savedProgrammer.IsSelected)
                {
                    _log.Info($"Selecting {programmerInfo.ProgrammerType} (savedProgrammer.IsSelected)");
                    // Only one wireless programmer may be active at a time. The check reads
                    // ActiveProgrammers, and this loop adds active programmers only when
                    // startSelectedProgrammers is true. For example, with two selected wireless
                    // entries in that mode, the first becomes active and the second is deselected,
                    // and the change is saved.
                    if (programmerInfo.IsWireless)
                    {
                        if (_programmerCollectionsManager.ActiveProgrammers.Any(p => p.ProgrammerInformation.IsWireless))
                        {
                            _log.Info($"Deselecting {programmerInfo.ProgrammerType} (another wireless programmer is already selected)");
                            savedProgrammer.IsSelected = false;
                            _machineConfigurationData.SavedProgrammers = savedProgrammers;
                            continue;
                        }
                    }

                    if (startSelectedProgrammers)
                    {
                        // Created and registered here but not started. StartSelectedProgrammers at
                        // the end of the method starts it.
                        var selectedProgrammer = CreateNewActiveProgrammer(programmerInfo);
                        AddActiveProgrammer(selectedProgrammer); ;
                    }
                    // The device is marked selected even when startSelectedProgrammers is false,
                    // so a later StartSelectedProgrammers call will pick it up.
                    _programmerCollectionsManager.UpdateSelection(programmerInfo, true);
                }
            }

            if (discontinued.Any())
            {
                // The notice is queued on the current thread's dispatcher rather than shown
                // inline. The removal and save below run before it appears.
                Dispatcher.CurrentDispatcher.BeginInvoke(() =>
                {
                    SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringKeys.DiscontinuedProgrammerDeletedMessageTitle),
                                                   UITranslator.GetString(ProFitStringKeys.DiscontinuedProgrammerDeletedMessageBody),
                                                   MessageBoxButtons.OK,
                                                   CustomMessageBoxIcon.None,
                                                   string.Empty,
                                                   null);
                });
                discontinued.ForEach(p => savedProgrammers.Remove(p));
                _machineConfigurationData.SavedProgrammers = savedProgrammers;
            }

            // When startSelectedProgrammers is false, the selected programmers stay selected but
            // nothing is started until StartSelectedProgrammers is called.
            if(startSelectedProgrammers)
            {
                StartSelectedProgrammers();
            }
            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private IEnumerable<IProgrammerInformation> ConnectedProgrammers
        {
            get => _programmerCollectionsManager.ConnectedProgrammers;
        }

        public IProgrammerDiscovery ProgrammerDiscovery { get; }

        public IEnumerable<IProgrammerInformation> SelectedProgrammers
        {
            get => _programmerCollectionsManager.SelectedProgrammers;
        }

        public IEnumerable<IActiveProgrammer> SelectedAndActiveProgrammers
        {
            get { return _programmerCollectionsManager.SelectedActiveProgrammers; }
        }

        /// <summary>
        /// Hides the null and remote fitting programmers. When _remoteFittingProgrammer is null,
        /// the ?. gives null, !null is null, and null != false is true, so p is kept. Otherwise p
        /// is kept only when Equals returns false. Needs Initialize first, because _nullProgrammer
        /// is dereferenced.
        /// </summary>
        public IEnumerable<IProgrammerInformation> KnownProgrammers
        {
            get => _programmerCollectionsManager.Programmers.Where(p => !_nullProgrammer!.ProgrammerInformation.Equals(p) &&
                                                                        !_remoteFittingProgrammer?.ProgrammerInformation.Equals(p) != false);
        }

        /// <summary>
        /// Null until Initialize. From then on it is only ever set to an active programmer that the
        /// collections manager found.
        /// </summary>
        public IActiveProgrammer? CurrentProgrammer { get; private set; }

        public IEnumerable<IActiveProgrammer> ActiveProgrammers
        {
            get => _programmerCollectionsManager.ActiveProgrammers;
        }

        public IActiveProgrammer? GetActiveProgrammer(IProgrammerInformation programmerInfo)
        {
            return _programmerCollectionsManager.GetActiveProgrammer(programmerInfo);
        }

        /// <summary>
        /// Returns null for any type without a configuration. Only ZenvaTec can have one, and only
        /// when InitializeProgrammerRuntimeConfigurations created it.
        /// </summary>
        public IProgrammerRuntimeConfiguration? GetProgrammerRuntimeConfiguration(ProgrammerType programmerType)
        {
            _ = _runtimeConfigurations.TryGetValue(programmerType, out var configuration);
            return configuration;
        }

        /// <summary>
        /// The dictionary is the full new state: each key is a programmer and each value says
        /// whether it is selected. Example: with A and B active and input {A: true, C: false}, B is
        /// shut down and deselected, then B is removed from the known programmers because it is not
        /// a key. A and C are then added, A is selected and C is deselected, and A is started if
        /// needed. The null and remote fitting programmers are never touched.
        /// </summary>
        public void UpdateProgrammerCollection(IDictionary<IProgrammerInformation, bool> programmers)
        {
            IEnumerable<IProgrammerInformation> selectedProgrammers = programmers.Where(kvp => kvp.Value).Select(kvp => kvp.Key);

            List<IProgrammerInformation> programmersToRemove = new List<IProgrammerInformation>();
            programmersToRemove.AddRange(_programmerCollectionsManager.ActiveProgrammers
                .Where(ap => ((!ap.IsNullProgrammer && !ap.IsZenrovioRemoteFittingProgrammer)) && !selectedProgrammers.Contains(ap.ProgrammerInformation))
                .Select(ap => ap.ProgrammerInformation));
            // Captured before the shutdowns, because the shutdowns remove these programmers from
            // the active collection. The flag later moves the current selection to the null
            // programmer.
            var currProgrammerInUse = programmersToRemove.Contains(CurrentProgrammer?.ProgrammerInformation);

            foreach (IProgrammerInformation programmer in programmersToRemove)
            {
                // Not waited for here. The programmers are only recorded as pending shutdown.
                ShutdownOne(_programmerCollectionsManager.GetActiveProgrammer(programmer));
                _programmerCollectionsManager.UpdateSelection(programmer, false);
            }

            programmersToRemove.Clear();
            // The same null and remote fitting exclusion as KnownProgrammers, applied to
            // programmers whose keys are absent from the input.
            programmersToRemove.AddRange(_programmerCollectionsManager.Programmers.Where(p => ((!_nullProgrammer!.ProgrammerInformation.Equals(p))) && (!_remoteFittingProgrammer?.ProgrammerInformation.Equals(p) != false) && !programmers.Keys.Contains(p)));

            foreach (var programmer in programmersToRemove)
            {
                _programmerCollectionsManager.RemoveProgrammer(programmer);
            }

            foreach (KeyValuePair<IProgrammerInformation, bool> programmer in programmers)
            {
                // Every entry is added and has its selection set, including programmers that were
                // already known.
                _programmerCollectionsManager.AddProgrammer(programmer.Key);
                _programmerCollectionsManager.UpdateSelection(programmer.Key, programmer.Value);
            }

            StartSelectedProgrammers();
            if ( currProgrammerInUse )
            {
                SetCurrentProgrammer(_nullProgrammer!.ProgrammerInformation);
            }

            // Persists the collection's saved form, so the configuration matches the new
            // selection.
            SaveCollection();
            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);

        }

        /// <summary>
        /// Unknown programmers are ignored. If the device is current, the current selection moves
        /// to the null programmer first. The old instance is shut down with a wait before the new
        /// one is created, so the two never run side by side. Requires CurrentProgrammer to be set,
        /// which means Initialize must have run.
        /// </summary>
        public void ReconnectSingleProgrammer(IProgrammerInformation programmerInfo)
        {
            programmerInfo.ThrowIfNull(nameof(programmerInfo));

            if (!_programmerCollectionsManager.Contains(programmerInfo))
            {
                return;
            }

            if (programmerInfo.Equals(CurrentProgrammer!.ProgrammerInformation))
            {
                SetCurrentProgrammer(_nullProgrammer!.ProgrammerInformation);
            }

            ShutdownOne(_programmerCollectionsManager.GetActiveProgrammer(programmerInfo), true);
            IActiveProgrammer activeProgrammer = CreateNewActiveProgrammer(programmerInfo);
            AddActiveProgrammer(activeProgrammer);
            StartSingleActiveProgrammer(activeProgrammer);
        }

        /// <summary>
        /// Makes sure each selected, allowed programmer has a running instance. A missing instance
        /// is created and started. A shut-down instance is rebuilt through
        /// ReconnectSingleProgrammer, and any other instance just has Startup called.
        /// </summary>
        public void StartSelectedProgrammers()
        {
            foreach (IProgrammerInformation programmerInfo in SelectedProgrammers)
            {
                if (!_allowedProgrammerTypes.Contains(programmerInfo.ProgrammerType))
                {
                    continue;
                }

                var activeProgrammer = _programmerCollectionsManager.GetActiveProgrammer(programmerInfo);
                if (activeProgrammer is null)
                {
                    activeProgrammer = CreateNewActiveProgrammer(programmerInfo);
                    AddActiveProgrammer(activeProgrammer);
                }

                // A shut-down instance cannot be restarted, so ReconnectSingleProgrammer replaces
                // it with a new one.
                if (activeProgrammer.IsShutDown)
                {
                    ReconnectSingleProgrammer(programmerInfo);
                }
                else
                {
                    StartSingleActiveProgrammer(activeProgrammer);
                }
            }
            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing until a UI is available. Any exception from Startup is swallowed, so the
        /// caller gets no sign of failure.
        /// </summary>
        public void StartSingleActiveProgrammer(IActiveProgrammer activeprogrammer)
        {
            try
            {
                if (IsInitialized() && activeprogrammer is not null)
                {
                    activeprogrammer.Startup();
                }
            }
            catch { }
        }

        /// <summary>
        /// A null argument falls back to the null programmer. If the information has no active
        /// instance, the call leaves CurrentProgrammer unchanged without any error. The change
        /// event fires only when the instance actually changes.
        /// </summary>
        public void SetCurrentProgrammer(IProgrammerInformation programmerInfo)
        {
            programmerInfo = programmerInfo ?? _nullProgrammer!.ProgrammerInformation;
            var activeProgrammer = _programmerCollectionsManager.GetActiveProgrammer(programmerInfo);
            if (activeProgrammer is null)
            {
                return;
            }

            if (CurrentProgrammer != activeProgrammer)
            {
                CurrentProgrammer = activeProgrammer;
                _log.Info("Current and Active programmer: " + CurrentProgrammer.ProgrammerInformation.DisplayName);

                CurrentProgrammerChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Looks up the remote programmer information. If the lookup gives none while an old remote
        /// wrapper exists, the wrapper's device is cleared. The wrapper is rebuilt only when it is
        /// missing or shut down; otherwise the existing one is reused. Its own
        /// ProgrammerInformation, rather than the looked-up instance, is then made current.
        /// </summary>
        public void SelectRemoteFittingProgrammer()
        {
            var remoteProgrammer = RemoteProgrammerInformation.GetInstance(this);

            if (remoteProgrammer is null && _remoteFittingProgrammer?.ProgrammerInformation is IRemoteProgrammerInformation rem)
            {
                // Clear any existing stale programmer
                rem.UpdateProgrammer(null);
            }

            if (_remoteFittingProgrammer is null || _remoteFittingProgrammer.IsShutDown)
            {
                _remoteFittingProgrammer = CreateNewActiveProgrammer(remoteProgrammer!);
                AddActiveProgrammer(_remoteFittingProgrammer);
                StartSingleActiveProgrammer(_remoteFittingProgrammer);
            }

            _programmerCollectionsManager.UpdateSelection(remoteProgrammer!, true);
            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
            SetCurrentProgrammer(_remoteFittingProgrammer.ProgrammerInformation);
        }

        /// <summary>
        /// Acts only when the current programmer is the remote fitting one. The current selection
        /// moves to the null programmer before shutdown, so nothing keeps using the departing
        /// instance.
        /// </summary>
        public void RemoveRemoteFittingProgrammer()
        {
            if (!CurrentProgrammer!.IsZenrovioRemoteFittingProgrammer)
            {
                return;
            }

            if (CurrentProgrammer.ProgrammerInformation is IRemoteProgrammerInformation rem)
            {
                rem.UpdateProgrammer(null);
            }
            _programmerCollectionsManager.UpdateSelection(RemoteProgrammerInformation.GetInstance(this), false);

            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
            SetCurrentProgrammer(_nullProgrammer!.ProgrammerInformation);
            // This calls BeginShutdown directly instead of going through ShutdownProgrammers. The
            // instance is therefore not removed from the active collection here, and it is not
            // added to the pending-shutdown list.
            _ = Task.Run(() =>
            {
                // don't wait for completion because it can be long compared to
                // the UI refresh
                ((ActiveProgrammer)_remoteFittingProgrammer!).BeginShutdown();
                _remoteFittingProgrammer = null;
        });
        }

        /// <summary>
        /// Wraps a single programmer for ShutdownProgrammers. By default it does not wait for the
        /// shutdown to finish.
        /// </summary>
        public void ShutdownOne(IActiveProgrammer programmer, bool waitForComplete = false)
        {
            _log.Info("Shutting down one (" + programmer.ProgrammerInformation.DisplayName + ") programmer.");
            ShutdownProgrammers(new List<IActiveProgrammer> { programmer }, waitForComplete);
        }

        /// <summary>
        /// Keeps the null programmer, the remote fitting programmer and programmerToKeep, and shuts
        /// down every other active instance with a wait.
        /// </summary>
        public void ShutdownAndRemoveAllButOne(IActiveProgrammer programmerToKeep)
        {
            _log.Info("Shutting down and removing all but one (" + programmerToKeep?.ProgrammerInformation.DisplayName + ") programmer.");
            var programmersToShutdown = _programmerCollectionsManager.ActiveProgrammers
                .Where(ap => !ap.IsZenrovioRemoteFittingProgrammer && !ap.IsNullProgrammer && !ap.ProgrammerInformation.Equals(programmerToKeep?.ProgrammerInformation));
            ShutdownProgrammers(programmersToShutdown, true);
        }

        /// <summary>
        /// First waits for any shutdowns still pending from earlier calls. It then shuts down every
        /// active programmer with a wait and empties all collections.
        /// </summary>
        public void ShutdownAll()
        {
            WaitForShutdownComplete();
            ShutdownProgrammers(_programmerCollectionsManager.ActiveProgrammers, true);
            _programmerCollectionsManager.Clear();
        }

        /// <summary>
        /// A non-null empty sequence returns at once. Programmers unknown to the collection are
        /// filtered out. Discovery is switched off on every instance before any shutdown begins.
        /// Each instance is then recorded as pending, removed from the active collection, and has
        /// its shutdown begun.
        /// </summary>
        public void ShutdownProgrammers(IEnumerable<IActiveProgrammer>? programmers = null, bool waitForComplete = false, bool showWaitDialog = true)
        {
            if ( programmers !=null && !programmers.Any() )
            {
                return;
            }
            
            // ToList takes a snapshot first. The loop below removes programmers from
            // ActiveProgrammers, and ShutdownAll and ShutdownAndRemoveAllButOne both pass views
            // over that same collection.
            List<IActiveProgrammerWithShutdown> activeProgrammers = programmers?.Where(ap => _programmerCollectionsManager.Contains(ap.ProgrammerInformation))
                .Select(ap => ap as IActiveProgrammerWithShutdown)
                .ToList();

            foreach (var ap in activeProgrammers!.Where(x => !x.IsShutDown))
            {
                ap.CommunicationsManager.ShouldProceedWithDiscovery = false;
                _log.Info(ap.ProgrammerInformation.DisplayName + " not proceeding with discovery");
            }

            foreach (var programmer in activeProgrammers)
            {
                BasicLogManager
                    .GetLogger(GetType())
                    .Info($"Shutting down programmer ({programmer!.ProgrammerInformation.DisplayName}), IsStarted={programmer.IsStarted}");
                _programmersToCompleteShutdown.Add(programmer);
                _programmerCollectionsManager.RemoveActiveProgrammer(programmer.ProgrammerInformation);
                programmer!.BeginShutdown();
                ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
            }

            // When waiting, each programmer is removed from the pending list once its shutdown
            // completes. Otherwise they stay in the list for WaitForShutdownComplete.
            if (waitForComplete)
            {
                foreach (var programmer in activeProgrammers)
                {
                    var e = programmer.WaitForShutdownComplete(true);
                    _programmersToCompleteShutdown.Remove(programmer);
                }
            }
        }

        /// <summary>
        /// Waits for every pending shutdown with false, where the waited path above uses true, and
        /// then empties the list.
        /// </summary>
        public void WaitForShutdownComplete()
        {
            foreach (var ap in _programmersToCompleteShutdown) {
                ap.WaitForShutdownComplete(false);
            }
            _programmersToCompleteShutdown.Clear();
        }

        /// <summary>
        /// The ?. and == true make this return false after Dispose has set the collections manager
        /// to null.
        /// </summary>
        public bool IsLiveFittingActiveForEitherSideOnAnyProgrammer()
        {
            return _programmerCollectionsManager?.ActiveProgrammers.Any(ap => ap.IsConnected && ap.CommunicationsManager.IsLiveFittingActiveForEitherSide()) == true;
        }

        /// <summary>
        /// Each instance receives the UI function itself rather than its result, so it can read the
        /// UI whenever it needs it.
        /// </summary>
        private IActiveProgrammer CreateNewActiveProgrammer(IProgrammerInformation programmerInfo)
        {
            return _activeProgrammerFactory.CreateActiveProgrammer(programmerInfo, _getCommunicationsUi);
        }

        /// <summary>
        /// Registers the information as known and the instance as active, then announces the
        /// change. Callers start the instance separately.
        /// </summary>
        private void AddActiveProgrammer(IActiveProgrammer activeProgrammer)
        {
            _programmerCollectionsManager.AddProgrammer(activeProgrammer.ProgrammerInformation);
            _programmerCollectionsManager.AddActiveProgrammer(activeProgrammer);
            ProgrammerCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void SaveCollection()
        {
            _machineConfigurationData.SavedProgrammers = _programmerCollectionsManager.SavedProgrammers.ToList();
        }

        /// <summary>
        /// Counts as initialized once the UI function returns non-null. Until then,
        /// StartSingleActiveProgrammer skips Startup.
        /// </summary>
        private bool IsInitialized()
        {
            if (!_initialized)
            {
                _initialized = _getCommunicationsUi?.Invoke() is not null;
            }
            return _initialized;
        }

        public event EventHandler<(IProgrammerInformation programmerInformation, ProgrammerConnectionStatus status)>? ProgrammerStatusChanged;
        /// <summary>
        /// Forwards status reports to ProgrammerStatusChanged listeners, with this manager as the
        /// sender.
        /// </summary>
        public void UpdateProgrammerConnectionStatus(IProgrammerInformation programmerInfo, ProgrammerConnectionStatus status)
        {
            ProgrammerStatusChanged?.Invoke(this, (programmerInfo, status));
        }

        /// <summary>
        /// The flag makes repeated calls do nothing. Programmers are shut down and waited for only
        /// when the collection is not empty, and the collections manager is set to null afterwards.
        /// </summary>
        public void Dispose()
        {
            if (!_disposing)
            {
                _disposing = true;
                if (_programmerCollectionsManager.Count > 0)
                {
                    ShutdownAll();
                }
                _programmerCollectionsManager = null;
            }
        }
    }
}
