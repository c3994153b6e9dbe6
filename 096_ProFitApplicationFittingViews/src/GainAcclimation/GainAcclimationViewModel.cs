/*
 * View model of the gain acclimation page that holds the automatic and manual acclimation view
 * models and keeps them in step with the hearing instruments. While the page is active it listens
 * for fitting data changes, best-fit completion and memory index changes. Fitting data changes
 * call UpdateUI on both children, best-fit completion forces a full refresh of both, and memory
 * index changes raise IsCustomPreset again.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Utils;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    /// <summary>
    /// NonShared makes MEF create a new instance for every import instead of sharing one.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class GainAcclimationViewModel : SupportedSideAdjustmentFittingViewModel
    {
        private AutoAcclimationViewModel _autoAccViewModel;
        private ManualAcclimationViewModel _manualAccViewModel;

        [ImportingConstructor]
        public GainAcclimationViewModel(AutoAcclimationViewModel autoAccViewModel, ManualAcclimationViewModel manualAccViewModel, IFittingViewModelContext context) : base(context)
        {
            AutoAccViewModel = autoAccViewModel;
            ManualAccViewModel = manualAccViewModel;
        }

        public AutoAcclimationViewModel AutoAccViewModel
        {
            get => _autoAccViewModel;
            set
            {
                SetProperty(ref _autoAccViewModel, value);
            }
        }

        public ManualAcclimationViewModel ManualAccViewModel
        {
            get => _manualAccViewModel;
            set
            {
                SetProperty(ref _manualAccViewModel, value);
            }
        }

        /// <summary>
        /// A side is subscribed only when its VirtualHearingAid is present, so an unfitted ear adds
        /// no handlers.
        /// </summary>
        protected override void SetActive()
        {
            if (RightFI.VirtualHearingAid != null)
            {
                RightFI.FittingDataChanged += OnFittingDataChanged;
                RightFI.BestFitter.BestFitComplete += OnBestFitComplete;
            }
            if (LeftFI.VirtualHearingAid != null)
            {
                LeftFI.FittingDataChanged += OnFittingDataChanged;
                LeftFI.BestFitter.BestFitComplete += OnBestFitComplete;
            }
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            // Memory index changes are not observed while the page is inactive, so the binding is
            // refreshed here in case the index moved in the meantime.
            OnPropertyChanged(nameof(IsCustomPreset));
            base.SetActive();
        }

        /// <summary>
        /// Uses the same null checks as SetActive, so each subscription made there is removed here.
        /// </summary>
        protected override void SetInactive()
        {
            if (RightFI.VirtualHearingAid != null)
            {
                RightFI.FittingDataChanged -= OnFittingDataChanged;
                RightFI.BestFitter.BestFitComplete -=  OnBestFitComplete;
            }
            if (LeftFI.VirtualHearingAid != null)
            {
                LeftFI.FittingDataChanged -= OnFittingDataChanged;
                LeftFI.BestFitter.BestFitComplete -= OnBestFitComplete;
            }
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            base.SetInactive();
        }

        // if best fit computed, reset views
        private void OnBestFitComplete(object sender, BestFitCompleteEventArgs e)
        {
            AutoAccViewModel.ForceViewModelRefresh();
            ManualAccViewModel.ForceViewModelRefresh();
        }

        private void OnFittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            AutoAccViewModel.UpdateUI();
            ManualAccViewModel.UpdateUI();
        }

        /// <summary>
        /// MEF sets this after the importing constructor has run, so it cannot be used inside the
        /// constructor.
        /// </summary>
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }
        public bool IsCustomPreset
        {
            get
            {
                var presetIndex = CurrentMemoryIndexProvider.CurrentMemoryIndex;
                // True when any instrument's virtual hearing aid holds a custom preset at the
                // current memory index. With no instruments, Any returns false.
                return Instruments.Any(fi => PresetUtils.IsCustomPreset(fi.VirtualHearingAid, presetIndex));
            }
        }
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsCustomPreset));
        }

    }
}
