/*
 * A single shared MEF part that answers many fitting-UI service interfaces on one object by
 * forwarding to the imported FittingModel, to the current views of the ProFitController and
 * AppController singletons, and to other application singletons. GetService returns a service
 * registered through AddService for the exact requested type and otherwise returns this object.
 * While IsActive is true it listens to the FittingModel's side, preset, memory-environment, SCIF
 * and BLE-blocking events and re-raises them with itself as sender; while inactive it raises none
 * of them. Real-time and display members look up the mediator from the active view on every access
 * and fall back to false, FittingSide.None or doing nothing when there is none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

using Shared.Framework.Components;
using IIsActive = ProFit.Controls.General.WPF.IIsActive;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using DialogResult = Shared.Framework.MVVM.DialogResult;
using IEventTransactionManager = ProFit.Application.FittingViews.IEventTransactionManager;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.DataLogging;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Application.MVC;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.Main.Menu;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Controls.General.WPF;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Class acts as service provider for MEF located behaviors, controllers, factories, etc., 
    /// and provides convenient surrogates for binding at the IServiceProvider DataContext.
    /// </summary>
    [Export]
    [Export(typeof(IServiceProvider))]
    [Export(typeof(IIsActive))]
    [Export(typeof(IEventTransactionManager))]
    [Export(typeof(ICurrentSideProvider))]
    [Export("InnerSideProvider", typeof(ICurrentSideProvider))]
    [Export(typeof(ICurrentMemoryIndexProvider))]
    [Export(typeof(INavigationServices))]
    [Export(typeof(IDisplayServices))]
    [Export(typeof(IConfirmResetDataLogServices))]
    [Export(typeof(IBinauralFittingDataProvider))]
    [Export(typeof(IFirmwareUpgradeProvider))]
    [Export(typeof(IReceiverChangeCompletedProvider))]
    [Export(typeof(IBestFitProvider))]
    [Export(typeof(IRealTimeProvider))]
    [Export(typeof(IWinningTranslatedSynonymProvider))]
    [Export(typeof(IMemoryEnvironmentProvider))]
    [Export(typeof(IFittingViewModelContext))]
    [Export(typeof(IEditHALockCodeKey))]
    [Export(typeof(ISuspendGraphAutoCentering))]
    [Export(typeof(IUndoService))]
    [Export(typeof(IMediaPlayerService))]
    [Export(typeof(IWirelessFeatureStateProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DataContextServiceProvider : IServiceProvider, IIsActive, IEventTransactionManager, ICurrentSideProvider, ICurrentMemoryIndexProvider, INavigationServices, IDisplayServices, IConfirmResetDataLogServices, IBinauralFittingDataProvider, IFirmwareUpgradeProvider, IReceiverChangeCompletedProvider, IBestFitProvider, IWinningTranslatedSynonymProvider, IMemoryEnvironmentProvider, IRealTimeProvider, IFittingViewModelContext, IEditHALockCodeKey, ISuspendGraphAutoCentering, IUndoService, IMediaPlayerService, IWirelessFeatureStateProvider, ICloudFitting, IBinauralCompatibilityProvider
    {
        // The model supplied by MEF at construction. Nearly every member reads or forwards through
        // it, so it must be non-null for the lifetime of this shared part.
        private readonly FittingModel _fittingModel;

        // Services registered by AddService, keyed by the generic type argument used at
        // registration. GetService consults this map before falling back to returning this object.
        private readonly Dictionary<System.Type, object> _externalServices = new Dictionary<System.Type, object>();

        // MEF calls this once, because the part is marked CreationPolicy.Shared. Event
        // subscriptions to the model are not made here; they happen only when IsActive becomes
        // true.
        [ImportingConstructor]
        public DataContextServiceProvider(FittingModel fittingModel)
        {
            this._fittingModel = fittingModel;
        }

        // The key is typeof(T), the compile-time type argument, not the runtime type of the
        // service. AddService<IFoo>(impl) is therefore found by GetService(typeof(IFoo)) but not
        // by GetService(impl.GetType()). Dictionary.Add throws ArgumentException if the same T is
        // registered twice.
        internal void AddService<T>(T service)
        {
            this._externalServices.Add(typeof(T), service);
        }

        // Any type not registered through AddService returns this object, whether or not the class
        // implements that type. Callers that cast the result must only ask for the interfaces
        // listed in the class declaration or for types they registered themselves.
        public object GetService(System.Type serviceType)
        {
            object result;
            if (this._externalServices.TryGetValue(serviceType, out result))
            {
                return result;
            }
            return this;
        }

        #region IsActive

        #region IIsActive Members

        // Activation controls whether model events are forwarded. Listeners to CurrentSideChanged,
        // CurrentMemoryIndexChanged and the other re-raised events hear nothing while this is
        // false.
        public bool IsActive
        {
            get
            {
                return this._isActive;
            }
            set
            {
                // Subscribing only on an actual change keeps each handler attached at most once.
                // Setting true twice in a row would otherwise double-subscribe and raise every
                // forwarded event twice.
                bool hasChanged = this._isActive != value;
                this._isActive = value;

                if (hasChanged)
                {
                    if (this.IsActive)
                    {
                        // The baseline is captured before the PresetChanged subscription. The
                        // first preset notification after activation is then compared against the
                        // index at activation time, not a stale index left from an earlier active
                        // period.
                        this.LastCurrentMemoryIndex = this.CurrentMemoryIndex;
                        this._fittingModel.SideChanged += new EventHandler(FittingModel_SideChanged);

                        this._fittingModel.PresetChanged += new FittingModel.MemoryChangedEventHandler(FittingModel_MemoryChanged);

                        this._fittingModel.CurrentMemoryEnvironmentChanged += FittingModel_CurrentMemoryEnvironmentChanged;

                        this._fittingModel.ScifStateChanged += FittingModel_ScifStateChanged;
                        this._fittingModel.IsPatientBleBlockedChanged += FittingModel_IsPatientBleBlockedChanged;
                    }
                    else
                    {
                        // Removing a freshly created delegate works because C# delegate equality
                        // compares target and method. This detaches the same handler that was
                        // attached on activation.
                        this._fittingModel.SideChanged -= new EventHandler(FittingModel_SideChanged);

                        this._fittingModel.PresetChanged -= new FittingModel.MemoryChangedEventHandler(FittingModel_MemoryChanged);

                        this._fittingModel.CurrentMemoryEnvironmentChanged -= FittingModel_CurrentMemoryEnvironmentChanged;

                        this._fittingModel.ScifStateChanged -= FittingModel_ScifStateChanged;
                        this._fittingModel.IsPatientBleBlockedChanged -= FittingModel_IsPatientBleBlockedChanged;
                    }

                    // IsActiveChanged is raised after the subscriptions have been switched. A
                    // listener reacting to it therefore sees the new subscription state already in
                    // place.
                    if (this._isActiveChanged != null)
                    {
                        this._isActiveChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        // Runs only while active. It re-raises the event with this object as sender instead of the
        // model.
        private void FittingModel_CurrentMemoryEnvironmentChanged(object sender, EventArgs e)
        {
            this.CurrentMemoryEnvironmentChanged?.Invoke(this, EventArgs.Empty);
        }
        // Backing field for IsActive. It starts false, so no model events are forwarded until the
        // first activation.
        private bool _isActive;

        // The add and remove accessors store handlers through WeakMulticastDelegate in
        // _isActiveChanged instead of a plain delegate field. The setter raises them through that
        // object's Invoke.
        [WeakEvent("_isActiveChanged")]
        public event EventHandler IsActiveChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref this._isActiveChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref this._isActiveChanged, value); }
        }

        private WeakMulticastDelegate<EventHandler> _isActiveChanged;
        #endregion

        #endregion

        #region IEventTransactionManager Members

        // Covers both instruments through the data manager. The returned IDisposable is whatever
        // the data manager produces, passed back unchanged.
        public IDisposable CreateBinauralEventTransaction(IEventTransactionContext context)
        {
            return this._fittingModel.FittingDataManager.CreateBinauralEventTransaction(context);
        }

        // The side indexes FittingInstruments, so the transaction is created on that single
        // instrument.
        public IDisposable CreateMonauralEventTransaction(IEventTransactionContext context, Side side)
        {
            return this._fittingModel.FittingInstruments[side].CreateEventTransaction(context);
        }

        public IDisposable CreateEventTransactionForFittingSide(IEventTransactionContext context, ProFit.Framework.Components.FittingSide side)
        {
            // A single side maps to a monaural transaction on that instrument, and any value for
            // which IsSingleSide is false maps to the binaural one. For example, Left leads to
            // CreateMonauralEventTransaction(context, Side.Left), while a both-sides value leads
            // to CreateBinauralEventTransaction(context).
            return side.IsSingleSide() ? CreateMonauralEventTransaction(context, side.ToSide()) : CreateBinauralEventTransaction(context);
        }

        #endregion

        #region ICurrentSideProvider Members

        // Reads and writes go straight to the model. CurrentSideChanged is raised later from the
        // model's SideChanged event, and only while active.
        public ProFit.Framework.Components.FittingSide CurrentSide
        {
            get
            {
                return this._fittingModel.CurrentSide;
            }
            set
            {
                this._fittingModel.CurrentSide = value;
            }
        }

        public event EventHandler CurrentSideChanged;

        // The memory-index baseline is reset on a side switch. A later PresetChanged then fires
        // CurrentMemoryIndexChanged only if the index differs from the one current right after the
        // switch.
        private void FittingModel_SideChanged(object sender, EventArgs e)
        {
            this.LastCurrentMemoryIndex = this.CurrentMemoryIndex;

            if (this.CurrentSideChanged != null)
            {
                this.CurrentSideChanged(this, EventArgs.Empty);
            }
        }

        public ProFit.Framework.Components.FittingSide CrosTransmitterSide
        {
            get
            {
                return this._fittingModel.CrosTransmitterSide;
            }
        }

        public bool ShowCrosTransmitterData
        {
            get
            {
                return this._fittingModel.ShowCrosTransmitterData;
            }
        }

        public bool IsRemoteFitting
        {
            get
            {
                return this._fittingModel.IsRemoteFitting;
            }
        }

        #endregion

        #region ICurrentMemoryIndexProvider

        // Read from the model's current preset index on every access; nothing is cached here.
        public int CurrentMemoryIndex
        {
            get { return this._fittingModel.CurrentPresetIndex; }
        }

        // Both setters run the same mediated model call for the model's SupportedSide inside the
        // view's long-term-operation wrapper. The returned Task is the wrapper's task.
        public System.Threading.Tasks.Task SetCurrentMemoryIndexAsync(int memoryIndex)
        {
            return ProFitController.Instance.View.PerformLongTermOperationAsync(() =>
                this._fittingModel.SetCurrentPresetIndexWithMediationAsync(this._fittingModel.SupportedSide, memoryIndex));
        }

        public System.Threading.Tasks.Task SetCurrentMemoryIndexWithMediationAsync(int memoryIndex)
        {
            return ProFitController.Instance.View.PerformLongTermOperationAsync(() =>
                this._fittingModel.SetCurrentPresetIndexWithMediationAsync(this._fittingModel.SupportedSide, memoryIndex));
        }

        // Raised only from FittingModel_MemoryChanged, and only while IsActive is true.
        public event EventHandler CurrentMemoryIndexChanged;

        #endregion

        // The getter always returns false and the setter does nothing.
        public bool IsForReports
        {
            get { return false; }
            set { }
        }

        // The last memory index this object reported. It is refreshed on activation, on side
        // change and whenever a changed index is forwarded.
        protected int LastCurrentMemoryIndex { get; set; }

        // The handler ignores its memoryIndex and side arguments and compares the model's current
        // index against the last one reported. For example, with a baseline of 2 and a model index
        // of 2 nothing is raised; if the model reports 3, the baseline becomes 3 and
        // CurrentMemoryIndexChanged fires once.
        private void FittingModel_MemoryChanged(int memoryIndex, FittingSide side)
        {
            if (this.LastCurrentMemoryIndex == this.CurrentMemoryIndex)
            {
                return;
            }
            else
            {
                this.LastCurrentMemoryIndex = this.CurrentMemoryIndex;

                if (this.CurrentMemoryIndexChanged != null)
                {
                    this.CurrentMemoryIndexChanged(this, EventArgs.Empty);
                }
            }
        }

        #region IServiceProvider members

        // The navigation view model itself serves as the resolver and is read from the
        // controller's view on each access.
        public IUriCommandResolver UriCommandResolver
        {
            get { return ProFitController.Instance.View.NavViewModel; }
        }

        // Forwards to the view with the two boolean arguments fixed to false, so callers of this
        // method cannot change them.
        public IDisposable AcquireUIBlockingContext(UIActionCategory uiActionCategory, Zenrovio.Shared.Framework.MVVM.IButtonViewModel releaseButtonViewModel = null)
        {
            return ProFitController.Instance.View.AcquireUIBlockingContext(uiActionCategory, false, false, releaseButtonViewModel);
        }

        // Each NavigateTo property asks the navigation view model for a command on every read and
        // keeps no copy. Some pass a FittingViewId and others a FittingViewType, depending on the
        // overload that view is registered under.
        public System.Windows.Input.ICommand NavigateToFineTuning
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.FineTuning);
            }
        }

        public System.Windows.Input.ICommand NavigateToFeedbackCanceller
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.FeedbackCanceller);
            }
        }

        public System.Windows.Input.ICommand NavigateToMemories
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.UserMemory);
            }
        }

        public System.Windows.Input.ICommand NavigateToIndicators
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.UserControlsIndicators);
            }
        }

        public System.Windows.Input.ICommand NavigateToSoundManager
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.UserControlsSoundManager);
            }
        }

        public System.Windows.Input.ICommand NavigateToUserControlsAssignUserControls
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.UserControls);
            }
        }

        public System.Windows.Input.ICommand NavigateToUserControlsPowerOnDelay
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.UserControlsPowerOnDelay);
            }
        }

        public System.Windows.Input.ICommand NavigateToFrequencyTranslation
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.FrequencyTranslation);
            }
        }

        public System.Windows.Input.ICommand NavigateToTinnitus
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.Tinnitus);
            }
        }

        public System.Windows.Input.ICommand NavigateToFittingSummary
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.FittingSummary);
            }
        }

        public System.Windows.Input.ICommand NavigateToCros
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.Cros);
            }
        }
        public System.Windows.Input.ICommand NavigateToPatientToolsSelfCheck
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.PatientToolsSelfCheckView);
            }
        }
        public System.Windows.Input.ICommand NavigateToWirelessConfigurationAccessories
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.WirelessConfigurationAccessoriesView);
            }
        }
        public System.Windows.Input.ICommand NavigateToAudioStreaming
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.AudioStreamingSoundView);
            }
        }
        public System.Windows.Input.ICommand NavigateToExperienceManager
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.ExperienceManager);
            }
        }

        public System.Windows.Input.ICommand NavigateToAutoFit
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewId.AutoFit);
            }
        }

        // From here on the navigation commands are looked up by FittingViewType rather than
        // FittingViewId.
        public System.Windows.Input.ICommand NavigateToQuickFit
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.QuickFit);
            }
        }

        public System.Windows.Input.ICommand NavigateToFineTuningSliders
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.FineTuningSliders);
            }
        }

        public System.Windows.Input.ICommand NavigateToFineTuningTables
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.FineTuningTables);
            }
        }

        public System.Windows.Input.ICommand NavigateToMusicFineTuningTables
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.MusicFineTuningTables);
            }
        }
        public System.Windows.Input.ICommand NavigateToAudioStreamingQuickFit
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.LEAudioQuickFit);
            }
        }
        public System.Windows.Input.ICommand NavigateToAudioStreamingFineTuningTables
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.AudioStreamingFineTuningTables);
            }
        }
        public System.Windows.Input.ICommand NavigateToAudioStreamingFineTuningSliders
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.AudioStreamingFineTuningSliders);
            }
        }
        public System.Windows.Input.ICommand NavigateToRealEarMeasurement
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(ProFit.Application.MVC.FittingViewType.RealEarMeasurement);
            }
        }
        public System.Windows.Input.ICommand NavigateToTinnitusFittingWizard
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(ProFit.Application.MVC.FittingViewType.TinnitusFittingWizard);
            }
        }
        public System.Windows.Input.ICommand NavigateToScifModeDialog
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.ScifDialog);
            }
        }
        public System.Windows.Input.ICommand NavigateToBluetoothCommunicationDialog
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.BluetoothCommunicationDialog);
            }
        }

        public System.Windows.Input.ICommand NavigateToMidFrequencyManagementSettings
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.MidFrequencyManagementDialog);
            }
        }

        public System.Windows.Input.ICommand NavigateToSoundEnhancementDetails
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.SoundEnhancementDetails);
            }
        }

        public System.Windows.Input.ICommand NavigateToFastCompressorDetails
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.FastCompressorDetails);
            }
        }
        public System.Windows.Input.ICommand NavigateToAcousticAnalyzerComfortDetails
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.AcousticAnalyzerComfortDetails);
            }
        }
        public System.Windows.Input.ICommand NavigateToAcousticAnalyzerDirectionalityDetails
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.AcousticAnalyzerDirectionalityDetails);
            }
        }
        public System.Windows.Input.ICommand NavigateToParisBluetoothStreamingAccessoryPairingInstructions
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.ParisAccessoryPairingInstructions);
            }
        }
        public System.Windows.Input.ICommand NavigateToLEAudioAccessoryPairingInstructions
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.LEAudioAccessoryPairingInstructions);
            }
        }
        public System.Windows.Input.ICommand NavigateToAcousticModelUpdated
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.AcousticModelUpdated);
            }
        }
        public System.Windows.Input.ICommand NavigateToSimulateFbcSettingsDialog
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.SimulateFbcSettingsDialog);
            }
        }
        public System.Windows.Input.ICommand NavigateToSimulateAutoFitSettingsDialog
        {
            get
            {
                return ProFitController.Instance.View.NavViewModel.GetNavigationCommand(FittingViewType.SimulateAutoFitSettingsDialog);
            }
        }

        // The message joins every side's error text, each followed by a newline. For example,
        // values "A" and "B" give "A\nB\n"; an empty SideError yields an empty message that is
        // still shown.
        public void DisplayAdjustmentPositionChangeError(ProFit.Application.FittingViews.AdjustmentErrorDefinition adjustmentErrorDefinition)
        {
            string message = string.Empty;

            foreach (string each in adjustmentErrorDefinition.SideError.Values)
            {
                message = message + each + Environment.NewLine;
            }

            // The message is built on the calling thread and shown later on the UI dispatcher
            // through BeginInvoke. The method therefore returns without waiting for the box and
            // can be called from a non-UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                SimpleCustomWpfMessageBox.Show(message, adjustmentErrorDefinition.ErrorTitle)), null);
        }

        // Unlike the adjustment-error display, this call shows the box directly on the calling
        // thread and returns only after the box closes.
        public void DisplayInfo(string title, string text)
        {
            SimpleCustomWpfMessageBox.Show(text, title, MessageBoxButtons.Ok, CustomMessageBoxIcon.Info);
        }

        // Shows a modal dialog in which sideAllowedToClear decides which sides can be chosen and
        // sideRequestedToClear decides which start selected. For example, allowed Both with
        // requested Left makes both sides available with only Left pre-selected. Returns
        // FittingSide.None unless the dialog ends with OK.
        public ProFit.Framework.Components.FittingSide ConfirmResetDataLog(ProFit.Framework.Components.FittingSide sideRequestedToClear, ProFit.Framework.Components.FittingSide sideAllowedToClear)
        {
            WPFDialog dialog = new WPFDialog
            {
                ShowSystemMenu = false,
                ResizeMode = System.Windows.ResizeMode.NoResize
            };

            // Gives the dialog a fixed automation id so UI automation can locate it.
            System.Windows.Automation.AutomationProperties.SetAutomationId(dialog, "ResetDataLogDialog");

            var allowedSides = new SideHelper(sideAllowedToClear);
            var requestedSides = new SideHelper(sideRequestedToClear);

            var view = new ResetDataLogView();

            // The close callback lets the view model close the dialog it is hosted in; ShowDialog
            // below returns once that happens.
            var viewModel = new ResetDataLogViewModel(
                () => dialog.PerformClose())
            {
                RightSideAvailable = allowedSides.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right),
                LeftSideAvailable = allowedSides.IsSideIncluded(ProFit.Framework.Components.FittingSide.Left),

                RightSideEnabled = requestedSides.IsSideIncluded(ProFit.Framework.Components.FittingSide.Right),
                LeftSideEnabled = requestedSides.IsSideIncluded(ProFit.Framework.Components.FittingSide.Left),
                ResetDataLogWarningText = UITranslator.GetString(ProFitStringKeys.PrintWarningDataLogSensorDataReset)
            };
            view.DataContext = viewModel;

            dialog.Content = view;
            dialog.Title = UITranslator.GetString(ProFitStringKeys.ResetDataLog);

            // Blocks until the dialog closes, so the result is read only after the user has
            // finished.
            dialog.ShowDialog();

            // Any result other than OK, including closing the window without confirming, counts as
            // a cancel.
            if (viewModel.DialogResult != DialogResult.OK)

                return FittingSide.None;


            // Which side to clear is decided by the view model from the user's final selections,
            // not from the two arguments.
            return viewModel.GetClearSide();
        }
        #endregion

        #region IBinauralFittingDataProvider Members

        // Handlers attach directly to the data manager's event, so they stay attached regardless
        // of IsActive and must be removed through this same accessor.
        public event EventHandler<BinauralFittingDataChangedEventArgs> BinauralFittingDataChanged
        {
            add { this._fittingModel.FittingDataManager.BinauralFittingDataChanged += value; }
            remove { this._fittingModel.FittingDataManager.BinauralFittingDataChanged -= value; }
        }

        // The model chooses the strategy for the spectrum type T from the supplied model input.
        // The four flags say which curves are visible, and those rules are applied to that
        // strategy.
        public IAutoCenterResult CalculateAutoCenterStrategy<T>(bool softVisible, bool averageVisible, bool loudVisible, bool maxOutputVisible, Func<MecoModelInputSource> getModelInput) where T : IModelSpectrums
        {
            AutoCenterStrategyBase autoCenterStrategy = this._fittingModel.CalculateAutoCenterStrategy<T>(getModelInput);

            // Create a visibility criteria.
            AutoCenterResponseVisibilityCriteria criteria = new AutoCenterResponseVisibilityCriteria(
                softVisible,
                averageVisible,
                loudVisible,
                maxOutputVisible);

            // Apply visibility criteria.
            autoCenterStrategy.ApplyCriteriaRules(criteria);

            // The same strategy object, now filtered by the visibility rules, is returned as the
            // result.
            return autoCenterStrategy;
        }

        #endregion

        #region IFirmwareUpgradeProvider

        // The null-conditional chain yields null when either the data manager or the update
        // manager is absent.
        public ILongRunningProcessRunner FirmwareDownloader
        {
            get { return this._fittingModel.FittingDataManager?.FirmwareUpdateManager?.FirmwareUpdateRunner; }
        }

        // Unlike FirmwareDownloader, these methods dereference the data manager and update manager
        // directly, so both must exist before they are called.
        public void BeginFirmwareUpdate(FittingSide side)
        {
            this._fittingModel.FittingDataManager.FirmwareUpdateManager.BeginFirmwareUpdate(side);
        }

        public IProductUpdatePath GetUpgradeInfo(Side side)
        {
            return this._fittingModel.FittingDataManager.FirmwareUpdateManager.GetUpdateInfo(side);
        }

        public bool IsFirmwareUpdateAvailable(FittingSide side)
        {
            return this._fittingModel.FittingDataManager.FirmwareUpdateManager.IsFirmwareUpdateAvailable(side);
        }

        #endregion

        #region IReceiverChangeCompletedProvider Members

        public event EventHandler ReceiverChangeCompleted
        {
            add { this._fittingModel.FittingDataManager.ReceiverChangeCompleted += value; }
            remove { this._fittingModel.FittingDataManager.ReceiverChangeCompleted -= value; }
        }

        #endregion        

        #region IBinauralCompatibilityProvider Members

        // Read live from the model on every access.
        public bool IsBinaurallyIncompatible
        {
            get { return this._fittingModel.BinauralCircuitsIncompatible; }
        }

        // Raised from FittingModel_CurrentMemoryEnvironmentChanged, and only while IsActive is
        // true.
        public event EventHandler CurrentMemoryEnvironmentChanged;

        #endregion

        #region IWinningTranslatedSynonymProvider Members

        // Forwards both arguments unchanged; normalized defaults to false.
        public string GetWinningTranslatedSynonym(Synonyms synonym, bool normalized = false)
        {
            return this._fittingModel.FittingDataManager.GetWinningTranslatedSynonym(synonym, normalized);
        }

        #endregion

        #region IBestFitProvider Members

        // The overload without a side calls the model's DoBestFit. The side-specific overload goes
        // through TryExecuteBestFit instead.
        public void DoBestFit(BestFitMode mode)
        {
            this._fittingModel.DoBestFit(mode);
        }

        public void DoBestFit(FittingSide side, BestFitMode mode)
        {
            this._fittingModel.TryExecuteBestFit(side, mode);
        }

        #endregion

        #region IRealTimeProvider Members

        // Returns null when the model has no data manager; every capture member below checks this.
        public RealTimeCaptureManager CaptureManager_GetCaptureManager()
        {
            return _fittingModel.FittingDataManager?.RealTimeCaptureManager;
        }

        // Capture preconditions are gathered fresh on each call. If no driver is produced, nothing
        // is tracked or captured; otherwise the tracking record is written before the snapshot is
        // taken.
        public void CaptureManager_CaptureSnapshot()
        {
            RealTimeCaptureManager captureManager = this.CaptureManager_GetCaptureManager();
            if (captureManager == null) { return; }

            RealTimeCaptureDriver captureDriver = captureManager.GetNewCaptureDriver(RealTimeCaptureGraphics.GetRealTimeCapturePreconditions());
            if (captureDriver != null)
            {
                TrackData.SpeechMappingRealTimeCurvesCaptured("Snapshot");
                captureDriver.CaptureSnapshot();
            }

        }

        // Flips the current over-time state, so two calls return it to where it started. The
        // tracking record is written for both switching on and switching off.
        public void CaptureManager_ToggleRealTimeCaptureOverTime()
        {
            RealTimeCaptureManager captureManager = this.CaptureManager_GetCaptureManager();
            if (captureManager != null)
            {
                TrackData.SpeechMappingRealTimeCurvesCaptured("Over Time");

                captureManager.SetCaptureOverTimeActive(
                    active: !captureManager.IsCaptureOverTimeActive,
                    captureConditions: RealTimeCaptureGraphics.GetRealTimeCapturePreconditions());
            }
        }

        // The capture manager is resolved when the handler is added or removed. If there is none
        // at that moment the handler is silently dropped, and a handler added to one manager stays
        // on it even if the data manager later provides another.
        public event EventHandler CaptureManager_CaptureOverTimeActiveChanged
        {
            add { if (this.CaptureManager_GetCaptureManager() != null) { this.CaptureManager_GetCaptureManager().CaptureOverTimeActiveChanged += value; } }
            remove { if (this.CaptureManager_GetCaptureManager() != null) { this.CaptureManager_GetCaptureManager().CaptureOverTimeActiveChanged -= value; } }
        }

        public event EventHandler CaptureManager_CaptureCompositeBulkReplacementCompleted
        {
            add { var captureManager = this.CaptureManager_GetCaptureManager(); if (captureManager != null) { captureManager.CaptureCompositeBulkReplacementCompleted += value; } }
            remove { var captureManager = this.CaptureManager_GetCaptureManager(); if (captureManager != null) { captureManager.CaptureCompositeBulkReplacementCompleted -= value; } }
        }

        // Comparing with == true turns a null active view, or one that is not an IFittingView,
        // into false.
        public bool IsCurrentViewSoundView()
        {
            IFittingView fittingView = AppController.Instance.ActiveView as IFittingView;
            return fittingView?.IsViewType(FittingViewType.SoundView) == true;
        }

        // Resolved again on every access from the active view. It is non-null only when that view
        // is a FittingDirectorView whose controller is a ProFitFittingController, so switching
        // views changes which mediator the members below reach.
        private ProFit.Application.Main.RealTimeCapture.RealTimePresentationMediator RealTimePresentationMediator
        {
            get
            {
                if (AppController.Instance.ActiveView is FittingDirectorView)
                {
                    FittingDirectorView fittingDirectorView = AppController.Instance.ActiveView as FittingDirectorView;
                    if (fittingDirectorView.Controller is ProFitFittingController)
                    {
                        return (fittingDirectorView.Controller as ProFitFittingController).RealTimePresentationMediator;
                    }
                }
                return null;
            }
        }

        // These mediator-backed flags all compare with == true, so a missing mediator reads as
        // false.
        public bool CurrentViewSupportsSpeechMappingMenu
        {
            get { return this.RealTimePresentationMediator?.CurrentViewSupportsSpeechMappingMenu == true; }
        }

        public bool CurrentViewSupportsSpeechMapping
        {
            get { return this.RealTimePresentationMediator?.CurrentViewSupportsSpeechMapping == true; }
        }

        public bool Mediator_IsRealTimeViewPresented
        {
            get { return this.RealTimePresentationMediator?.IsRealTimeViewPresented == true; }
        }

        public void Mediator_SetRealTimeViewPresented(bool isPresented)
        {
            this.RealTimePresentationMediator?.SetRealTimeViewPresented(isPresented);
        }

        public bool Mediator_IsRealTimePresentationAvailable
        {
            get { return this.RealTimePresentationMediator?.IsRealTimePresentationAvailable == true; }
        }

        public bool Mediator_RealTimeIsRunning
        {
            get { return this.RealTimePresentationMediator?.RealTimeServiceIsRunning == true; }
        }

        // The side or sides whose real-time status satisfies IsRunning, or FittingSide.None when
        // there is no mediator.
        public FittingSide Mediator_RealTimeRunningSide
        {
            get { return this.RealTimePresentationMediator?.RealTimeDataStatus.GetTrueSide(s => s.IsRunning()) ?? FittingSide.None; }
        }

        public FittingSide Mediator_IsRealTimeIgnoredSide
        {
            get { return this.RealTimePresentationMediator?.RealTimeIgnoredSide ?? FittingSide.None; }
        }

        public bool Mediator_IsRealTimeRequested
        {
            get { return this.RealTimePresentationMediator?.IsRealTimeRequested == true; }
        }

        // Start and stop do nothing when no mediator is reachable from the active view.
        public void StartRealTimeData()
        {
            this.RealTimePresentationMediator?.StartRealTimeData();
        }

        public void StopRealTimeData()
        {
            this.RealTimePresentationMediator?.StopRealTimeData();
        }

        // Like the capture-manager events, the mediator is looked up at add or remove time.
        // Handlers added while no suitable view is active are dropped, and handlers stay on the
        // mediator that was current when they were added.
        public event EventHandler Mediator_RealTimeViewPresentedChanged
        {
            add { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimeViewPresentedChanged += value; } }
            remove { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimeViewPresentedChanged -= value; } }
        }

        public event EventHandler Mediator_RealTimePresentationAvailableChanged
        {
            add { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimePresentationAvailableChanged += value; } }
            remove { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimePresentationAvailableChanged -= value; } }
        }

        public event EventHandler Mediator_RealTimeRunningChanged
        {
            add { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimeViewRunningChanged += value; } }
            remove { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimeViewRunningChanged -= value; } }
        }

        public event EventHandler Mediator_RealTimePresentationRulesChanged
        {
            add { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimePresentationRulesChanged += value; } }
            remove { if (this.RealTimePresentationMediator != null) { this.RealTimePresentationMediator.RealTimePresentationRulesChanged -= value; } }
        }

        // Calls the callback exactly twice, with PureTones first and OneOctave second. Each call
        // passes the enum's integer value and its translated label; these integers are the values
        // DisplayManager_DisplayStyle accepts.
        public void EnumerateDisplayStyles(Action<int, string> callback)
        {
            callback((int)SoundViewDisplayStyle.PureTones, UITranslator.GetString(ProFitStringKeys.TargetManagementToneLevels));
            callback((int)SoundViewDisplayStyle.OneOctave, UITranslator.GetString(ProFitStringKeys.RealTimeCaptureOneOctDisplayOption));
        }

        // -1 marks a missing display manager on read. Writing -1 back is ignored, so a binding
        // that round-trips the "none" value changes nothing; any other integer is cast to
        // SoundViewDisplayStyle and stored when a display manager exists.
        public int DisplayManager_DisplayStyle
        {
            get { return this.RealTimeDisplayManager != null ? (int)this.RealTimeDisplayManager.DisplayStyle : -1; }
            set
            {
                if (value == -1) return;
                if (this.RealTimeDisplayManager != null && value != -1)
                {
                    this.RealTimeDisplayManager.DisplayStyle = (SoundViewDisplayStyle)value;
                }
            }
        }

        // The option list from the latest DisplayManager_GetDisplayOptions call. It is replaced on
        // every call and cleared together with the facade.
        private List<DisplayOptionInfo> _displayOptionInfoList;

        // A preferences facade created with each option list. The Soft, Average and Loud
        // availability checks read their target levels from it when evaluated.
        private TargetTabUserPreferencesFacade _targetTabUserPreferencesFacade;

        // Clears both fields only when the facade is set; the list and the facade are always
        // assigned and cleared as a pair.
        public void DisplayManager_FreeDisplayOptions()
        {
            if (_targetTabUserPreferencesFacade != null)
            {
                _targetTabUserPreferencesFacade = null;
                _displayOptionInfoList = null;
            }
        }

        // Builds a fresh list on each call, discarding any earlier one. The list has five entries
        // in this order: Pta, Soft, Average, Loud, MaxOutput. The same instance is kept in
        // _displayOptionInfoList.
        public IEnumerable<DisplayOptionInfo> DisplayManager_GetDisplayOptions()
        {
            if (_displayOptionInfoList != null)
            {
                this.DisplayManager_FreeDisplayOptions();
            }

            // The facade is created before the list because the Soft, Average and Loud
            // availability lambdas read this field when they are evaluated, not when they are
            // built.
            this._targetTabUserPreferencesFacade = new TargetTabUserPreferencesFacade();

            // The third argument of each entry is an availability check. Pta is always available;
            // Soft, Average and Loud need a target level other than -1 and an override flag that
            // reads false. With no display manager, ?. yields null and null == false is false, so
            // those entries and MaxOutput report unavailable.
            this._displayOptionInfoList = new List<DisplayOptionInfo>()
            {
                new DisplayOptionInfo(
                    DisplayOption.Pta,
                    UITranslator.GetString(ProFitStringKeys.RealTimeCaptureThresholdCurvesDisplayOption),
                    () => true,
                    DisplayManager_IsCurveShown,
                    DisplayManager_ShowCurve),

                new DisplayOptionInfo(
                    DisplayOption.Soft,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.RealTimeCaptureSoftTargetsAndResponseDisplayOptions), RateLevelTreble.Soft.GetLabel()),
                    () => this._targetTabUserPreferencesFacade.TargetLevelSoft != -1 && RealTimeDisplayManager?.OverrideShowSoftOn == false,
                    DisplayManager_IsCurveShown,
                    DisplayManager_ShowCurve),

                new DisplayOptionInfo(
                    DisplayOption.Average,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.RealTimeCaptureAverageTargetsAndResponseDisplayOptions), RateLevelTreble.Average.GetLabel()),
                    () => this._targetTabUserPreferencesFacade.TargetLevelMedium != -1 && RealTimeDisplayManager?.OverrideShowAverageOn == false,
                    DisplayManager_IsCurveShown,
                    DisplayManager_ShowCurve),

                new DisplayOptionInfo(
                    DisplayOption.Loud,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.RealTimeCaptureLoudTargetsAndResponseDisplayOptions), RateLevelTreble.Loud.GetLabel()),
                    () => this._targetTabUserPreferencesFacade.TargetLevelLoud != -1 && RealTimeDisplayManager?.OverrideShowLoudOn == false,
                    DisplayManager_IsCurveShown,
                    DisplayManager_ShowCurve),

                new DisplayOptionInfo(
                    DisplayOption.MaxOutput,
                    UITranslator.GetString(ProFitStringKeys.RealTimeCaptureMaxOutputCurvesDisplayOption),
                    () => RealTimeDisplayManager?.OverrideShowMaxOutputOn == false,
                    DisplayManager_IsCurveShown,
                    DisplayManager_ShowCurve),
            };

            return this._displayOptionInfoList;
        }

        // Subscription reaches the display manager of the mediator current at add time; with none,
        // the handler is dropped.
        public event EventHandler DisplayManager_SoundViewDisplayStyleChanged
        {
            add { if (RealTimeDisplayManager != null) { this.RealTimeDisplayManager.SoundViewDisplayStyleChanged += value; } }
            remove { if (RealTimeDisplayManager != null) { this.RealTimeDisplayManager.SoundViewDisplayStyleChanged -= value; } }
        }

        public event EventHandler DisplayManager_SoundViewDisplayOptionsChanged
        {
            add { if (RealTimeDisplayManager != null) { this.RealTimeDisplayManager.SoundViewDisplayOptionsChanged += value; } }
            remove { if (RealTimeDisplayManager != null) { this.RealTimeDisplayManager.SoundViewDisplayOptionsChanged -= value; } }
        }

        // Null whenever the mediator is null, so it depends on the active view in the same way.
        private IRealTimeDisplayManager RealTimeDisplayManager
        {
            get { return RealTimePresentationMediator?.RealTimeDisplayManager; }
        }

        // Maps each of the five options to its display-manager flag. It returns false when there
        // is no display manager or for any option not listed.
        private bool DisplayManager_IsCurveShown(DisplayOption displayOption)
        {
            var displayManager = RealTimeDisplayManager;
            if (displayManager == null) return false;
            switch (displayOption)
            {
                case DisplayOption.Pta:
                    return displayManager.ShowAudiometricThresholdCurves;
                case DisplayOption.Soft:
                    return displayManager.ShowSoftTargetsAndResponseCurves;
                case DisplayOption.Average:
                    return displayManager.ShowAverageTargetsAndResponseCurves;
                case DisplayOption.Loud:
                    return displayManager.ShowLoudTargetsAndResponseCurves;
                case DisplayOption.MaxOutput:
                    return displayManager.ShowMaxOutputCurves;
            }
            return false;
        }

        // The setter counterpart of DisplayManager_IsCurveShown. It does nothing when there is no
        // display manager or the option is not one of the five.
        private void DisplayManager_ShowCurve(DisplayOption displayOption, bool display)
        {
            var displayManager = RealTimeDisplayManager;
            if (displayManager == null) return;
            switch (displayOption)
            {
                case DisplayOption.Pta:
                    displayManager.ShowAudiometricThresholdCurves = display;
                    break;
                case DisplayOption.Soft:
                    displayManager.ShowSoftTargetsAndResponseCurves = display;
                    break;
                case DisplayOption.Average:
                    displayManager.ShowAverageTargetsAndResponseCurves = display;
                    break;
                case DisplayOption.Loud:
                    displayManager.ShowLoudTargetsAndResponseCurves = display;
                    break;
                case DisplayOption.MaxOutput:
                    displayManager.ShowMaxOutputCurves = display;
                    break;
            }
        }

        #endregion

        #region ICloudFitting Members

        // Imported under the "InnerSideProvider" contract, which this class also exports. Because
        // the part is shared, the import can resolve to this same instance. AllowRecomposition
        // lets MEF replace it later.
        [Import("InnerSideProvider", AllowRecomposition = true)]
        private ICurrentSideProvider _InnerSideProvider;

        public ICurrentSideProvider CurrentSideProvider
        {
            // If MEF left the field null, the first read stores and returns this object, so later
            // reads return this too until the setter or a recomposition assigns another provider.
            get { return this._InnerSideProvider ?? (this._InnerSideProvider = this); }
            set { this._InnerSideProvider = value; }
        }

        // This property and the similar ones below return this same object typed as a different
        // interface.
        public IIsActive IsActiveService
        {
            get { return this; }
        }

        public FittingDataManager FittingDataManager
        {
            get { return this._fittingModel.FittingDataManager; }
        }

        public IFittingInstrument LeftInstrument
        {
            get { return this._fittingModel.LeftFittingInstrument; }
        }

        public IFittingInstrument RightInstrument
        {
            get { return this._fittingModel.RightFittingInstrument; }
        }

        public IReadOnlyPair<IFittingInstrument> Instruments
        {
            get { return this._fittingModel.FittingInstruments; }
        }

        public IReadOnlyPair<IFittingInstrument> SupportedInstruments
        {
            get { return this._fittingModel.SupportedFittingInstruments; }
        }

        public IFittingInstrument GetAFittingInstrument()
        {
            // Only Left selects the left instrument; Right and every other side value, including
            // both sides or none, return the right instrument.
            return this.CurrentSide == FittingSide.Left ? this.LeftInstrument : this.RightInstrument;            
        }

        public INavigationServices NavigationServices
        {
            get { return this; }
        }

        public IEventTransactionManager EventTransactionManager
        {
            get { return this; }
        }

        public IBinauralCompatibilityProvider BinauralCompatibilityProvider
        {
            get { return this; }
        }

        public ICloudFitting CloudFitting
        { 
            get { return this; }
        }

        // Asks the model directly on each call; nothing is cached here.
        public bool SupportsFeature(FittingFeatures feature)
        {
            return this._fittingModel.SupportsFeature(feature);
        }

        #endregion
        #region IEditHALockCodeKey
        // Runs the general preferences menu command with a null parameter.
        public void EditHALockCodeKey()
        {
            ProFit.Application.Main.Menu.MenuManager.Instance.GetCommand(ProFit.Application.Main.Menu.MenuItemId.Preferences_General).Execute(null);
        }
        #endregion

        #region ISuspendGraphAutoCentering members
        // Applies only while the active controller is a ProFitFittingController. Otherwise the
        // getter returns false and the setter does nothing.
        public bool IsGraphAutoCenteringSuspended
        {
            get { return AppController.Instance.ActiveController is ProFitFittingController fittingController ? fittingController.IsGraphAutoCenteringSuspended : false; }
            set { if (AppController.Instance.ActiveController is ProFitFittingController fittingController) fittingController.IsGraphAutoCenteringSuspended = value; }
        }
        #endregion


        #region IUndoService members
        // Both undo and redo events subscribe through GlobalFittingData.Instance.UndoMgr, while
        // the state flags and the Undo and Redo operations below go through UndoRedoManager.
        public event EventHandler UndoStackChanged
        {
            add { GlobalFittingData.Instance.UndoMgr.UndoStackChanged += value; }
            remove { GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= value; }
        }


        public event EventHandler RedoStackChanged
        {
            add { GlobalFittingData.Instance.UndoMgr.RedoStackChanged += value; }
            remove { GlobalFittingData.Instance.UndoMgr.RedoStackChanged -= value; }
        }


        public bool UndoItemsExist { get { return UndoRedoManager.UndoItemsExist; } }
        public bool RedoItemsExist { get { return UndoRedoManager.RedoItemsExist; } }
        public bool IsUndoInProcess { get { return UndoRedoManager.IsUndoInProcess; } }
        public bool IsRedoInProcess { get { return UndoRedoManager.IsRedoInProcess; } }

        // The index is passed to UndoRedoManager unchanged; this method adds no range check of its
        // own.
        public void Undo(int index)
        {
            UndoRedoManager.Undo(index);
        }


        public void Redo(int index)
        {
            UndoRedoManager.Redo(index);
        }
        #endregion


        #region IMediaPlayerService
        // Every media-player member forwards to the MediaPlayerManager singleton and holds no
        // state here.
        public bool MediaPlayerShowing
        {
            get { return MediaPlayerManager.Instance.IsMediaPlayerShowing; }
        }

        public void DoPlayFromExpertAssistant(string audioFileID, bool showMediaPlayerDialog)
        {
            MediaPlayerManager.Instance.ShowFromExpertAssistant(audioFileID, showMediaPlayerDialog);
        }

        // Passes the sequence as given, so its order is the order handed to the media player.
        public void PlaySoundsSequentially(IEnumerable<string> wavFilePaths)
        {
            MediaPlayerManager.Instance.PlaySoundsSequentially(wavFilePaths);
        }
        #endregion

        #region IWirelessFeatureStateProvider members

        // Returns this same object as its own wireless-feature provider.
        public IWirelessFeatureStateProvider WirelessFeatureStateProvider { get { return this; } }

        #region SCIF members
        // ISCIFStateProvider members
        public event EventHandler ScifStateChanged;

        // ScifStateChanged and IsPatientBleBlockedChanged are raised only from the model handlers
        // below, and only while IsActive is true.
        public event EventHandler IsPatientBleBlockedChanged;

        // These SCIF and BLE-blocking values are read live from the model, so they remain readable
        // even while inactive, when no change events arrive.
        public bool IsScifEnabled
        {
            get { return this._fittingModel.IsScifEnabled; }
        }

        public bool IsScifAllowed
        {
            get { return this._fittingModel.IsScifAllowed; }
        }

        public ScifCompatibility ScifCompatibility
        {
            get { return this._fittingModel.ScifCompatibility; }
        }

        public bool IsPatientBleBlockedAvailable
        {
            get { return this._fittingModel.IsPatientBleBlockedAvailable; }
        }

        public bool IsPatientBleBlocked
        {
            get { return this._fittingModel.IsPatientBleBlocked; }
        }

        // Re-raises with this object as sender, so listeners never receive the model as sender.
        private void FittingModel_IsPatientBleBlockedChanged(object sender, EventArgs e)
        {
            this.IsPatientBleBlockedChanged?.Invoke(this, EventArgs.Empty);
        }

        // Like the BLE handler, this runs only while subscribed during activation and re-raises
        // with this object as sender.
        private void FittingModel_ScifStateChanged(object sender, EventArgs e)
        {
            this.ScifStateChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #endregion
    }
}
