/*
 * Base for commands that act on hearing aids, either during a live fitting through the bound
 * fitting model's instruments, or outside one through the devices selected in the detected-devices
 * view model. The two constructor flags choose which modes a subclass supports. IsAvailable,
 * CanExecute and Execute each route to the virtual hooks for the current mode. View changes,
 * instrument connection-status changes and detected-aid selection changes all raise "IsAvailable"
 * and CanExecuteChanged so bound buttons re-evaluate, and Execute holds a full UI blocking context
 * for the whole asynchronous run.
 */
using System;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Application.MVC;
using ProFit.Application.GlobalViews.Toast;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Communications.CommunicationsManagers;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;

namespace ProFit.Application.Main.Commands
{
    public abstract class HearingAidsCommandBase : ActiveViewDependentCommandBase
    {
        /// <summary>
        /// Invoked only after an execute hook returns true; not invoked when the hook returns false
        /// or throws.
        /// </summary>
        public EventHandler Executed;

        private FittingModel _fittingModel;
        /// <summary>
        /// Detected-devices view model being watched; read and replaced only under _activeDDVMLock.
        /// </summary>
        private DetectedDevicesViewModelBase _activeDDVM;
        private object _activeDDVMLock = new object();

        private bool SupportedOutsideLiveFitting { get; }
        private bool SupportedInsideLiveFitting { get; }
        protected HearingAidsCommandBase(UIActionCategory uiActionCategory, bool supportedOutsideLiveFitting, bool supportedInsideLiveFitting)
            : base(uiActionCategory)
        {
            SupportedInsideLiveFitting = supportedInsideLiveFitting;
            SupportedOutsideLiveFitting = supportedOutsideLiveFitting;
            // Only outside-live commands track the detected-devices view model; the immediate call
            // picks up the one that already exists instead of waiting for the next change event.
            if(SupportedOutsideLiveFitting)
            {
                CommunicationsViewModel.DetectedDevicesViewModelChanged += OnDDVMChanged;
                OnDDVMChanged(null, null);
            }
        }

        protected override void OnViewChanged(object sender, ViewChangedEventArgs eventArgs)
        {
            // The communications manager is refreshed on each view change, but only for commands
            // that support live fitting.
            if(SupportedInsideLiveFitting)
            {
                CommunicationsManager = AppController.Instance.CommunicationsController.CommServices.CommunicationsManager as CommunicationsManager;
            }
            // Assigned before the base call, so the notifications the base raises are evaluated
            // against the new fitting state.
            FittingModel = CurrentViewManager.Instance.BoundFittingState;
            base.OnViewChanged(sender, eventArgs);
        }

        private void OnDDVMChanged(object sender, System.EventArgs e)
        {
            DetectedDevicesViewModel = CommunicationsViewModel.DetectedDevicesViewModel;
        }

        /// <summary>
        /// False when no fitting model is bound.
        /// </summary>
        protected bool IsInLiveFitting => FittingModel?.IsThereALiveFitting ?? false;
        /// <summary>
        /// Resolved anew on each access from the communications controller's current view.
        /// </summary>
        protected CommunicationsViewModel CommunicationsViewModel => (((Controller<CommunicationsModel, ICommunicationsView, CommunicationsViewType>)AppController.Instance.CommunicationsController).CurrentView as CommunicationsView).CommunicationsViewModel;
        protected CommunicationsManager CommunicationsManager { get; private set; }
        protected FittingModel FittingModel
        {
            get
            {
                return _fittingModel;
            }
            set
            {
                // Moves the connection-status subscription from the old model's instruments to the
                // new model's, so only the bound model's instruments trigger re-evaluation; the
                // direct call then re-evaluates at once. Assigning the same model, or null when
                // already null, does nothing.
                if (_fittingModel != value)
                {
                    _fittingModel?.FittingInstruments.ForEach(i => i.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged -= FittingConnectionStatusChanged);
                    _fittingModel = value;
                    _fittingModel?.FittingInstruments.ForEach(i => i.SideCommServices.GetInterface<ISideConnectionStatusServices>().FittingConnectionStatusChanged += FittingConnectionStatusChanged);
                    FittingConnectionStatusChanged(null, null);
                }
            }
        }

        private void FittingConnectionStatusChanged(object sender , FittingConnectionStatusEventArgs e)
        {
            OnPropertyChanged("IsAvailable");
            FireCanExecuteChanged();
        }

        private DetectedDevicesViewModelBase DetectedDevicesViewModel
        {
            get
            {
                lock(_activeDDVMLock)
                {
                    return _activeDDVM;
                }
            }
            set
            {
                lock(_activeDDVMLock)
                {
                    // Subscriptions move from the old view model to the new one, and
                    // OnSelectionChanged is raised while the lock is still held.
                    if(_activeDDVM != value)
                    {
                        if(_activeDDVM != null)
                        {
                            _activeDDVM.PropertyChanged -= DDVMPropertyChanged;
                            _activeDDVM.ExistingSelectedAidDiscoveryDataUpdated -= DDVMSelectedAidDiscoveryDataChanged;
                        }
                        _activeDDVM = value;
                        if(_activeDDVM != null)
                        {
                            _activeDDVM.PropertyChanged += DDVMPropertyChanged;
                            _activeDDVM.ExistingSelectedAidDiscoveryDataUpdated += DDVMSelectedAidDiscoveryDataChanged;
                        }
                        OnSelectionChanged();
                    }
                }
            }
        }

        private void DDVMPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the selected aids affect availability; other property changes are ignored.
            if (e.PropertyName == "SelectedDetectedAids")
            {
                OnSelectionChanged();
            }
        }

        private void DDVMSelectedAidDiscoveryDataChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        protected virtual void OnSelectionChanged()
        {
            OnPropertyChanged("IsAvailable");
            FireCanExecuteChanged();
        }

        public sealed override bool IsAvailable
        {
            get
            {
                if (!base.IsAvailable)
                {
                    return false;
                }

                // Live fitting supported and active uses the fitting instruments; outside-live
                // supported with no live fitting uses the programmer and selected aids; anything
                // else falls back to IsAvailableOutsideSupportedContext. Example: flags (outside
                // true, inside false) during a live fitting skip both branches and return false by
                // default.
                if (SupportedInsideLiveFitting && IsInLiveFitting)
                {
                    var instruments = FittingModel?.SupportedFittingInstruments;
                    return GetIsAvailableInsideLiveFitting(instruments);
                }
                else if (SupportedOutsideLiveFitting && !IsInLiveFitting)
                {
                    var ddvm = DetectedDevicesViewModel;
                    var selectedAids = ddvm?.SelectedDetectedAids;
                    return GetIsAvailableOutsideLiveFitting(ddvm?.ProgrammerInformation, selectedAids);
                }

                return IsAvailableOutsideSupportedContext;
            }
        }

        /// <summary>
        /// Override to keep a command available in a mode it does not support.
        /// </summary>
        public virtual bool IsAvailableOutsideSupportedContext => false;

        public sealed override bool CanExecute(object parameter)
        {
            if (!base.CanExecute(parameter))
            {
                return false;
            }

            if (SupportedInsideLiveFitting && IsInLiveFitting)
            {
                var instruments = FittingModel?.SupportedFittingInstruments;
                // Every supported instrument must be able to talk to its live instrument. A null
                // pair makes the comparison null == true, which yields false before the hook runs.
                return instruments?.All(i => i.CanCommunicateWithLiveInstrument) == true && CanExecuteInsideLiveFitting(FittingModel.SupportedFittingInstruments, parameter);
            }
            else if (SupportedOutsideLiveFitting && !IsInLiveFitting)
            {
                var ddvm = DetectedDevicesViewModel;
                var selectedAids = ddvm?.SelectedDetectedAids;
                // Outside a live fitting, at least one selected aid or a bound fitting model is
                // required; with neither, the hook is never consulted.
                if (selectedAids?.Any() != true && FittingModel == null)
                {
                    return false;
                }
                return CanExecuteOutsideLiveFitting(ddvm?.ProgrammerInformation, selectedAids, parameter);
            }

            return false;
        }

        public sealed override async void Execute(object parameter)
        {
            // The blocking context is held across the awaits and released when the using block
            // exits, whether the hook succeeds, returns false or throws.
            using (ProFitController.Instance.AcquireFullUIBlockingContext(true, true))
            {
                // A CancelException from either hook ends the command quietly, without invoking
                // Executed.
                try
                {
                    if (SupportedInsideLiveFitting && IsInLiveFitting)
                    {
                        if (await ExecuteInsideLiveFittingAsync(FittingModel.SupportedFittingInstruments, parameter))
                        {
                            Executed?.Invoke(this, EventArgs.Empty);
                        }
                        return;
                    }
                    else if (SupportedOutsideLiveFitting && !IsInLiveFitting)
                    {
                        var ddvm = DetectedDevicesViewModel;
                        if (await ExecuteOutsideLiveFittingAsync(ddvm?.ProgrammerInformation, ddvm?.SelectedDetectedAids, parameter))
                        {
                            Executed?.Invoke(this, EventArgs.Empty);
                        }
                        return;
                    }

                    // Reached only when neither mode applies, a state in which CanExecute returns
                    // false.
                    throw new System.InvalidOperationException();
                }
                catch (CancelException)
                {
                }
            }
        }


        /// <summary>
        /// The default availability and can-execute hooks allow everything, so a subclass overrides
        /// only the checks it needs.
        /// </summary>
        protected virtual bool GetIsAvailableInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            return true;
        }


        protected virtual bool CanExecuteInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            return true;
        }

        /// <summary>
        /// Throws unless overridden, so a subclass that enables live-fitting support must override
        /// this.
        /// </summary>
        protected virtual Task<bool> ExecuteInsideLiveFittingAsync(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
           throw new NotSupportedException();
        }


        protected virtual bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            return true;
        }


        protected virtual bool CanExecuteOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            return true;
        }

        /// <summary>
        /// Throws unless overridden, so a subclass that enables outside-live support must override
        /// this.
        /// </summary>
        protected virtual Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            throw new NotSupportedException();
        }
    }
}
