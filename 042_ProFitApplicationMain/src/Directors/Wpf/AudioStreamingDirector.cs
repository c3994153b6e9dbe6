/*
 * Shows one of three audio streaming fitting screens: quick fit, fine-tuning sliders or
 * fine-tuning tables, chosen by the view type given to the constructor. CreateViewModel builds a
 * child composition container, registers this director in it as the visual cues mediator service,
 * and resolves the matching view model; CreateLowerContent builds the matching view, and
 * ActivateCurrentViewModel joins the two through the panel's DataContext. Show saves the current
 * preset, switches to the star normal preset, applies a graph decorator for the view type and
 * turns on streaming settings; Hide undoes these steps. A subscription to application view changes
 * shows an equalizer warning on entry, and Dispose releases the panel's view model, the container
 * and that subscription.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AudioStreaming;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PRINOZO.VirtualFitting.Features.Streaming;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AudioStreamingDirector : FittingMainDirector
    {
        /// <summary>
        /// Fixed at construction and read by three switches (view model, view, decorator); any
        /// value other than the tables or sliders type falls through to the quick fit choice in
        /// each.
        /// </summary>
        private readonly FittingViewType _fittingViewType;
        private UserControl _mainPanel;
        private CompositionContainer _container;
        private IDecorator _adjustmentDecorator;

        /// <summary>
        /// Holds the preset that was active before Show; null when there is nothing to restore, so
        /// Hide restores it at most once per Show.
        /// </summary>
        private Nullable<int> _previousPresetIndex;

        public AudioStreamingDirector(ProFitFittingController controller, FittingViewType fittingViewType)
            : base(controller)
        {
            _fittingViewType = fittingViewType;

            // The application controller holds this handler until Dispose removes it, so a
            // director that is never disposed stays referenced and keeps reacting to view changes.
            AppController.Instance.ViewChanged += Instance_ViewChanged;
        }

        protected override string GetTitle()
        {
            return ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Audio_Streaming_TelecoilsQuickFit);
        }

        protected override FittingGraphType GetFittingGraphType()
        {
            return FittingGraphType.AdjustmentBinding;
        }

        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            // Must be registered before the GetExportedValue calls below so that view model
            // imports of the mediator service resolve to this director.
            AttributedModelServices.ComposeExportedValue<ProFit.Application.FittingViews.FineTuning.IVisualCuesMediatorService>(_container, this);

            switch (_fittingViewType)
            {
                case FittingViewType.AudioStreamingFineTuningTables:
                    return _container.GetExportedValue<AudioStreamingFineTuningTablesViewModel>();
                case FittingViewType.AudioStreamingFineTuningSliders:
                    return _container.GetExportedValue<AudioStreamingFineTuningViewModel>();
                default:
                    return _container.GetExportedValue<AudioStreamingQuickFitViewModel>();
            }
        }

        protected override FrameworkElement CreateLowerContent()
        {
            switch (_fittingViewType)
            {
                case FittingViewType.AudioStreamingFineTuningTables:
                    _mainPanel = new AudioStreamingFineTuningTablesView();
                    break;
                case FittingViewType.AudioStreamingFineTuningSliders:
                    _mainPanel = new AudioStreamingFineTuningSlidersView();
                    break;
                default:
                    _mainPanel = new AudioStreamingQuickFitView();
                    break;
            }
            // Clearing locally set width and height lets the host layout decide the panel's size.
            _mainPanel.ClearValue(FrameworkElement.WidthProperty);
            _mainPanel.ClearValue(FrameworkElement.HeightProperty);

            return _mainPanel;
        }

        public override void Dispose()
        {
            // The panel's view model is disposed and detached before the container that produced
            // it is disposed.
            if (_mainPanel != null)
            {
                (_mainPanel.DataContext as IDisposable)?.Dispose();

                _mainPanel.DataContext = null;
                _mainPanel = null;
            }
            _container?.Dispose();

            AppController.Instance.ViewChanged -= Instance_ViewChanged;

            base.Dispose();
        }

        /// <summary>
        /// Null when the base view model is not an adjustment view model, which is why activation
        /// and deactivation check for null.
        /// </summary>
        private AdjustmentFittingViewModel CurrentViewModel
        {
            get { return base.CurrentViewModel as AdjustmentFittingViewModel; }
        }

        public override void Show()
        {
            // Saved before the switch below so Hide can return to it.
            _previousPresetIndex = State.CurrentPresetIndex;
            // Blocks until the preset change finishes; the star normal index comes from the first
            // supported instrument's hearing aid and is applied to FeatureSupportedSide.
            AsyncHelper.RunSync(() =>
                State.SetCurrentPresetIndexWithMediationAsync(FeatureSupportedSide,
                    PresetUtils.GetStarNormalPresetIndex(State.SupportedFittingInstruments.First().VirtualHearingAid)));

            var wpfMainGraphDecorator = GetWpfMainGraphDecorator();
            // The decorator is created on the first Show only and reused afterwards; only the
            // tables decorator also receives the multicurve visual cues mediator manager.
            if (_adjustmentDecorator == null)
            {
                switch (_fittingViewType)
                {
                    case FittingViewType.AudioStreamingFineTuningTables:
                        _adjustmentDecorator = wpfMainGraphDecorator.CreateFineTuningTablesPanelAdjustmentDecorator(VisualCuesMediatorManager);
                        ((FineTuningTablesAdjustmentDecorator)_adjustmentDecorator).MultiCurveVisualCuesMediatorManager = base.MulticurveVisualCuesMediatorManager;
                        break;
                    case FittingViewType.AudioStreamingFineTuningSliders:
                        _adjustmentDecorator = wpfMainGraphDecorator.CreateFrequencyFittingPanelAdjustmentDecorator(VisualCuesMediatorManager);
                        break;
                    default:
                        _adjustmentDecorator = wpfMainGraphDecorator.CreateWpfQuickFitPanelAdjustmentDecorator(VisualCuesMediatorManager);
                        break;
                }
            }

            _adjustmentDecorator?.Decorate();

            wpfMainGraphDecorator.ActivateAudioStreamingSettings();
            base.Show();
        }

        public override void Hide()
        {
            // Restores the preset saved by Show, then clears it so a repeated Hide does not switch
            // presets again.
            if (_previousPresetIndex.HasValue)
            {
                AsyncHelper.RunSync(() => State.SetCurrentPresetIndexWithMediationAsync(FeatureSupportedSide, _previousPresetIndex.Value));
                _previousPresetIndex = null;
            }

            base.Hide();

            // The decoration applied in Show is removed after the base hide, and streaming
            // settings are turned off last.
            _adjustmentDecorator?.UnDecorate();

            GetWpfMainGraphDecorator().DeactivateAudioStreamingSettings();
        }

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }
            //Justification: Keep this for now since we use this view model in this director
            _mainPanel.DataContext = CurrentViewModel;

            // The view model is marked active and set as the panel's DataContext before the base
            // activation runs.
            base.ActivateCurrentViewModel();

        }

        protected override void DeActivateCurrentViewModel()
        {
            // Only clears the active flag; the panel's DataContext stays set and the base
            // deactivation is not called here.
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            switch (feature)
            {
                // These four features report unavailable on the streaming screens; every other
                // feature is decided by the base director.
                case FittingFeatures.Audiometer:
                case FittingFeatures.SpiralRealEarTest:
                case FittingFeatures.PCODSafetyWarning:
                case FittingFeatures.ProfitCOD:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }


        void Instance_ViewChanged(object sender, ViewChangedEventArgs e)
        {
            var oldView = e.OldView as IFittingView;
            // Continues only when the previous view is not a streaming view, including when it is
            // null or not a fitting view; for example, moving from the sliders screen to the
            // tables screen shows no message.
            if (!(oldView?.ViewType.IsStreamingView() ?? false))
            {
                var viewType = (e.NewView as IFittingView)?.ViewType;

                if (viewType == _fittingViewType)
                {
                    // The warning applies when any supported instrument has a streaming feature
                    // whose global equalizer gain is in use; instruments without the feature count
                    // as not in use.
                    if (_Controller.Model.SupportedFittingInstruments.Any(fi =>
                        fi.VirtualHearingAid.GetComponent<IStreamingFeature>()?.IsGlobalStreamingEqualizerGainInUse ?? false))
                    {
                        // BeginInvoke queues the message box on the UI dispatcher instead of
                        // showing it inside the view-change event.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SimpleCustomWpfMessageBox.Show(AudioStreamingEqualizerSettingsMessage,
                                ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys
                                    .Audio_Streaming_TelecoilsQuickFit));
                        }));
                    }
                }
            }
        }

        private string AudioStreamingEqualizerSettingsMessage
        {
            get
            {
                // Builds the message as the prescription text, one blank line, then the question
                // text.
                StringBuilder messageStringBuilder = new StringBuilder();
                messageStringBuilder.Append(ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Audio_Streaming_EqSettings_PrescriptionMessage));
                messageStringBuilder.Append(Environment.NewLine);
                messageStringBuilder.Append(Environment.NewLine);
                messageStringBuilder.Append(ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Audio_Streaming_EqSettings_PrescriptionQuestion));
                return messageStringBuilder.ToString();
            }
        }
    }
}
