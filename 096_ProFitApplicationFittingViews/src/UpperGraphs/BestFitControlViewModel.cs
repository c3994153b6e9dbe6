/*
 * Backs a popup offering best-fit and target-match actions for the instruments on the current
 * side. Each action is a lazily created command from CreateBestFitCommand, which runs the provider
 * in one mode under a wait cursor and then closes the popup. Whether a command can execute comes
 * from the BestFitter availability flags of the instruments seen from CurrentSide. SetActive
 * subscribes to instrument and feature-support events whose handlers re-query those flags, and
 * SetInactive removes the same handlers, so the two calls must stay paired.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// NonShared makes the MEF container create a new instance for every import instead of reusing
    /// one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BestFitControlViewModel : AdjustmentFittingViewModel
    {
        private readonly IFittingFeatureSupportService _fittingFeatureSupportService;
        private readonly IBestFitProvider _bestFitProvider;
        /// <summary>
        /// Bound through ShowPopup; set true by ShowBestFitPopupCommand, and false by
        /// CloseBestFitPopupCommand and after every best-fit command run, whether or not that run
        /// succeeds.
        /// </summary>
        private bool _isPopupOpen;
        private DelegateCommand _bestFitSingleCommand;
        private DelegateCommand _bestFitAllCommand;
        private DelegateCommand _targetFitSingleCommand;
        private DelegateCommand _targetFitAllCommand;
        private DelegateCommand _targetFitTinnitusCommand;
        /// <summary>
        /// Set from outside this class; it is the only input to the streaming command's can-execute
        /// check.
        /// </summary>
        private bool _canPerformTargetMatchForStreaming;
        private DelegateCommand _audioStreamingTargetMatchCommand;
        private DelegateCommand _showBestFitPopup;
        private DelegateCommand _closeBestFitPopup;
        /// <summary>
        /// Label and tooltip texts stay empty until SetActive calls SetBestFitLabelAndToolTipText.
        /// </summary>
        private string _bestFitSingleToolTip = string.Empty;
        private string _bestFitAllMemoriesToolTip = string.Empty;
        private string _targetMatchSingleToolTip = string.Empty;
        private string _targetMatchAllMemoriesToolTip = string.Empty;
        private string _bestFitSingleLabelText = string.Empty;
        private string _bestFitAllMemoriesLabelText = string.Empty;
        private string _targetMatchSingleLabelText = string.Empty;
        private string _targetMatchAllMemoriesLabelText = string.Empty;

        [ImportingConstructor]
        public BestFitControlViewModel
        (
            IFittingFeatureSupportService fittingFeatureSupportService,
            IBestFitProvider bestFitProvider,
            IFittingViewModelContext context
        )
            : base(context)
        {
            _fittingFeatureSupportService = fittingFeatureSupportService;
            _bestFitProvider = bestFitProvider;
        }

        /// <summary>
        /// Handlers attached here must match those detached in SetInactive one for one; an
        /// unmatched subscription would keep this instance receiving instrument events after
        /// deactivation. Texts are re-read on every activation.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var fittingInstrument = GetInstrument(side);
                fittingInstrument.FittingDataChanged += FittingInstrumentFittingDataChanged;

                // Both availability events share one handler because it refreshes every button and
                // the derived property, whichever flag changed.
                fittingInstrument.BestFitter.BestFitSingleAvailableChanged += OnBestFitAvailableChanged;
                fittingInstrument.BestFitter.BestFitAllAvailableChanged += OnBestFitAvailableChanged;
            }

            _fittingFeatureSupportService.SupportedFittingFeaturesChanged += OnSupportedFeaturesChanged;

            SetBestFitLabelAndToolTipText();
        }

        protected override void SetInactive()
        {
            base.SetInactive();

            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var fittingInstrument = GetInstrument(side);
                fittingInstrument.FittingDataChanged -= FittingInstrumentFittingDataChanged;

                fittingInstrument.BestFitter.BestFitSingleAvailableChanged -= OnBestFitAvailableChanged;
                fittingInstrument.BestFitter.BestFitAllAvailableChanged -= OnBestFitAvailableChanged;
            }

            _fittingFeatureSupportService.SupportedFittingFeaturesChanged -= OnSupportedFeaturesChanged;
        }

        /// <summary>
        /// Switching side changes which instruments ViewFrom(CurrentSide) yields, so every
        /// can-execute result must be re-queried.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
            UpdateAllButtonStates();
        }

        private void FittingInstrumentFittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Other fitting data changes are ignored; only a model or preset change re-queries
            // best-fit availability here.
            if (e.ModelChanged
                || e.CurrentPresetChanged)
            {
                UpdateAllButtonStates();
                OnPropertyChanged(nameof(IsCurrentPresetAvailableForBestFit));
            }
        }

        private void OnBestFitAvailableChanged(object o, EventArgs e)
        {
            UpdateAllButtonStates();
            OnPropertyChanged(nameof(IsCurrentPresetAvailableForBestFit));
        }

        private void OnSupportedFeaturesChanged(object sender, EventArgs e)
        {
            // Only the popup-opening command depends on feature support, so only it is re-queried.
            ShowBestFitPopupCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// The streaming command is left out; its state is refreshed by the
        /// CanPerformTargetMatchForStreaming setter instead. Reading each property creates its
        /// command if it does not exist yet.
        /// </summary>
        private void UpdateAllButtonStates()
        {
            BestFitSingleCommand.FireCanExecuteChanged();
            BestFitAllCommand.FireCanExecuteChanged();
            TargetFitSingleCommand.FireCanExecuteChanged();
            TargetFitAllCommand.FireCanExecuteChanged();
            TargetFitTinnitusCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Computed on each read with no backing field, so code that changes its inputs raises
        /// PropertyChanged for it explicitly.
        /// </summary>
        public bool IsCurrentPresetAvailableForBestFit => CanBestFitAll() || CanBestFitSingle();

        /// <summary>
        /// Any means one instrument in view is enough for the all-memories actions, while
        /// CanBestFitSingle uses All and needs every instrument. With two instruments where only
        /// one has BestFitSingleAvailable but that one also has BestFitAllAvailable, single is
        /// disabled and all is enabled. With no instruments in view, Any gives false and All gives
        /// true.
        /// </summary>
        private bool CanBestFitAll()
        {
            return Instruments.ViewFrom(CurrentSide).Any(fi => fi.BestFitter.BestFitAllAvailable);
        }

        private bool CanBestFitSingle()
        {
            return Instruments.ViewFrom(CurrentSide).All(fi => fi.BestFitter.BestFitSingleAvailable);
        }

        /// <summary>
        /// Like CanBestFitAll, one instrument with the flag is enough.
        /// </summary>
        private bool CanTargetMatchTinnitus()
        {
            return Instruments.ViewFrom(CurrentSide).Any(fi => fi.BestFitter.TargetMatchTinnitusAvailable);
        }

        private void SetBestFitLabelAndToolTipText()
        {
            BestFitSingleLabelText = UITranslator.GetString(MOSCHeadingStringKeys.own_voice_heading);
            BestFitAllMemoriesLabelText = UITranslator.GetString(MOSCHeadingStringKeys.all_memories_own_voice_heading);
            TargetMatchSingleLabelText = UITranslator.GetString(MOSCHeadingStringKeys.target_match_heading);
            TargetMatchAllMemoriesLabelText = UITranslator.GetString(MOSCHeadingStringKeys.target_match_all_memories_heading);            
            
            BestFitSingleToolTip = UITranslator.GetString(PROFIT_StringKeys.Best_Fit_Sub_2);
            BestFitAllMemoriesToolTip = UITranslator.GetString(PROFIT_StringKeys.Best_Fit_All_Memories);
            TargetMatchSingleToolTip = UITranslator.GetString(PROFIT_StringKeys.FittingClip_BestFitOwnVoiceTip);
            TargetMatchAllMemoriesToolTip = UITranslator.GetString(PROFIT_StringKeys.Target_Match_All_Memories);
        }

        public bool ShowPopup
        {
            get => _isPopupOpen;
            set => SetProperty(ref _isPopupOpen, value);
        }

        public DelegateCommand BestFitSingleCommand
        {
            // Created on first read and reused afterwards, so the view binds to the same instance
            // that FireCanExecuteChanged notifies.
            get { return _bestFitSingleCommand ??= CreateBestFitCommand(BestFitMode.BestFitSingle); }
        }

        public DelegateCommand BestFitAllCommand
        {
            get { return _bestFitAllCommand ??= CreateBestFitCommand(BestFitMode.BestFitAll); }
        }

        public DelegateCommand TargetFitSingleCommand
        {
            get { return _targetFitSingleCommand ??= CreateBestFitCommand(BestFitMode.TargetFitSingle); }
        }

        public DelegateCommand TargetFitAllCommand
        {
            get { return _targetFitAllCommand ??= CreateBestFitCommand(BestFitMode.TargetFitAll); }
        }

        public DelegateCommand TargetFitTinnitusCommand
        {
            get { return _targetFitTinnitusCommand ??= CreateBestFitCommand(BestFitMode.TargetFitTinnitus); }
        }

        public bool CanPerformTargetMatchForStreaming
        {
            get => _canPerformTargetMatchForStreaming;
            set
            {
                // Notifies only on a real change; the null check skips notifying when the command
                // has not been created yet, since it reads this value when first queried.
                if (SetProperty(ref _canPerformTargetMatchForStreaming, value))
                {
                    _audioStreamingTargetMatchCommand?.FireCanExecuteChanged();
                }
            }
        }

        public ICommand AudioStreamingTargetMatchCommand
        {
            get { return _audioStreamingTargetMatchCommand ??= CreateBestFitCommand(BestFitMode.TargetMatchStreaming); }
        }

        public DelegateCommand ShowBestFitPopupCommand
        {
            // Can-execute asks the feature service on each query; OnSupportedFeaturesChanged
            // prompts the view to query again.
            get => _showBestFitPopup ??= new DelegateCommand(
            _ => ShowPopup = true,
            _ => _fittingFeatureSupportService.IsSupportedByActiveView(FittingFeatures.BestFit)
            );
        }

        public DelegateCommand CloseBestFitPopupCommand
        {
            get => _closeBestFitPopup ??= new DelegateCommand(
                _ => ShowPopup = false
            );
        }

        /// <summary>
        /// Builds one command per mode; both the execute and the can-execute lambdas capture mode.
        /// </summary>
        private DelegateCommand CreateBestFitCommand(BestFitMode mode)
        {
            return new DelegateCommand(
                _ =>
                {
                    try
                    {
                        ApplicationCursorManager.SetCursor(CursorType.Wait);
                        // The click is tracked before the run, so it is recorded even if DoBestFit
                        // throws.
                        TrackData.BestFitClicked(mode.ToString());
                        _bestFitProvider.DoBestFit(mode);
                    }
                    finally
                    {
                        // Restores the cursor and closes the popup even when DoBestFit throws; the
                        // exception itself still propagates.
                        ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);
                        ShowPopup = false;
                    }
                },
                _ =>
                {
                    switch (mode)
                    {
                        // Single best fit and single target fit share one availability check, as
                        // do the two all-memories modes.
                        case BestFitMode.BestFitSingle:
                        case BestFitMode.TargetFitSingle:
                            return CanBestFitSingle();
                        case BestFitMode.TargetFitTinnitus:
                            return CanTargetMatchTinnitus();
                        case BestFitMode.BestFitAll:
                        case BestFitMode.TargetFitAll:
                            return CanBestFitAll();
                        case BestFitMode.TargetMatchStreaming:
                            return CanPerformTargetMatchForStreaming;
                        // Any mode not listed here stays disabled.
                        default:
                            return false;
                    }
                });
        }

        public string BestFitSingleToolTip
        {
            get => _bestFitSingleToolTip;
            set => SetProperty(ref _bestFitSingleToolTip, value);
        }

        public string BestFitAllMemoriesToolTip
        {
            get => _bestFitAllMemoriesToolTip;
            set => SetProperty(ref _bestFitAllMemoriesToolTip, value);
        }

        public string TargetMatchSingleToolTip
        {
            get => _targetMatchSingleToolTip;
            set => SetProperty(ref _targetMatchSingleToolTip, value);
        }

        public string TargetMatchAllMemoriesToolTip
        {
            get => _targetMatchAllMemoriesToolTip;
            set => SetProperty(ref _targetMatchAllMemoriesToolTip, value);
        }

        public string BestFitSingleLabelText
        {
            get => _bestFitSingleLabelText;
            set => SetProperty(ref _bestFitSingleLabelText, value);
        }

        public string BestFitAllMemoriesLabelText
        {
            get => _bestFitAllMemoriesLabelText;
            set => SetProperty(ref _bestFitAllMemoriesLabelText, value);
        }

        public string TargetMatchSingleLabelText
        {
            get => _targetMatchSingleLabelText;
            set => SetProperty(ref _targetMatchSingleLabelText, value);
        }

        public string TargetMatchAllMemoriesLabelText
        {
            get => _targetMatchAllMemoriesLabelText;
            set => SetProperty(ref _targetMatchAllMemoriesLabelText, value);
        }
    }
}
