/*
 * Builds one view model per composite indicator model for the instruments being fitted, picking
 * the concrete view-model class from the model's runtime type and the device's features. It also
 * keeps at most one child as the active, selected indicator. Selection flows both ways: a child
 * whose IsSelected turns true becomes ActiveIndicator, and the container's own IsSelected is
 * pushed down to the active child. Child property listeners and the side-change and undo-stack
 * subscriptions are attached in SetActive and detached in SetInactive, so those calls must come in
 * pairs. Dispose passes through to each child once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using UndoMgr = ProFit.Application.FittingLogicCore.GlobalFittingData;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// NonShared creation means each MEF import receives its own container instance with its own
    /// set of child indicators.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CompositeIndicatorContainerViewModel : AdjustmentFittingViewModel, System.IDisposable
    {
        /// <summary>
        /// Mirrors the active child's selection; it is only true while some child is active and
        /// selected.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// Null until a child first reports IsSelected as true, and it is never reset to null
        /// afterwards.
        /// </summary>
        private CompositeIndicatorViewModel _activeIndicator;
        /// <summary>
        /// Guards Dispose so that repeated calls dispose the children only once.
        /// </summary>
        private bool _disposed;

        public IGenerateToneSequenceProvider GenerateToneSequenceProvider { get; private set; }
        public ICommunicationsServiceProvider CommunicationsServiceProvider { get; private set; }

        [ImportingConstructor]
        public CompositeIndicatorContainerViewModel(IGenerateToneSequenceProvider generateToneSequenceProvider,
                                                    ICommunicationsServiceProvider communicationsServiceProvider,
                                                    IFittingViewModelContext context,
                                                    ICurrentSideProvider currentSideProvider,
                                                    IMediaPlayerService mediaPlayerService)
            : base(context)
        {
            GenerateToneSequenceProvider = generateToneSequenceProvider;
            CommunicationsServiceProvider = communicationsServiceProvider;

            // The indicator set comes from the base class's SupportedInstruments, so the list
            // reflects the instruments available when the container is constructed.
            var indicatorAttributesContainer = new IndicatorAttributesContainer(SupportedInstruments);
            var indicatorViewModelsContainerModel = new CompositeIndicatorContainerModel(indicatorAttributesContainer);

            // The projection runs once at construction because of ToList. Null results are dropped
            // by the Where filter, so CompositeIndicators holds only the view models actually
            // created. The type checks run in order and the first match wins, so a model type
            // matching none of them falls through to the CROS check and then to the generic
            // multi-indicator view model.
            CompositeIndicators = indicatorViewModelsContainerModel.CompositeIndicatorModels.Select<CompositeIndicatorModel, CompositeIndicatorViewModel>(indicatorViewModelType =>
            {
                if (indicatorViewModelType is EnablePlusVolumeIndicatorModel enablePlusVolumeIndicatorModel)
                {
                    return new EnablePlusVolumeIndicatorViewModel(enablePlusVolumeIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context);
                }

                if (indicatorViewModelType is FallManagementIndicatorModel fallManagementIndicatorModel)
                {
                    // The fall-management model's IsManualAlert flag chooses between the manual
                    // and the automatic view model for the same model type.
                    return fallManagementIndicatorModel.IsManualAlert
                        ? new ManualFallManagementIndicatorViewModel(fallManagementIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context)
                        : new AutomaticFallManagementIndicatorViewModel(fallManagementIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context);
                }

                if (indicatorViewModelType is PersonalVoiceAssistantIndicatorModel personalVoiceAssistantIndicatorModel)
                {
                    // Returning null here when the UI configuration lacks the
                    // PersonalVoiceAssistant feature removes this indicator entirely, because
                    // nulls are filtered out after the projection.
                    return UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.PersonalVoiceAssistant)
                        ? new PersonalVoiceAssistantIndicatorViewModel(personalVoiceAssistantIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context)
                        : null;
                }

                if (indicatorViewModelType is TuningAssistantIndicatorModel tuningAssistantIndicatorModel)
                {
                    // When the current instrument's hearing aid is not Bluetooth-to-mobile, the
                    // tuning-assistant model is shown with the generic multi-indicator view model
                    // instead of its dedicated one.
                    return ProFit.Framework.Utils.FeatureUtils.IsBluetoothToMobileDevice(GetACurrentFittingInstrument().VirtualHearingAid)
                        ? new TuningAssistantIndicatorViewModel(tuningAssistantIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context)
                        : new CompositeMultiIndicatorViewModel(tuningAssistantIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context);
                }
                
                if (indicatorViewModelType is OfflineModeIndicatorModel offlineModeIndicatorModel)
                {
                    return new OfflineModeIndicatorViewModel(offlineModeIndicatorModel, generateToneSequenceProvider, mediaPlayerService, context);
                }

                if (indicatorViewModelType is VolumeControlIndicatorModel volumeControlIndicatorModel)
                {
                    // Volume control, tinnitus and balance models all share
                    // VolumeControlIndicatorViewModel. Only the IndicatorGroup argument differs,
                    // which tells the shared view model which group it represents.
                    return new VolumeControlIndicatorViewModel(volumeControlIndicatorModel,
                                                               generateToneSequenceProvider,
                                                               mediaPlayerService,
                                                               context, IndicatorGroup.MediaVolumeControl);
                }
                if (indicatorViewModelType is TinnitusIndicatorModel tinnitusIndicatorModel)
                {
                    return new VolumeControlIndicatorViewModel(tinnitusIndicatorModel,
                                                               generateToneSequenceProvider,
                                                               mediaPlayerService,
                                                               context, IndicatorGroup.Tinnitus);
                }

                if (indicatorViewModelType is BalanceIndicatorModel balanceIndicatorModel)
                {
                    return new VolumeControlIndicatorViewModel(balanceIndicatorModel,
                                                               generateToneSequenceProvider,
                                                               mediaPlayerService,
                                                               context, IndicatorGroup.Balance);
                }
                else if (indicatorViewModelType is not null && ShouldDisplayTransmitterAndReceiverIndicators(indicatorViewModelType))
                {
                    // Reached only for model types not matched above, when the current device is a
                    // CROS transmitter and the indicator event has a post cue for that
                    // transmitter.
                    return new QuebecCROSIndicatorViewModel(indicatorViewModelType,
                                                            generateToneSequenceProvider,
                                                            mediaPlayerService,
                                                            context);
                }
                else
                {
                    // Default for every remaining model type, including models for which the CROS
                    // condition is false.
                    return new CompositeMultiIndicatorViewModel(indicatorViewModelType,
                                                                generateToneSequenceProvider,
                                                                mediaPlayerService,
                                                                context);
                }
            }).Where(f => f is not null).ToList();
        }

        /// <summary>
        /// Returns true only when all three hold: the current instrument has a CROS feature
        /// component, its device type is Transmitter, and the indicator's event has a post cue for
        /// a CROS transmitter. A null VirtualHearingAid makes the null-conditional lookup yield
        /// null, so the result is false.
        /// </summary>
        private bool ShouldDisplayTransmitterAndReceiverIndicators(CompositeIndicatorModel indicatorViewModelType)
        {
            PRINOZO.VirtualFitting.Features.CROS.ICrosFeature crosDevicesFeature = GetACurrentFittingInstrument().VirtualHearingAid?.GetComponent<PRINOZO.VirtualFitting.Features.CROS.ICrosFeature>();
            return crosDevicesFeature is not null && 
                   crosDevicesFeature.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.Transmitter &&
                   indicatorViewModelType.IndicatorEvent.HasPostCueForCrosTransmitter;
        }

        /// <summary>
        /// Listens to every child while the container is active. A child turning selected becomes
        /// ActiveIndicator, and a child turning unselected clears the container's IsSelected. For
        /// example, if child A is active and child B is selected, A is first deselected, then B
        /// becomes active, and finally the container re-reads B's true state.
        /// </summary>
        private void CompositeIndicatorViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                CompositeIndicatorViewModel compositeIndicatorViewModel = (CompositeIndicatorViewModel)sender;
                if (compositeIndicatorViewModel.IsSelected)
                {
                    ActiveIndicator = compositeIndicatorViewModel;
                }
                else
                {
                    // The IsSelected setter also writes false back to ActiveIndicator, but only
                    // when the container value actually changes, so an already-false container
                    // does nothing here.
                    IsSelected = false;
                }
            }
        }

        /// <summary>
        /// A side change can alter what the bindings show, so the three container properties are
        /// re-announced.
        /// </summary>
        private void CurrentSideProvider_CurrentSideChanged(object sender, System.EventArgs e)
        {
            this.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// An undo or redo can change adjustment values behind the bindings, so the same
        /// re-announcement is triggered.
        /// </summary>
        private void UndoMgr_UndoStackChanged(object sender, System.EventArgs e)
        {
            this.RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Every child is subscribed and marked active before the global events are hooked.
        /// SetInactive undoes exactly these steps, so this method must not be called twice without
        /// an intervening SetInactive or handlers would be attached twice.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            foreach (CompositeIndicatorViewModel indicatorViewModel in this.CompositeIndicators)
            {
                indicatorViewModel.PropertyChanged += this.CompositeIndicatorViewModel_PropertyChanged;
                indicatorViewModel.IsActive = true;
            }

            // The handler is removed again in SetInactive using a new delegate over the same
            // method, which delegate equality treats as the same handler.
            this.ViewModelContext.CurrentSideProvider.CurrentSideChanged += new System.EventHandler(this.CurrentSideProvider_CurrentSideChanged);
            // UndoMgr is an alias for GlobalFittingData, so this subscribes to the shared undo
            // manager owned by that singleton.
            UndoMgr.Instance.UndoMgr.UndoStackChanged += new System.EventHandler(this.UndoMgr_UndoStackChanged);
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            foreach (CompositeIndicatorViewModel indicatorViewModel in this.CompositeIndicators)
            {
                indicatorViewModel.PropertyChanged -= this.CompositeIndicatorViewModel_PropertyChanged;
                indicatorViewModel.IsActive = false;
            }

            this.ViewModelContext.CurrentSideProvider.CurrentSideChanged -= new System.EventHandler(this.CurrentSideProvider_CurrentSideChanged);
            UndoMgr.Instance.UndoMgr.UndoStackChanged -= new System.EventHandler(this.UndoMgr_UndoStackChanged);
        }

        /// <summary>
        /// Only raises change notifications so bound views re-read IsSelected, CompositeIndicators
        /// and ActiveIndicator. No state is recomputed here.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            this.OnPropertyChanged("IsSelected");
            this.OnPropertyChanged("CompositeIndicators");
            this.OnPropertyChanged("ActiveIndicator");
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set { 
                // Changing the container's selection forwards the new value to the active child,
                // if any. When no child is active yet, only the container's flag changes.
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    if (this.ActiveIndicator != null)
                    {
                        this.ActiveIndicator.IsSelected = this._isSelected;
                    }
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Fixed at construction and never replaced, so the children subscribed in SetActive are
        /// the same ones unsubscribed in SetInactive and disposed in Dispose.
        /// </summary>
        public IEnumerable<CompositeIndicatorViewModel> CompositeIndicators { get; }

        public CompositeIndicatorViewModel ActiveIndicator
        {
            get 
            { 
                return this._activeIndicator; 
            }
            private set
            {
                // The previous indicator is deselected before the field is replaced. A re-entrant
                // IsSelected=false raised from its change notification therefore still targets the
                // old indicator, not the new one.
                if (this._activeIndicator != value)
                {
                    if (this._activeIndicator != null)
                    {
                        this._activeIndicator.IsSelected = false;
                    }

                    this._activeIndicator = value;
                    this.OnPropertyChanged("ActiveIndicator");
                    this.RefreshAdjustmentViewModels();
                }

                // Runs even when the assigned value is the current one, so the container's
                // IsSelected always ends matching the active child's state, or false when there is
                // none.
                this.IsSelected = this._activeIndicator?.IsSelected ?? false;
            }
        }

        /// <summary>
        /// Pushes the same sound card availability flag to every child indicator. It does not
        /// depend on whether the container is active.
        /// </summary>
        public void SetSoundCardAvailable(bool availiable)
        {
            foreach (var indicator in CompositeIndicators)
            {
                indicator.IsSoundCardAvailable = availiable;
            }
        }

        /// <summary>
        /// Disposes each child once. Event subscriptions made in SetActive are left to SetInactive.
        /// </summary>
        public void Dispose()
        {
            if (!this._disposed)
            {
                this._disposed = true;

                foreach (var indicator in this.CompositeIndicators)
                {
                    indicator.Dispose();
                }
            }
        }
    }
}
