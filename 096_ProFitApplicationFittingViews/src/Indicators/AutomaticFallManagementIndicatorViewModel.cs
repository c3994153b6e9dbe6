namespace ProFit.Application.FittingViews.Indicators
{
    using System.Linq;
    using PRINOZO.VirtualFitting.Features.EmergencyManagement;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Application.FittingLogicCore.Indicators;
    using ProFit.Framework.Components;

    /// <summary>
    /// This class defines the fall management indicator view
    /// model for when we want it to be based on the automatic
    /// fall detection adjustment.
    /// </summary>
    public class AutomaticFallManagementIndicatorViewModel : FallManagementIndicatorViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AutomaticFallManagementIndicatorViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="generateToneSequenceProvider">The provider used to help generate indicator tone sequences.</param>
        /// <param name="mediaPlayerService">The media player service.</param>
        /// <param name="context">The view model context.</param>
        public AutomaticFallManagementIndicatorViewModel(FallManagementIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
        }

        /// <summary>
        /// Sets the active state.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            // Handlers are attached only for instruments on the supported side; SetInactive uses
            // the same filter so that each handler is detached again.
            foreach (var fi in this.Instruments.Where(fi => this.SupportedSide.IsSideIncluded(fi.Side)))
            {
                var adj = fi.VirtualHearingAid?.GetComponent<IEmergencyManagementFeature>()?.IsFallDetectionEnabled;
                if (adj != null)
                {
                    adj.PositionChanged += this.FallDetectionEnabled_PositionChangeAttempted;
                }
            }

            // IsForceEnabled is synced once on activation, because a handler only fires on later
            // changes.
            this.RefreshIsForceEnabled();
        }

        /// <summary>
        /// Sets the inactive state.
        /// </summary>
        protected override void SetInactive()
        {
            base.SetInactive();

            foreach (var fi in this.Instruments.Where(fi => this.SupportedSide.IsSideIncluded(fi.Side)))
            {
                var adj = fi.VirtualHearingAid?.GetComponent<IEmergencyManagementFeature>()?.IsFallDetectionEnabled;
                if (adj != null)
                {
                    adj.PositionChanged -= this.FallDetectionEnabled_PositionChangeAttempted;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this indicator is supported.
        /// </summary>
        /// <value>
        /// <c>True</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        public override bool IsIndicatorSupported
        {
            // Support follows the fall-detection setting of a single current instrument, not of
            // both ears.
            get { return this.IsAutomaticFallDetectionEnabled; }
        }

        private bool IsAutomaticFallDetectionEnabled
        {
            get
            {
                var vha = this.GetACurrentFittingInstrument().VirtualHearingAid;
                // A hearing aid with no emergency-management feature counts as having fall
                // detection disabled.
                return vha?.GetComponent<IEmergencyManagementFeature>()?.IsFallDetectionEnabled.Position ?? false;
            }
        }

        private void RefreshIsForceEnabled()
        {
            this.IsForceEnabled = this.IsAutomaticFallDetectionEnabled;
        }

        private void FallDetectionEnabled_PositionChangeAttempted(object? sender, PositionChangedEventArgs<bool> positionChangedEventArgs)
        {
            this.RefreshIsForceEnabled();
        }
    }
}
