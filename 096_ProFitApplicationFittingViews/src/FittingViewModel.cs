/*
 * Shared base for fitting-screen view models. It exposes the current side, the CROS transmitter
 * state and per-side instrument information, all read through the injected context. The side
 * itself is stored in the context's side provider, so view models sharing that provider read and
 * write one value. While active, it listens to the provider's side changes, each instrument's
 * receiver change completion and the wireless feature state, and rebuilds the left and right
 * instrument info view models on those events. SetActive and SetInactive add and remove these
 * handlers, so calls to them must alternate.
 */
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Application.FittingViews.SideButtonControl;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Controls.General.WPF;
using System;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews
{

    /// <summary>
    /// Base class for all view models on the Fitting Screen.
    /// </summary>
    public class FittingViewModel : ViewModelBase
    {
        #region Privates

        private readonly ICurrentSideProvider _currentSideProvider;
        private readonly ICloudFitting _cloudFitting;
        private readonly IFittingViewModelContext _fittingViewModelContext;
        #endregion

        /// <summary>
        /// Context members are cached once here. The instrument info view models are built at once
        /// so bindings have values before the first activation, but side change events are not
        /// subscribed until SetActive.
        /// </summary>
        public FittingViewModel(IFittingViewModelContext context) : base(context.IsActiveService)
        {
            _fittingViewModelContext = context;
            _currentSideProvider = context.CurrentSideProvider;
            _cloudFitting = context.CloudFitting;
            RefreshInstrumentInfoViewModels();
            MuteButtonsViewModel = new MuteButtonsViewModel(context);
        }

        /// <summary>
        /// Instantiates the Left and Right Instrument Information view models.
        /// </summary>
        public void RefreshInstrumentInfoViewModels()
        {
            // New instances are created on every call, so each refresh replaces both properties
            // with objects built from the instruments the context holds at that moment.
            RightInstrumentInfo = new GraphInstrumentInfoViewModel(_fittingViewModelContext.RightInstrument);
            LeftInstrumentInfo = new GraphInstrumentInfoViewModel(_fittingViewModelContext.LeftInstrument);
        }

        #region Events

        public event EventHandler SideChanged;

        #endregion

        #region Properties & Commands

        public virtual FittingSide CurrentSide
        {
            // With no side provider, the getter returns default(FittingSide) and the setter
            // ignores the value, skipping both tracking and notification.
            get => _currentSideProvider?.CurrentSide ?? default;
            set
            {
                if (_currentSideProvider != null)
                {
                    _currentSideProvider.CurrentSide = value;
                    DataTracking.TrackData.TrackSideChanged(value.ToString());
                    OnPropertyChanged(nameof(CurrentSide));
                }
            }
        }

        public virtual FittingSide SupportedSide => _fittingViewModelContext.SupportedInstruments.SupportedSide;

        /// <summary>
        /// False only when the CROS transmitter is on the right and the supported side is not
        /// binaural. For example, transmitter Right with SupportedSide Left gives false. With no
        /// side provider the transmitter side falls back to Right, so the result depends on
        /// SupportedSide alone.
        /// </summary>
        public virtual bool DisplayBinauralToggleButton => CrosTransmitterSide != FittingSide.Right || SupportedSide == FittingSide.Binaural;

        public virtual bool IsNFMICrosDevice
        {
            // Checks the right instrument first, then the left. A missing instrument on either
            // side is skipped by the null-conditional comparison, and the result is true if either
            // one reports the NFMICROS type.
            get
            {
                var rightInstrument = _fittingViewModelContext.RightInstrument;

                if (rightInstrument?.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.NFMICROS)
                    return true;

                var leftInstrument = _fittingViewModelContext.LeftInstrument;
                if (leftInstrument?.CrosDeviceType == PRINOZO.Common.ComponentFramework.Data.CrosDeviceType.NFMICROS)
                    return true;

                else return false;
            }
        }

        /// <summary>
        /// Virtual, so derived view models can return a different value.
        /// </summary>
        public virtual bool IsBinauralSupported => true;

        private ISideButtonDeviceInformationViewModel _rightInstrumentInfo;
        public ISideButtonDeviceInformationViewModel RightInstrumentInfo
        {
            get { return _rightInstrumentInfo; }
            set { SetProperty(ref _rightInstrumentInfo, value); }
        }

        private ISideButtonDeviceInformationViewModel _leftInstrumentInfo;
        public ISideButtonDeviceInformationViewModel LeftInstrumentInfo
        {
            get { return _leftInstrumentInfo; }
            set { SetProperty(ref _leftInstrumentInfo, value); }
        }

        public MuteButtonsViewModel MuteButtonsViewModel { get; set; }

        /// <summary>
        /// Returns the side where the CROS transmitter is programming.
        /// </summary>
        public virtual FittingSide CrosTransmitterSide => _currentSideProvider?.CrosTransmitterSide ?? FittingSide.Right;
        
        public virtual bool ShowCrosTransmitterData => _currentSideProvider?.ShowCrosTransmitterData ?? default;

        /// <summary>
        /// True when the transmitter side is Right or the enum's default value. With no side
        /// provider the fallback of Right also gives true.
        /// </summary>
        public bool SideButtonControlCrosEnabledState => CrosTransmitterSide == FittingSide.Right || CrosTransmitterSide == default(FittingSide);
        
        /// <summary>
        /// Returns false here; derived classes can override it to allow side changes.
        /// </summary>
        public virtual bool AllowSideChange => default;
        #endregion

        #region Methods

        private void BindToCurrentSideChanged()
        {
            if (_currentSideProvider != null)
            {
                _currentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
            }
        }

        private void UnBindFromCurrentSideChanged()
        {
            if (_currentSideProvider != null)
            {
                _currentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;
            }
        }

        /// <summary>
        /// Passes a provider side change on to bindings first, then to SideChanged subscribers.
        /// </summary>
        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CurrentSide));
            OnSideChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Invokes the <see cref="SideChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="EventArgs"/> that provides the event data to the SideChanged event.
        /// </param>
        protected virtual void OnSideChanged(EventArgs e)
        {
            SideChanged?.Invoke(this, e);
        }
        
        /// <summary>
        /// Handlers are attached first and the info view models are then rebuilt. This picks up
        /// changes made while inactive, and later changes arrive through the handlers. The final
        /// notification makes bindings reread a side that may have changed while no handler was
        /// attached.
        /// </summary>
        protected override void SetActive()
        {
            // Instruments without a receiver change side manager are skipped. C# events accept
            // duplicate handlers, so a second SetActive without a SetInactive in between would
            // refresh twice per event.
            foreach(var fi in _fittingViewModelContext.Instruments)
            {
                if (fi.ReceiverChangeSideManager != null)
                {
                    fi.ReceiverChangeSideManager.DeviceReceiverChangeCompleted += OnDeviceReceiverChangeCompleted;
                }
            }
            _fittingViewModelContext.WirelessFeatureStateProvider.ScifStateChanged += WirelessFeaturesManager_ScifStateChanged;
            BindToCurrentSideChanged();
            RefreshInstrumentInfoViewModels();
            OnPropertyChanged(nameof(CurrentSide));
        }
        protected override void SetInactive()
        {
            // ViewModelContext returns the same context that SetActive used, so the same
            // instruments and providers are detached; each removal undoes one matching addition.
            foreach (var fi in ViewModelContext.Instruments)
            {
                if (fi.ReceiverChangeSideManager != null)
                {
                    fi.ReceiverChangeSideManager.DeviceReceiverChangeCompleted -= OnDeviceReceiverChangeCompleted;
                }
            }
            ViewModelContext.WirelessFeatureStateProvider.ScifStateChanged -= WirelessFeaturesManager_ScifStateChanged;
            UnBindFromCurrentSideChanged();
        }
        private void OnDeviceReceiverChangeCompleted(object sender, EventArgs e)
        {
            RefreshInstrumentInfoViewModels();
        }

        private void WirelessFeaturesManager_ScifStateChanged(object sender, EventArgs e)
        {
            RefreshInstrumentInfoViewModels();
        }

        public IFittingViewModelContext ViewModelContext => _fittingViewModelContext;
        /// <summary>
        /// Asks the current side whether it includes the instrument's side, so the answer follows
        /// the provider's value at the time of the call.
        /// </summary>
        protected bool IsInstrumentActive(IFittingInstrument fi) => CurrentSide.IsSideIncluded(fi.Side);
        #endregion

        /// <summary>
        /// False when the context has no cloud fitting service.
        /// </summary>
        public bool IsRemoteFitting => _cloudFitting?.IsRemoteFitting ?? false;
    }
}
