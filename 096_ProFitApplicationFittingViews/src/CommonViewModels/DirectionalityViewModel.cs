/*
 * Drives the directionality part of a fitting view. It works out which ear sides have an
 * instrument whose virtual hearing aid exposes a directionality feature, publishes that as two
 * per-side flags, and rebuilds the sound class adjustment that binds to each preset's
 * directionality mode. Activation and side changes both run SetDirectionalitySupportedSide before
 * RefreshAdjustmentViewModels, so the flags are current when the adjustments are rebuilt. The side
 * helper is cached lazily and discarded on every side change. Subclasses hook in through
 * RefreshDirectionalityPosition and may override SetDirectionalitySupportedSide.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.Memories;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.ProductSelection;
using ProFitStringEnums;
using System;
using System.Globalization;
using System.Threading;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;

namespace ProFit.Application.FittingViews.CommonViewModels
{
    public class DirectionalityViewModel : SupportedSideAdjustmentFittingViewModel
    {
        /// <summary>
        /// Not readonly because OnSideChanged swaps in a fresh Lazy. Reads go through
        /// DirectionalitySideHelper, which triggers the load.
        /// </summary>
        private Lazy<SideHelper> _directionalitySideHelper;
        private readonly IWinningTranslatedSynonymProvider _wtsp;
        private string _directionalClassText;
        private bool _directionalityRightSideSupported;
        private bool _directionalityLeftSideSupported;
        private bool _isCurrentMemoryEnabled;

        public DirectionalityViewModel(IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context)
            : base(context)
        {
            _wtsp = wtsp;
            // The side helper is built once, on first use, from the instruments present at that
            // time. PublicationOnly lets concurrent first reads each run the loader, but only one
            // result is kept. A side change replaces it so it is built again on next use.
            _directionalitySideHelper = new Lazy<SideHelper>(LoadDirectionalitySupportedSide, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Replaced on every RefreshAdjustmentViewModels call with the result of
        /// RefreshAdjustmentViewModel, which receives the previous instance. This auto-property
        /// raises nothing itself, so its change is announced by hand after the refresh.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel SoundClassAdjustment { get; set; }

        public string DirectionalClassText
        {
            get { return _directionalClassText; }
            set
            {
                // Equal values return early, so bindings get no redundant DirectionalClassText
                // notification.
                if (value == _directionalClassText)
                    return;

                _directionalClassText = value;
                RaisePropertyChanged("DirectionalClassText");
            }
        }

        public bool DirectionalityRightSideSupported
        {
            get { return _directionalityRightSideSupported; }
            set
            {
                if (value == _directionalityRightSideSupported)
                    return;

                _directionalityRightSideSupported = value;
                // ReSharper disable ExplicitCallerInfoArgument
                RaisePropertyChanged("DirectionalityRightSideSupported");
            }
        }

        public bool DirectionalityLeftSideSupported
        {
            get { return _directionalityLeftSideSupported; }
            set
            {
                if (value == _directionalityLeftSideSupported)
                    return;

                _directionalityLeftSideSupported = value;
                // ReSharper disable ExplicitCallerInfoArgument
                RaisePropertyChanged("DirectionalityLeftSideSupported");
            }
        }

        public bool IsCurrentMemoryEnabled
        {
            get { return _isCurrentMemoryEnabled; }
            set
            {
                if (value == _isCurrentMemoryEnabled)
                    return;

                _isCurrentMemoryEnabled = value;
                OnPropertyChanged("IsCurrentMemoryEnabled");
                // A real change rebuilds the adjustments, and that refresh raises
                // IsCurrentMemoryEnabled once more.
                RefreshAdjustmentViewModels();
            }
        }

        protected SideHelper DirectionalitySideHelper
        {
            get { return _directionalitySideHelper.Value; }
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // The preset getter reads the directionality mode of the preset at presetIndex. When
            // the hearing aid has no directionality feature, the null-conditional chain hands null
            // to CreateAdjustmentInfo. The undo text inserts the translated directional system
            // name into the pending-recommended-settings format.
            SoundClassAdjustment = RefreshAdjustmentViewModel<DirectionalityMode>(SoundClassAdjustment, new VisibilityEnabledOptionAdjustmentViewModelFactory<DirectionalityMode>(),
                    new GetPresetAdjustment<DirectionalityMode>((fi, presetIndex) =>
                        CreateAdjustmentInfo(fi.VirtualHearingAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex]?.DirectionalityMode, presetIndex,
                            new AdjustmentUndoTextInfo(string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FormatAdjust_Gestures_PendingRecommendedSettings), _wtsp.GetWinningTranslatedSynonym(Synonyms.DirectionalSystemName, false)), false, UndoTextTypeOption.IncreaseDecrease), true)));

            // Runs after SoundClassAdjustment is rebuilt, so overrides can rely on the new
            // adjustment.
            RefreshDirectionalityPosition();

            OnPropertyChanged("SoundClassAdjustment");
            OnPropertyChanged("IsCurrentMemoryEnabled");
            OnPropertyChanged("SupportedSide");
        }

        protected override void OnSideChanged(EventArgs e)
        {
            // Must precede SetDirectionalitySupportedSide, because reading the old Lazy would
            // report the sides found before the change.
            _directionalitySideHelper = new Lazy<SideHelper>(LoadDirectionalitySupportedSide, LazyThreadSafetyMode.PublicationOnly);
            SetDirectionalitySupportedSide();

            // Flags and adjustments are already updated by the time base.OnSideChanged runs.
            RefreshAdjustmentViewModels();

            base.OnSideChanged(e);
        }

        protected override void SetActive()
        {
            SetDirectionalitySupportedSide();
            RefreshAdjustmentViewModels();

            base.SetActive();
        }

        protected virtual void SetDirectionalitySupportedSide()
        {
            // Each flag is true when the cached helper holds that side. For example, a helper
            // built with only Right gives Right true and Left false.
            DirectionalityRightSideSupported = DirectionalitySideHelper.DoesSideIntersect(FittingSide.Right);
            DirectionalityLeftSideSupported = DirectionalitySideHelper.DoesSideIntersect(FittingSide.Left);
        }

        protected virtual void RefreshDirectionalityPosition()
        {
            // overridden by child classes
        }

        private SideHelper LoadDirectionalitySupportedSide()
        {
            var sideHelper = new SideHelper();

            // Visits each single side yielded for SupportedSide. A side is added only when its
            // instrument, its virtual hearing aid and the directionality component all exist, so a
            // missing instrument just leaves that side out.
            foreach (FittingSide side in SupportedSide.GetSingleSideIterator())
            {
                var hearingAid = GetInstrument(side.ToPrinozo())?.VirtualHearingAid;
                var directionalityFeature = hearingAid?.GetComponent<IDirectionalityFeature>();
                if (directionalityFeature != null)
                {
                    sideHelper.Add(side);
                }
            }

            return sideHelper;
        }
    }
}
