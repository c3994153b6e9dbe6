/*
 * Serves the memory bar and tracks whether the active fitting view supports it. The flag is
 * refreshed when the view becomes active and on each feature-support change while active. The
 * handler is subscribed in SetActive and removed in SetInactive. The patient-indicator property
 * reads and writes the fitting controller's setting directly. It raises change notification and a
 * tracking call only when the value actually differs.
 */
using System;
using System.ComponentModel.Composition;
using ProFit.Application.FittingViews.Memories;
using ProFit.Application.MVC;
using ProFit.Application.FittingViews.AdjustmentBinding;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// NonShared makes the container build a new instance for every import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MemoryBarViewModel : AdjustmentFittingViewModel
    {
        private readonly IFittingFeatureSupportService _featureSupportService;
        /// <summary>
        /// Starts as allowed until the first activation replaces it with the feature-support
        /// answer.
        /// </summary>
        private bool _isMemoryBarAllowed = true;

        #region Constructor

        [ImportingConstructorAttribute]
        public MemoryBarViewModel(
            MemoryStandardViewModel memoryStandardViewModel,
            IFittingViewModelContext context,
            IFittingFeatureSupportService featureSupportService)
            : base(context)
        {
            this.MemoryStandardViewModel = memoryStandardViewModel;
            this._featureSupportService = featureSupportService;
        }

        #endregion

        public bool IsMemoryBarAllowed
        {
            get { return _isMemoryBarAllowed; }
            set { this.SetProperty(ref _isMemoryBarAllowed, value); }
        }

        #region Memory View Model

        public MemoryStandardViewModel MemoryStandardViewModel { get; private set; }

        #endregion

        /// <summary>
        /// Returns a bool to indicate if patient Indicator is enabled.
        /// </summary>
        public bool DisplayPatientIndicator
        {
            get
            {
                // There is no backing field, so a change made on the controller elsewhere is only
                // seen after a DisplayPatientIndicator notification, such as the one SetActive
                // raises.
                return AppController.Instance.SessionController.FittingController.DisplayPatientIndicators;
            }
            set
            {
                if (AppController.Instance.SessionController.FittingController.DisplayPatientIndicators != value)
                {
                    AppController.Instance.SessionController.FittingController.DisplayPatientIndicators = value;
                    OnPropertyChanged("DisplayPatientIndicator");

                    // Tracking records "Enabled" for true and "Disabled" for false.
                    var type = value == true ? "Enabled" : "Disabled";
                    ProFit.DataTracking.TrackData.TrackPatientIndicatorsClicked(type);
                }
            }
        }

        /// <summary>
        /// Returns True if device supports Patient Indicators.
        /// </summary>
        public bool SupportsPatientIndicator
        {
            get
            {
                // No device check is made; the indicator is reported as supported in every case.
                return true;
            }
        }

        protected override void SetActive()
        {
            base.SetActive();
            IsMemoryBarAllowed = _featureSupportService.IsSupportedByActiveView(FittingFeatures.MemoryBar);
            // Each SetActive adds one subscription, so it must be paired with SetInactive or the
            // handler would run several times per change.
            _featureSupportService.SupportedFittingFeaturesChanged += FeatureSupportService_SupportedFittingFeaturesChanged;

            //Updates patient indicator button
            this.OnPropertyChanged("DisplayPatientIndicator");
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            _featureSupportService.SupportedFittingFeaturesChanged -= FeatureSupportService_SupportedFittingFeaturesChanged;
        }

        private void FeatureSupportService_SupportedFittingFeaturesChanged(object sender, EventArgs e)
        {
            IsMemoryBarAllowed = _featureSupportService.IsSupportedByActiveView(FittingFeatures.MemoryBar);
        }
    }
}
