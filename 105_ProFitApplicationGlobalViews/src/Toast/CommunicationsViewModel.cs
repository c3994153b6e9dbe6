/*
 * Keeps one detected-devices view model per selected, active programmer and tracks which of them
 * belongs to the current programmer. The constructor subscribes to three programmer manager
 * events, and OnShutdown is the only place they are removed. Collection changes rebuild the list
 * through UpdateDDVMs. Status changes are queued through IBeginInvoke, stored in a per-programmer
 * dictionary, start discovery on connect and are pushed to the matching view model and, for the
 * current programmer, to the status view model. Current-programmer changes re-point
 * DetectedDevicesViewModel by matching communications managers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Components;
using Shared.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Toast
{
  public class CommunicationsViewModel : PropertyChangedViewModel
  {
    /// <summary>
    /// Last known connection status per programmer. Absent keys read as Connecting in
    /// GetProgrammerStatus, and UpdateDDVMs drops entries whose programmer is no longer selected.
    /// </summary>
    private readonly Dictionary<IProgrammerInformation, ProgrammerConnectionStatus> _programmerConnectedStatus;
    private DetectedDevicesViewModelBase _activeDetectedDevicesViewModel;
    private readonly IBeginInvoke _beginInvoke;
    /// <summary>
    /// Lock handed to WPF so bindings can read AllDetectedDevicesViewModels while it is changed off
    /// the UI thread.
    /// </summary>
    private readonly object _allDetectedDevicesViewModelsLock = new();

    public CommunicationsViewModel(ICommunicationsUI communicationsUi, ICommunicationsController commController,
      ICommunicationsFittingProxy fittingProxy, IBeginInvoke beginInvoke)
    {
      CommunicationsUI = communicationsUi;
      CommunicationsController = commController;
      // These handlers stay attached until OnShutdown detaches them.
      CommunicationsController.ProgrammerManager.CurrentProgrammerChanged += OnCurrentProgrammerChanged;
      CommunicationsController.ProgrammerManager.ProgrammerCollectionChanged += ProgrammerCollectionChanged;
      CommunicationsController.ProgrammerManager.ProgrammerStatusChanged += ProgrammerManagerProgrammerStatusChanged;
      CommunicationsFittingProxy = fittingProxy;
      _beginInvoke = beginInvoke;

      _programmerConnectedStatus = new Dictionary<IProgrammerInformation, ProgrammerConnectionStatus>();
      AllDetectedDevicesViewModels = new ObservableCollection<DetectedDevicesViewModelBase>();
      BindingOperations.EnableCollectionSynchronization(AllDetectedDevicesViewModels, _allDetectedDevicesViewModelsLock);

      // Must run before the DDVMFromCommMgr lookup below, because that lookup only searches the
      // collection this call fills.
      UpdateDDVMs();

      var commsMgr = GetActiveCommService()?.CommunicationsManager;
      // Stays null when there is no current programmer or no view model shares its communications
      // manager.
      DetectedDevicesViewModel = commsMgr != null ? DDVMFromCommMgr(commsMgr) : null;
      CommunicationsStatusViewModel = new CommunicationsStatusViewModel(this, beginInvoke);
    }

    /// <summary>
    /// The commands are set after construction and remain null until this is called.
    /// </summary>
    public void InitializeCommands(IButtonCommand launchNormalFittingCommand,
      IButtonCommand launchSessionConnectCommand,
      IButtonCommand launchUpdateFirmwareCommand, IButtonCommand launchUpdateTierCommand)
    {
      LaunchNormalFittingCommand = launchNormalFittingCommand;
      LaunchSessionConnectCommand = launchSessionConnectCommand;
      LaunchUpdateFirmwareCommand = launchUpdateFirmwareCommand;
      LaunchUpdateTierCommand = launchUpdateTierCommand;
    }

    #region Properties

    /// <summary>
    /// Returns null when the manager has no current programmer.
    /// </summary>
    public ICommunicationsServiceProvider GetActiveCommService()
    {
      return CommunicationsController.ProgrammerManager.CurrentProgrammer?.CommServices;
    }

    public IButtonCommand LaunchNormalFittingCommand { get; private set; }
    public IButtonCommand LaunchSessionConnectCommand { get; private set; }
    public IButtonCommand LaunchUpdateFirmwareCommand { get; private set; }
    public IButtonCommand LaunchUpdateTierCommand { get; private set; }

    public CommunicationsStatusViewModel CommunicationsStatusViewModel { get; private set; }

    /// <summary>
    /// Linear search by Equals that returns the first match. Null input or no match gives null.
    /// </summary>
    public DetectedDevicesViewModelBase DDVMFromProgrammer(IProgrammerInformation programmer)
    {
      if (programmer is null || AllDetectedDevicesViewModels is null) return null;
      foreach (var ddvm in AllDetectedDevicesViewModels)
      {
        if (ddvm.ProgrammerInformation.Equals(programmer))
        {
          return ddvm;
        }
      }
      return null;
    }

    /// <summary>
    /// Matches by reference on the communications manager, not by programmer identity, and returns
    /// the first view model whose service uses that same manager object.
    /// </summary>
    public DetectedDevicesViewModelBase DDVMFromCommMgr(ICommunicationsManager communicationsManager)
    {
      if (communicationsManager is null || AllDetectedDevicesViewModels is null) return null;
      foreach (var ddvm in AllDetectedDevicesViewModels)
      {
        if (ddvm.CommService.CommunicationsManager == communicationsManager)
        {
          return ddvm;
        }
      }
      return null;
    }

    public ObservableCollection<DetectedDevicesViewModelBase> AllDetectedDevicesViewModels { get; private set; }

    [field: NonSerialized]
    [WeakEvent]
    public event EventHandler DetectedDevicesViewModelChanged;

    public DetectedDevicesViewModelBase DetectedDevicesViewModel
    {
      get => _activeDetectedDevicesViewModel;
      private set
      {
        // SetProperty reports true only for a real change, so the event is not raised when the
        // same view model is assigned again.
        if (SetProperty(ref _activeDetectedDevicesViewModel, value))
        {
          DetectedDevicesViewModelChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Adds supported and unsupported devices but leaves out legacy devices, which are counted
    /// separately below. For example, two view models with 2+1 and 0+3 devices give 6.
    /// </summary>
    public int NumberOfDetectedInstruments =>
      AllDetectedDevicesViewModels.Sum(ddvm => ddvm.DevicesDetected.Count + ddvm.UnsupportedDevicesDetected.Count);

    public int NumberOfDetectedLegacyInstruments => AllDetectedDevicesViewModels.Sum(ddvm => ddvm.LegacyDevicesDetected.Count);

    /// <summary>
    /// Counts programmers with at least one supported device. A view model holding only unsupported
    /// or legacy devices is not counted.
    /// </summary>
    public int VisibleProgrammerCount => AllDetectedDevicesViewModels.Count(ddvm => ddvm.DevicesDetected.Any());

    /// <summary>
    /// True only when the collection holds a view model, so a selection made only of remote-fitting
    /// programmers gives false.
    /// </summary>
    public bool AtLeastOneProgrammerIsSelected => AllDetectedDevicesViewModels.Any();

    public ICommunicationsFittingProxy CommunicationsFittingProxy { get; }

    public ICommunicationsUI CommunicationsUI { get; }

    public ICommunicationsController CommunicationsController { get; }

    /// <summary>
    /// Reconciles state with the selected, active programmers. It drops stale status entries,
    /// removes and disposes view models of deselected programmers, and then adds view models for
    /// newly selected ones.
    /// </summary>
    private void UpdateDDVMs()
    {
      var selectedProgrammers = CommunicationsController.ProgrammerManager.SelectedAndActiveProgrammers;
      // ToList takes a snapshot first so the dictionary is not modified while it is being
      // enumerated.
      var itemsToRemove = _programmerConnectedStatus.Keys.Where(programmer => !selectedProgrammers.Any(p => Equals(p.ProgrammerInformation, programmer))).ToList();
      foreach (var item in itemsToRemove)
      {
        _programmerConnectedStatus.Remove(item);
      }
      
      var itemsToRemove2 = AllDetectedDevicesViewModels.Where(ddvm => !selectedProgrammers.Any(p => Equals(p.ProgrammerInformation, ddvm.ProgrammerInformation))).ToList();
      foreach (var item in itemsToRemove2)
      {
        AllDetectedDevicesViewModels.Remove(item);
        // The handler is detached before Dispose so a disposed view model no longer forwards
        // property changes.
        item.PropertyChanged -= AnyDDVM_PropertyChanged;
        item.Dispose();
      }
      
      foreach (var programmer in selectedProgrammers)
      {
        // Remote-fitting programmers never get a view model. Existing ones are kept, so repeated
        // calls add no duplicates.
        if (!programmer.IsZenrovioRemoteFittingProgrammer && DDVMFromProgrammer(programmer.ProgrammerInformation) is null)
        {
          DetectedDevicesViewModelBase thisDDVM;
          if (programmer.ProgrammerInformation.IsWireless)
          {
            if (programmer.ProgrammerInformation.ProgrammerType == ProgrammerType.ZenvaTec)
            {
              AllDetectedDevicesViewModels.Add(thisDDVM = new ZenvaTecDetectedDevicesViewModel(this, programmer, _beginInvoke));
            }
            else
            {
              AllDetectedDevicesViewModels.Add(thisDDVM = new WirelessDetectedDevicesViewModel(this, programmer, _beginInvoke));
            }
          }
          else
          {
            // Wired view models go to the front. For example, adding wired B to [wireless A] gives
            // [B, A].
            AllDetectedDevicesViewModels.Insert(0, thisDDVM = new WiredDetectedDevicesViewModel(this, programmer, _beginInvoke));
          }
          thisDDVM.PropertyChanged += AnyDDVM_PropertyChanged;
        }
      }
      // Raised once after all adds and removes rather than per item.
      OnPropertyChanged(nameof(AtLeastOneProgrammerIsSelected));
      OnPropertyChanged(nameof(AreAnyInstrumentsDetected));
    }

    private void ProgrammerCollectionChanged(object sender, EventArgs e)
    {
      // Uses InvokeNow, while status changes below are queued with BeginInvoke.
      _beginInvoke.InvokeNow(UpdateDDVMs);
    }

    private void AnyDDVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only this one property from child view models is re-raised. Their other changes are not
      // forwarded.
      if (e.PropertyName == nameof(AreAnyInstrumentsDetected))
      {
        OnPropertyChanged(nameof(AreAnyInstrumentsDetected));
      }
    }

    #endregion

    /// <summary>
    /// Does nothing if the chosen view model is already active. Otherwise it deselects aids in
    /// every other view model and switches programmer. DetectedDevicesViewModel itself is updated
    /// afterwards by the CurrentProgrammerChanged handler, not here.
    /// </summary>
    public void OnUserSelectsHearingAid(DetectedDevicesViewModelBase ddvm)
    {
      // User selected a new HA
      if (!ReferenceEquals(ddvm, DetectedDevicesViewModel))
      {
        // Clear the selection on the rest of the aids
        foreach (var otherDdvm in AllDetectedDevicesViewModels)
        {
          if (!ReferenceEquals(otherDdvm, ddvm))
          {
            foreach (var aid in otherDdvm.DevicesDetected)
            {
              aid.SetIsSelected(false, false);
            }
          }
        }
        StartUsingProgrammerForDDVM(ddvm);
      }
    }

    public void StartUsingProgrammerForDDVM(DetectedDevicesViewModelBase ddvm)
    {
      // A null view model maps to the NullProgrammerInformation singleton, so the manager is never
      // given null.
      CommunicationsController.ProgrammerManager.SetCurrentProgrammer(ddvm?.ProgrammerInformation ?? ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation.NullProgrammerInformation.Instance);
    }

    private void OnCurrentProgrammerChanged(object sender, EventArgs e)
    {
      var commsMgr = GetActiveCommService()?.CommunicationsManager;
      // A null manager makes DDVMFromCommMgr return null, which clears the active view model.
      DetectedDevicesViewModel = DDVMFromCommMgr(commsMgr);
    }

    #region Shutdown
    public void OnShutdown()
    {
      CommunicationsController.ProgrammerManager.CurrentProgrammerChanged -= OnCurrentProgrammerChanged;
      CommunicationsController.ProgrammerManager.ProgrammerCollectionChanged -= ProgrammerCollectionChanged;
      CommunicationsController.ProgrammerManager.ProgrammerStatusChanged -= ProgrammerManagerProgrammerStatusChanged;
      // Subscribers are notified only after the manager events are detached.
      Shutdown?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    #region Handles Programmer Status Changed

    public event EventHandler Shutdown;

    public ProgrammerConnectionStatus GetProgrammerStatus(IProgrammerInformation programmerInformation)
    {
      // Unknown programmers, including ones never reported or already pruned, read as Connecting.
      if (!_programmerConnectedStatus.ContainsKey(programmerInformation))
      {
        return ProgrammerConnectionStatus.Connecting;
      }
      return _programmerConnectedStatus[programmerInformation];
    }

    private void ProgrammerManagerProgrammerStatusChanged(object sender,
      ValueTuple<IProgrammerInformation, ProgrammerConnectionStatus> e)
    {
      // The tuple is unpacked in swapped order (Item2 is the status, Item1 the programmer). The
      // handler runs later, so the selection check inside it sees the state at that time.
      _beginInvoke.BeginInvoke(() => OnProgrammerStatusChanged(e.Item2, e.Item1));
    }

    private void OnProgrammerStatusChanged(ProgrammerConnectionStatus newStatus,
      IProgrammerInformation thisProgrammer)
    {
      // Uses reference identity, unlike the Equals checks in UpdateDDVMs, so only the exact
      // instance held by the manager is accepted.
      if (!CommunicationsController.ProgrammerManager.SelectedAndActiveProgrammers.Any(p =>
            ReferenceEquals(p.ProgrammerInformation, thisProgrammer)))
      {
        return;
      }

      // A first report for a programmer always counts as a change. For example, a first Connected
      // is stored and starts discovery, while a repeated Connected returns early and does not
      // restart it.
      var updated = true;
      if (_programmerConnectedStatus.TryGetValue(thisProgrammer, out var status))
      {
        updated = status != newStatus;
      }
      if (!updated)
      {
        // No change.
        return;
      }

      _programmerConnectedStatus[thisProgrammer] = newStatus;
      
      var ddvm = DDVMFromProgrammer(thisProgrammer);
      if (newStatus == ProgrammerConnectionStatus.Connected && ddvm != null)
      {
        ddvm.StartDiscovery();
      }
      // Notify the main CommunicationsToast that the programmer connection has been disrupted.
      // It will then update its status accordingly.
      if (ddvm != null)
      {
        // Any status other than Connected, Connecting included, marks the programmer as
        // disconnected.
        ddvm.ProgrammerHasBeenDisconnected = !(newStatus == ProgrammerConnectionStatus.Connected);
        ddvm.ProgrammerConnectionStatus = newStatus;
      }
      // Check to see if this is the current programmer
      if (thisProgrammer.Equals(CommunicationsController.ProgrammerManager.CurrentProgrammer
            ?.ProgrammerInformation))
      {
        CommunicationsStatusViewModel.ProgrammerStatus = newStatus;
      }
    }

    #endregion

    #region Detect Programmers

    private DelegateCommand _detectProgrammersCommand;

    public DelegateCommand DetectProgrammersCommand
    {
      get
      {
        // Created lazily on first access and reused afterwards. It always opens the dialog with
        // localOnly set to true.
        return _detectProgrammersCommand ??= new DelegateCommand(o => { ShowProgrammerSelectionDialog(); });
      }
    }

    public void ShowProgrammerSelectionDialog()
    {
      ShowProgrammerSelectionDialog(true);
    }

    public void ShowProgrammerSelectionDialog(bool localOnly)
    {
      CommunicationsFittingProxy.ShowProgrammerSelectionDialog(localOnly);
    }

    #endregion

    #region FittingStates

    public event EventHandler LaunchedLiveFittingTypeChanged;

    private FittingType? _launchedLiveFittingType;

    public FittingType? LaunchedLiveFittingType
    {
      get => _launchedLiveFittingType;
      set
      {
        // HasLiveFittingBeenLaunched is derived from this value, so it is notified along with it.
        // Setting null makes it false.
        if (SetProperty(ref _launchedLiveFittingType, value))
        {
          OnPropertyChanged(nameof(HasLiveFittingBeenLaunched));
          LaunchedLiveFittingTypeChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    public bool HasLiveFittingBeenLaunched => LaunchedLiveFittingType.HasValue;

    public void OnLiveFittingStarted(FittingSide side, IProgrammerModel programmerModel)
    {
      // Enum.GetName returns the member name of the side, or null for a value that is not defined.
      LogDebugInfo($"Fitting Started for side {Enum.GetName(typeof(FittingSide), side)}.");
      CommunicationsStatusViewModel.OnLiveFittingStarted(side, programmerModel);
    }

    public void OnFittingTerminated()
    {
      CommunicationsStatusViewModel.OnFittingTerminated();
    }
    #endregion

    #region Handle Presentation Events
    public virtual bool AreAnyInstrumentsDetected => AllDetectedDevicesViewModels.Any(ddvm => ddvm.AreAnyInstrumentsDetected);
    #endregion

    #region Utility

    private void LogDebugInfo(string text)
    {
      // The logger is looked up by the runtime type, so a subclass logs under its own type.
      // Entries are written at Info level.
      BasicLogManager.GetLogger(GetType()).Info($"{nameof(CommunicationsViewModel)}: {text}");
    }

    /// <summary>
    /// Scans view models in collection order, skips any that are not a T, and looks only at
    /// supported DevicesDetected. The first serial match wins. Both out values are null when it
    /// returns false.
    /// </summary>
    public bool CheckForMatchingAid<T>(string serialNumber, out T matchingDDVM, out IDetectedAid matchingAid)
      where T : DetectedDevicesViewModelBase
    {
      matchingAid = null;
      matchingDDVM = null;
      foreach (var ddvm in AllDetectedDevicesViewModels)
      {
        if (ddvm is T ddvmT)
        {
          matchingAid = ddvmT.DevicesDetected.FirstOrDefault(aid => aid.SerialNumber == serialNumber);
          if (matchingAid != null)
          {
            matchingDDVM = ddvmT;
            return true;
          }
        }
      }

      return false;
    }

    #endregion

    #region Stop Wireless Discovery

    public void StopWirelessDiscovery()
    {
      // Stops only view models that are WirelessDetectedDevicesViewModel or derive from it. Others
      // keep discovering.
      AllDetectedDevicesViewModels.ForEach(ddvm =>
      {
        if (ddvm is WirelessDetectedDevicesViewModel wirelessDDVM)
        {
          wirelessDDVM.StopDiscovery();
        }
      });
    }
    #endregion

    /// <summary>
    /// The order matters. It clears the launched fitting type and wireless device lists, picks the
    /// current programmer from a remaining selected aid, refreshes the active programmer
    /// collection, and then restarts discovery on every view model.
    /// </summary>
    public void ResetDiscovery()
    {
      LaunchedLiveFittingType = null;

      ClearAllWirelessDevicesDetected();
      
      // Wireless lists were just cleared, so only a selection kept in other view models can be
      // found. With none, StartUsingProgrammerForDDVM receives null and sets the null programmer.
      var activeProgrammer = AllDetectedDevicesViewModels.FirstOrDefault(ddvm =>
        ddvm.DevicesDetected.Any(aid => aid.IsSelected));
      StartUsingProgrammerForDDVM(activeProgrammer);
      CommunicationsController.UpdateActiveProgrammerCollection();

      AllDetectedDevicesViewModels.ForEach(ddvm => ddvm.StartDiscovery());
    }

    private void ClearAllWirelessDevicesDetected()
    {
      foreach (var wirelessDDVM in AllDetectedDevicesViewModels.OfType<WirelessDetectedDevicesViewModel>())
      {
        wirelessDDVM.ClearDevicesDetected();
      }
    }
  }
}
