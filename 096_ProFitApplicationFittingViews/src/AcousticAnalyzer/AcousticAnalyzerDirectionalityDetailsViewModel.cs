using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFitStringEnums;
using IFittingInstrument = ProFit.Application.FittingLogicCore.IFittingInstrument;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// View model for <see cref="AcousticAnalyzerDirectionalityDetailsView"/>
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class AcousticAnalyzerDirectionalityDetailsViewModel : DirectionalityViewModel, IInfoPopupImplementer, IAcousticAnalyzerDetailsViewModel
    {
        private readonly SoundManagerViewModel _soundManagerViewModel;
        private DelegateCommand _showDirectionalityModePopupCommand;
        private bool _showDirectionalityModePopup;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcousticAnalyzerDirectionalityDetailsViewModel"/> class.
        /// </summary>
        /// <param name="context">context</param>
        [ImportingConstructor]
        public AcousticAnalyzerDirectionalityDetailsViewModel(IFittingViewModelContext context, AcousticAnalyzerDetailsHostViewModel hostViewModel, IWinningTranslatedSynonymProvider wtsp)
            : base(wtsp, context)
        {
            // Shares the sound manager of the shared host, so DirectionalityModeClass and the
            // related properties read the host's instances.
            _soundManagerViewModel = hostViewModel.SoundManagerViewModel;

            // Evaluated once at construction; ShowInformationIcon and InformationPopupText raise
            // no change notification, so later mismatches are not reflected.
            SetInfoPopupStatus();
        }

        /// <summary>
        /// Title of the sub panel
        /// </summary>
        public string DetailTitle
        {
            get { return UITranslator.GetString(ProFitStringKeys.AA_BalancedSubpanelTitle); }
        }

        /// <summary>
        /// Determines if the directionality mode is in a fixed state or not
        /// </summary>
        public bool IsDirectionalityFixed
        {
            get
            {
                // For a binaural side both instruments are checked; any single unfixed preset mode
                // makes the whole result false.
                foreach (var singleSide in CurrentSide.GetSingleDormerex2SideIterator())
                {
                    IFittingInstrument fi = GetInstrument(singleSide);
                    var directionalityFeature = fi.VirtualHearingAid?.GetComponent<IDirectionalityFeature>();
                    var presetDirectionalityMode = directionalityFeature?.FeaturePresets[fi.CurrentPresetIndex]?.DirectionalityMode;

                    // An instrument without a directionality feature or preset mode is skipped, so
                    // no supported instrument yields true.
                    if (presetDirectionalityMode is not null && !presetDirectionalityMode.Position.IsDirectionalityFixed())
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Determines if the currently selected device implements multi-stage directionality engineering work
        /// </summary>
        public bool IsMultiStageDirectionality
        {
            get
            {
                // True if any supported instrument's current preset maps more than two positions,
                // for example three.
                return FeatureSupportedInstruments.Any(fi =>
                {
                    // Unlike IsDirectionalityFixed, VirtualHearingAid is not null-guarded here.
                    IDirectionalityFeaturePreset DirectionalityModePreset = fi.VirtualHearingAid.GetComponent<IDirectionalityFeature>()?
                        .FeaturePresets[fi.CurrentPresetIndex];

                    return DirectionalityModePreset?.DirectionalityMode.PositionMap
                            .Count > 2;
                });
            }
        }
        /// <summary>
        /// Text to put in the information popup when the code mapper file doesn't match SA/DRC/DNN parameters
        /// </summary>
        public string InformationPopupText
        {
            get;
            private set;
        }

        /// <summary>
        /// Show the information icon when the mismatch occurs
        /// </summary>
        public bool ShowInformationIcon { get; private set; } = false;

        /// <summary>
        /// Method to set the condition to display the popup
        /// </summary>
        public void SetInfoPopupStatus()
        {
            // When the sides match, the popup text keeps whatever value it last had; only the icon
            // flag is cleared.
            if(AcousticAnalyzerAdjustmentHelpers.IsDnnSaSupportBinaurallyMismatched(SupportedSide, LeftFI, RightFI))
            {
                InformationPopupText = UITranslator.GetString(ProFitStringKeys.DFAA_DNN_SA_Codemapper_Different_Popup_Message);
                ShowInformationIcon = true;
                return;
            }
            ShowInformationIcon = false;
        }

        /// <summary>
        /// Refer <see cref="SoundManagerViewModel.DirectionalityModeClass"/>
        /// </summary>
        public DirectionalityComfortClassViewModel DirectionalityModeClass { get { return _soundManagerViewModel.DirectionalityModeClass; } }

        /// <summary>
        /// Refer <see cref="SoundManagerViewModel.SpatialAdaptationClass"/>
        /// </summary>
        public SpatialAwarenessClassViewModel SpatialAdaptationClass { get { return _soundManagerViewModel.SpatialAdaptationClass; } }

        /// <summary>
        /// <see cref="SoundManagerViewModel.IsDnnBasedSpatialAwarenessSupported"/>
        /// </summary>
        public bool IsSpatialAdaptationClassSupported { get { return _soundManagerViewModel.IsDnnBasedSpatialAwarenessSupported; } }

        /// <summary>
        /// Command to show the directionality mode description popup 
        /// </summary>
        public DelegateCommand ShowDirectionalityModePopupCommand
        {
            get { return _showDirectionalityModePopupCommand ?? (_showDirectionalityModePopupCommand = new DelegateCommand(o => { ShowDirectionalityModePopup = true; })); }
        }

        /// <summary>
        /// Boolean property to show directionality mode popup
        /// </summary>
        public bool ShowDirectionalityModePopup
        {
            get { return _showDirectionalityModePopup; }
            set { SetProperty(ref _showDirectionalityModePopup, value, nameof(ShowDirectionalityModePopup)); }
        }

        /// <summary>
        /// Refresh any and all <see cref="AdjustmentViewModel"/>s
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            // The fixed state depends on the current preset, so it is re-raised whenever
            // adjustments refresh.
            RaisePropertyChanged(nameof(IsDirectionalityFixed));
        }

        /// <summary>
        /// Raises the <see cref="AcousticAnalyzerDirectionalityDetailsViewModel.SideChanged"/> event
        /// </summary>
        /// <param name="e">arguement for the event</param>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
        }

        /// <summary>
        /// Called when the view model is Activated
        /// </summary>
        protected override void SetActive()
        {
            // Subscriptions are made for both sides on activation and removed in SetInactive;
            // activating twice without deactivating subscribes twice.
            AddRemoveAssignments(LeftFI.VirtualHearingAid, true);
            AddRemoveAssignments(RightFI.VirtualHearingAid, true);
            base.SetActive();
        }

        /// <summary>
        /// Called by parent when child becomes inactive
        /// </summary>
        /// <remarks>
        /// Used to clean up events
        /// </remarks>
        protected override void SetInactive()
        {
            // Must mirror SetActive exactly so that no handler stays attached to the hearing aids
            // after the view is left.
            AddRemoveAssignments(LeftFI.VirtualHearingAid, false);
            AddRemoveAssignments(RightFI.VirtualHearingAid, false);
            base.SetInactive();
        }

        private void DirectionalityMode_PositionChanged(object sender, PositionChangedEventArgs<DirectionalityMode> e)
        {
            RaisePropertyChanged(nameof(IsDirectionalityFixed));
        }

        private void AddRemoveAssignments(IVirtualHearingAid vha, bool addAssignment)
        {
            // An aid with no directionality feature is ignored both when subscribing and when
            // unsubscribing.
            var directionalityFeature = vha?.GetComponent<IDirectionalityFeature>();
            if (directionalityFeature is null)
            {
                return;
            }

            // Every preset is subscribed, not only the current one, so switching memory still
            // reports position changes.
            foreach (var preset in directionalityFeature.FeaturePresets.Select(x => x.DirectionalityMode))
            {
                if (addAssignment)
                {
                    preset.PositionChanged += DirectionalityMode_PositionChanged;
                }
                else
                {
                    preset.PositionChanged -= DirectionalityMode_PositionChanged;
                }
            }
        }

        bool IAcousticAnalyzerDetailsViewModel.IsActive
        {
            get { return base.IsActive; }
            set { base.IsActive = value; }
        }
    }
}
