/*
 * Builds the outline of a gain region for one fitting side, as a WPF point collection. When device
 * gain display is on and the current preset is enabled, it takes the max stable gain spectrum, or
 * else the full-on gain spectrum, for the current coupler and turns each frequency/gain pair into
 * a point. SetActive attaches handlers to the display services, the max stable gain provider, the
 * memory index provider and the per-preset directionality, feedback cancellation and environment
 * modes. SetInactive detaches the same handlers. Every one of these events leads to RefreshPoints,
 * which rebuilds the whole collection on the UI dispatcher.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Shared creation policy means one instance is handed to every importer in the container, so
    /// activation and deactivation act on that single instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeviceGainRegionViewModel : BinauralFittingViewModel
    {
        private ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; }

        /// <summary>
        /// Assigned from the instrument only in SetActive and null before the first activation,
        /// which is why IsUsingMaxStableGain reads it with a null check.
        /// </summary>
        private MaxStableGainDataProvider MaxStableGainDataProvider { get; set; }

        /// <summary>
        /// Filled in by MEF after construction, so FittingInstrument cannot be used inside the
        /// constructor.
        /// </summary>
        [Import]
        public FittingSide Side { get; set; }

        [ImportingConstructor]
        public DeviceGainRegionViewModel(IFittingViewModelContext vmContext,
            ICurrentMemoryIndexProvider currentMemoryIndexProvider) : base(vmContext)
        {
            CurrentMemoryIndexProvider = currentMemoryIndexProvider;
        }

        [Import]
        private IShowingDeviceGain ShowingDeviceGainService { get; set; }

        [Import]
        private IShowingGain ShowingGainService { get; set; }

        [Import]
        private ICouplerChanged CouplerChangedService { get; set; }

        /// <summary>
        /// Resolved on every access, so it always follows the current Side.
        /// </summary>
        private IFittingInstrument FittingInstrument => Instruments[Side];

        private bool _showingDeviceGain;
        public bool ShowingDeviceGain
        {
            get
            {
                return _showingDeviceGain;
            }
            set
            {
                // SetProperty returns true only when the value actually changed; IsVisible has no
                // backing field and mirrors this flag, so its change notification is raised here
                // by hand.
                if (SetProperty(ref _showingDeviceGain, value))
                    OnPropertyChanged("IsVisible");
            }
        }

        public FittingGraphViewModel FittingGraphViewModel { get; set; }

        private PointCollection _points;
        public PointCollection Points
        {
            get { return _points; }
            private set
            {
                SetProperty(ref _points, value);
            }
        }

        public bool IsVisible
        {
            get { return ShowingDeviceGain; }
        }

        public bool IsUsingMaxStableGain
        {
            // Gives false both before SetActive has assigned a provider and when the provider
            // reports no max stable gain spectrums.
            get { return MaxStableGainDataProvider?.AreMaxStableGainSpectrumsAvailable ?? false; }
        }

        protected override void SetActive()
        {
            base.SetActive();

            ShowingGainService.ShowingGainChanged += ShowingGainService_ShowingGainChanged;
            CouplerChangedService.CouplerChanged += CouplerChangedService_CouplerChanged;
            // The current value is copied before subscribing so the view starts in step with the
            // service rather than waiting for the next change.
            ShowingDeviceGain = ShowingDeviceGainService.ShowingDeviceGain;
            ShowingDeviceGainService.ShowingDeviceGainChanged += ShowingDeviceGainService_ShowingDeviceGainChanged;

            MaxStableGainDataProvider = FittingInstrument.MaxStableGainDataProvider;
            // The provider has just been swapped in, so bindings to IsUsingMaxStableGain are told
            // to read it again.
            OnPropertyChanged(nameof(IsUsingMaxStableGain));
            MaxStableGainDataProvider.MaxStableGainSpectrumsChanged += MaxStableGainDataProvider_MaxStableGainChanged;
            MaxStableGainDataProvider.FOGSpectrumChanged += MaxStableGainDataProvider_FOGChanged;
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            // Any feature, or the virtual hearing aid itself, may be missing; the null-conditional
            // lookups then yield null and the loop below skips that feature.
            IDirectionalityFeature directionalityFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IDirectionalityFeature>();
            IFeedbackCancellationFeature feedbackCancellationFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();
            IEnvironmentsFeature environmentsFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IEnvironmentsFeature>();

            // Without cloud information the custom-preset flag falls back to false. Handlers go on
            // the mode objects of every editable preset, so a change in any preset refreshes the
            // region, not only a change in the one in use.
            foreach (int presetNumber in PresetUtils.GetAllEditablePresets(FittingInstrument.CloudInformation?.IsCustomPresetLoaded ?? false, FittingInstrument.VirtualHearingAid))
            {
                var directionalMode = directionalityFeature?.FeaturePresets[presetNumber].DirectionalityMode;
                if (directionalMode != null)
                {
                    directionalMode.PositionChanged += DirectionalityMode_PositionChanged;
                }

                var feedbackMode = feedbackCancellationFeature?.FeaturePresets[presetNumber].FeedbackCancellationMode;
                if (feedbackMode != null)
                {
                    feedbackMode.PositionChanged += FeedbackCancellationMode_PositionChanged;
                }

                var environment = environmentsFeature?.FeaturePresets[presetNumber].Environment;
                if (environment != null)
                {
                    environment.PositionChanged += Environment_PositionChanged;
                }
            }

            // Initial build, once all subscriptions are in place.
            RefreshPoints();
        }

        protected override void SetInactive()
        {
            ShowingGainService.ShowingGainChanged -= ShowingGainService_ShowingGainChanged;
            CouplerChangedService.CouplerChanged -= CouplerChangedService_CouplerChanged;
            ShowingDeviceGainService.ShowingDeviceGainChanged -= ShowingDeviceGainService_ShowingDeviceGainChanged;
            MaxStableGainDataProvider.MaxStableGainSpectrumsChanged -= MaxStableGainDataProvider_MaxStableGainChanged;
            MaxStableGainDataProvider.FOGSpectrumChanged -= MaxStableGainDataProvider_FOGChanged;
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            // The same feature and preset lookups as in SetActive are repeated so that handlers
            // are removed from the mode objects they were attached to.
            IDirectionalityFeature directionalityFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IDirectionalityFeature>();
            IFeedbackCancellationFeature feedbackCancellationFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>();
            IEnvironmentsFeature environmentsFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IEnvironmentsFeature>();

            foreach (int presetNumber in PresetUtils.GetAllEditablePresets(FittingInstrument.CloudInformation?.IsCustomPresetLoaded ?? false, FittingInstrument.VirtualHearingAid))
            {
                var directionalMode = directionalityFeature?.FeaturePresets[presetNumber].DirectionalityMode;
                if (directionalMode != null)
                {
                    directionalMode.PositionChanged -= DirectionalityMode_PositionChanged;
                }

                var feedbackMode = feedbackCancellationFeature?.FeaturePresets[presetNumber].FeedbackCancellationMode;
                if (feedbackMode != null)
                {
                    feedbackMode.PositionChanged -= FeedbackCancellationMode_PositionChanged;
                }

                var environment = environmentsFeature?.FeaturePresets[presetNumber].Environment;
                if (environment != null)
                {
                    environment.PositionChanged -= Environment_PositionChanged;
                }
            }

            // Base deactivation runs last, mirroring SetActive, which runs the base first.
            base.SetInactive();
        }

        private void Environment_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.ComponentFramework.Data.EnvironmentName> e)
        {
            RefreshPoints();
        }

        private void FeedbackCancellationMode_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode> e)
        {
            RefreshPoints();
        }

        private void DirectionalityMode_PositionChanged(object sender, PRINOZO.VirtualFitting.Features.Framework.Adjustments.PositionChangedEventArgs<PRINOZO.VirtualFitting.Features.Directionality.DirectionalityMode> e)
        {
            RefreshPoints();
        }

        private void ShowingGainService_ShowingGainChanged(object sender, EventArgs e)
        {
            RefreshPoints();
        }

        private void CouplerChangedService_CouplerChanged(object sender, EventArgs e)
        {
            RefreshPoints();
        }

        private void ShowingDeviceGainService_ShowingDeviceGainChanged(object sender, EventArgs e)
        {
            // The flag is updated before the refresh because RefreshPoints returns an empty region
            // while it is false.
            ShowingDeviceGain = ShowingDeviceGainService.ShowingDeviceGain;
            RefreshPoints();
        }

        private void MaxStableGainDataProvider_FOGChanged(object sender, EventArgs e)
        {
            RefreshPoints();
        }

        private void MaxStableGainDataProvider_MaxStableGainChanged(object sender, EventArgs e)
        {
            RefreshPoints();
            // The refresh runs first, then bindings are told that the choice between max stable
            // and full-on gain may have changed.
            OnPropertyChanged(nameof(IsUsingMaxStableGain));
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            RefreshPoints();
        }

        private void RefreshPoints()
        {
            // Events can arrive on other threads, and a PointCollection belongs to the thread that
            // creates it. Off the UI thread, the call is re-queued on the dispatcher and this one
            // returns; the queued call reads the state current at that time.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)RefreshPoints);
                return;
            }

            // Every early exit assigns this empty collection, so a region drawn earlier is cleared
            // rather than left on screen.
            var points = new PointCollection();

            if (!ShowingDeviceGain)
            {
                Points = points;
                return;
            }

            // A disabled current preset shows no region.
            if (!FittingInstrument.IsCurrentPresetEnabled())
            {
                Points = points;
                return;
            }

            // Both spectrums are requested for the coupler currently set in the model and target
            // parameters.
            Spectrum spectrum = MaxStableGainDataProvider.AreMaxStableGainSpectrumsAvailable ?
                                        MaxStableGainDataProvider.GetCurrentMaxStableGainSpectrum(FittingInstrument.ModelAndTargetParameters.Coupler)
                                        : MaxStableGainDataProvider.GetFullOnGainSpectrum(FittingInstrument.ModelAndTargetParameters.Coupler);

            if (spectrum == null)
            {
                Points = points;
                return;
            }

            // Each frequency key becomes the X value and its gain the Y value, in the order the
            // spectrum enumerates its keys.
            foreach (int freq in spectrum.Keys)
            {
                points.Add(new Point(freq, spectrum[freq]));
            }

            // The two fixed points follow the curve and close the shape along Y = 90, first at the
            // right edge and then back at X = 0. For example, a spectrum {250: 40, 8000: 55}
            // yields (250,40), (8000,55), (10000,90), (0,90).
            points.Add(new Point(10000, 90));
            points.Add(new Point(0, 90));

            Points = points;
        }
    }
}
