/*
 * Shows or hides a tinnitus indicator button on a fitting graph, and clicking it navigates to the
 * tinnitus view. The button is available only when the base availability holds, the preset for the
 * current memory has its stimulus enabled, and the active view is a fitting view that is not a
 * streaming view. Clicking runs the tinnitus navigation command through a wrapper that records a
 * tracking call first. SetActive looks up the tinnitus feature, picks the preset for the current
 * memory index and subscribes to stimulus-mode and memory-index changes, each of which re-raises
 * IsAvailable. SetInactive removes the same handlers.
 */
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Application.FittingViews.FittingGraphs.ViewModels;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TinnitusGraphIndicatorButtonViewModel : GraphIndicatorButtonViewModelBase
    {
        /// <summary>
        /// Stays null when no tinnitus navigation command is found, and Command then returns null.
        /// </summary>
        private readonly ICommand _navigationCommand;
        /// <summary>
        /// Preset for the current memory index, read by IsAvailable; set in SetActive and replaced
        /// on each memory index change.
        /// </summary>
        private ITinnitusFeaturePreset _tinnitusFeaturePreset;
        private ITinnitusFeature _tinnitusFeature;

        /// <summary>
        /// FittingGraphViewModel
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel { get; internal set; }

        [ImportingConstructor]
        public TinnitusGraphIndicatorButtonViewModel(IFittingViewModelContext vmContext) : base(vmContext)
        {
            var navigationCommand = this.GetNavigationCommand(navServices => navServices.NavigateToTinnitus);
            if (navigationCommand != null)
            {
                // The wrapper runs the tracking call before the real navigation and passes the
                // same parameter on.
                _navigationCommand = new WrappedCommand(navigationCommand, obj =>
                {
                    TrackData.TrackTinnitusGraphLinkClicked();
                    navigationCommand.Execute(obj);
                });
            }
        }

        /// <inheritdoc />
        public override ICommand Command
        {
            get
            {
                return _navigationCommand;
            }
        }

        /// <inheritdoc />
        public override bool IsAvailable
        {
            get
            {
                // The ?. with == true makes a missing preset count as not available, as before
                // SetActive or when the instrument has no tinnitus feature.
                if (base.IsAvailable && _tinnitusFeaturePreset?.IsStimulusEnabled() == true)
                {
                    // Any active view that is not an IFittingView falls through to the final
                    // false.
                    var fittingView = AppController.Instance.ActiveView as IFittingView;
                    if (fittingView != null)
                    {
                        return !fittingView.ViewType.IsStreamingView();
                    }
                }

               return false;
            }
        }


        /// <inheritdoc />
        public override string ToolTip { get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.TinnitusUILabelStudyMixerSourceLink); } }

        /// <inheritdoc />
        public override string AutomationId { get { return "FittingGraph_TinnitusIndicator"; } }

        /// <inheritdoc />
        protected override void SetActive()
        {
            base.SetActive();

            _tinnitusFeature = FittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
            // Without a tinnitus feature nothing is subscribed, and SetInactive makes the same
            // null check before unsubscribing.
            if (_tinnitusFeature == null)
            {
                return;
            }

            // Get selected preset
            _tinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex];

            // Every preset is subscribed, not only the current one, so the handlers stay valid
            // after a memory switch without re-subscribing.
            _tinnitusFeature.FeaturePresets.ForEach(x => x.TinnitusStimulusMode.PositionChanged += IsStimulusEnabled_PositionChanged);
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            
            // The preset has only now been resolved, so bindings that read IsAvailable earlier are
            // told to read it again.
            this.OnPropertyChanged(() => this.IsAvailable);
            this.OnPropertyChanged(() => this.ToolTip);
        }

        /// <inheritdoc />
        protected override void SetInactive()
        {
            base.SetInactive();

            if (_tinnitusFeature == null)
            {
                return;
            }

            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _tinnitusFeature.FeaturePresets.ForEach(x => x.TinnitusStimulusMode.PositionChanged -= IsStimulusEnabled_PositionChanged);
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // Re-indexing by the new memory index makes IsAvailable read the stimulus state of the
            // memory now selected.
            _tinnitusFeaturePreset = _tinnitusFeature.FeaturePresets[CurrentMemoryIndexProvider.CurrentMemoryIndex];
            this.OnPropertyChanged(() => this.IsAvailable);
        }

        private void IsStimulusEnabled_PositionChanged(object sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
        {
            this.OnPropertyChanged(() => this.IsAvailable);

        }

    }
}
