/*
 * Serves as a base view model for tinnitus panels and refreshes the view when the current memory,
 * the current side or a tinnitus stimulus mode adjustment changes. On activation it looks up the
 * tinnitus feature on each side's virtual hearing aid. It then subscribes to the memory and side
 * providers and to each preset's stimulus mode position and enabled events. Deactivation removes
 * the same handlers. Every one of these events ends in RefreshPanelView, which is empty here so
 * derived panels supply the refresh. The stimulus-enabled properties read the preset at the
 * current memory index.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Application.FittingViews.Tinnitus
{
    public class TinnitusAccordionPanelViewModel : AdjustmentBinding.AdjustmentFittingViewModel
    {
        /// <summary>
        /// Holds the left and right tinnitus features; either may be null when that side has no
        /// virtual hearing aid or no such component. The field stays null until SetActive first
        /// runs.
        /// </summary>
        protected IPair<ITinnitusFeature> _tinnitusFeatures;

        public TinnitusAccordionPanelViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider) 
            : base(context)
        {
            CurrentMemoryIndexProvider = currentMemoryIndexProvider;
        }

        /// <summary>
        /// Runs on every activation, so features looked up now replace those from an earlier
        /// activation.
        /// </summary>
        protected void SetUpTinnitusFeatures()
        {
            _tinnitusFeatures = new Pair<ITinnitusFeature>(
                LeftFI.VirtualHearingAid?.GetComponent<ITinnitusFeature>(), RightFI.VirtualHearingAid?.GetComponent<ITinnitusFeature>());
        }

        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; private set; }
        /// <summary>
        /// Reading this before SetActive has run fails, because _tinnitusFeatures is still
        /// unassigned. With current memory index 2, for example, the value comes from
        /// FeaturePresets[2].
        /// </summary>
        public bool LeftStimulusEnabled
        {
            get
            {
                if (_tinnitusFeatures.Left == null)
                {
                    return false;
                }
                return _tinnitusFeatures.Left.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex].IsStimulusEnabled();
            }
        }
        /// <summary>
        /// Mirrors LeftStimulusEnabled for the right side and returns false when no right feature
        /// was found.
        /// </summary>
        public bool RightStimulusEnabled
        {
            get
            {
                if (_tinnitusFeatures.Right == null)
                {
                    return false;
                }
                return _tinnitusFeatures.Right.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex].IsStimulusEnabled();
            }
        }

        protected override void SetActive()
        {
            // This must come before the loop below, because the loop indexes the pair by side.
            SetUpTinnitusFeatures();

            this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            this.ViewModelContext.CurrentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;

            // Walks the sides SideHelper yields for SupportedSide and skips any side whose feature
            // is null.
            foreach (var side in new SideHelper(this.SupportedSide).SingleSideIterator)
            {
                var instrument = this.Instruments[side];
                var tinnitusFeature = _tinnitusFeatures[side];

                if (tinnitusFeature!= null)
                {
                    // Every preset is subscribed, not only the current memory's, so a change in
                    // any memory triggers a refresh.
                    tinnitusFeature.FeaturePresets.ForEach(preset =>
                    {
                        preset.TinnitusStimulusMode.PositionChanged += TinnitusStimulusMode_AdjustmentChanged;
                        preset.TinnitusStimulusMode.EnabledChanged += TinnitusStimulusMode_AdjustmentChanged;
                    });
                }
            }

            base.SetActive();
        }

        protected override void SetInactive()
        {
            // Removes exactly the handlers SetActive added. The pair is not rebuilt here, so
            // unsubscription reaches the same feature objects.
            this.CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            this.ViewModelContext.CurrentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;

            foreach (var side in new SideHelper(this.SupportedSide).SingleSideIterator)
            {
                var instrument = this.Instruments[side];
                var tinnitusFeature = _tinnitusFeatures[side];

                if (tinnitusFeature!= null)
                {
                    tinnitusFeature.FeaturePresets.ForEach(preset =>
                    {
                        preset.TinnitusStimulusMode.PositionChanged -= TinnitusStimulusMode_AdjustmentChanged;
                        preset.TinnitusStimulusMode.EnabledChanged -= TinnitusStimulusMode_AdjustmentChanged;
                    });
                }
            }

            base.SetInactive();
        }

        protected virtual void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            RefreshPanelView();
        }

        protected virtual void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            RefreshPanelView();
        }

        protected virtual void TinnitusStimulusMode_AdjustmentChanged(object sender, EventArgs e)
        {
            // If the event arrives off the UI thread, the handler re-posts itself to the
            // application dispatcher at normal priority and returns. This way RefreshPanelView is
            // reached from this handler only on the UI thread.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.
                    BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, 
                    new Action(()=> TinnitusStimulusMode_AdjustmentChanged(sender, e)));

                return;
            }

            RefreshPanelView();
        }

        /// <summary>
        /// Empty here; derived panels override it to update what they display.
        /// </summary>
        protected virtual void RefreshPanelView()
        { }
    }
}
