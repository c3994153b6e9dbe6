/*
 * Combines the automatic and manual acclimation view models in one panel and keeps them current.
 * While the panel is active, it listens to each instrument that has a virtual hearing aid for
 * fitting-data changes and best-fit completion, and passes both on to the two child models. It
 * also listens for memory index changes, which refresh IsCustomPreset. SetInactive removes exactly
 * the handlers SetActive adds, under the same null checks, so the two must be changed together.
 */
using System;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using System.ComponentModel.Composition;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// NonShared makes the container build a new instance of this view model for every import.
    /// </summary>
    [Export, PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class ExperienceManagerViewModel : SupportedSideAdjustmentFittingViewModel
    {
        private AutoAcclimationViewModel _autoAccViewModel;
        private ManualAcclimationViewModel _manualAccViewModel;

        [ImportingConstructor]
        public ExperienceManagerViewModel(AutoAcclimationViewModel autoAccViewModel,
            ManualAcclimationViewModel manualAccViewModel,
            IFittingViewModelContext context) : base(context)
        {
            AutoAccViewModel = autoAccViewModel;
            ManualAccViewModel = manualAccViewModel;
        }

        // 042 ExperienceManagerDirector closes its dialog on this event; the view has no close button of its own that raises it
        public event EventHandler CloseCommandExecuted;

        public AutoAcclimationViewModel AutoAccViewModel
        {
            get { return _autoAccViewModel; }
            set { SetProperty(ref _autoAccViewModel, value); }
        }

        public ManualAcclimationViewModel ManualAccViewModel
        {
            get { return _manualAccViewModel; }
            set { SetProperty(ref _manualAccViewModel, value); }
        }

        protected override void SetActive()
        {
            // Sides without a virtual hearing aid are skipped. The matching test in SetInactive
            // keeps adding and removing handlers balanced.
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
            // The memory index may have changed while the panel was inactive and unsubscribed, so
            // IsCustomPreset is announced again on activation.
            OnPropertyChanged(nameof(IsCustomPreset));
            base.SetActive();
        }


        protected override void SetInactive()
        {
            if (RightFI.VirtualHearingAid != null)
            {
                RightFI.FittingDataChanged -= OnFittingDataChanged;
                RightFI.BestFitter.BestFitComplete -= OnBestFitComplete;
            }

            if (LeftFI.VirtualHearingAid != null)
            {
                LeftFI.FittingDataChanged -= OnFittingDataChanged;
                LeftFI.BestFitter.BestFitComplete -= OnBestFitComplete;
            }
            
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            base.SetInactive();
        }

        /// <summary>
        /// A completed best fit forces a full refresh of both children, whereas an ordinary data
        /// change below only asks them to update their UI.
        /// </summary>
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
        /// MEF fills this property import after the constructor runs, so it is null inside the
        /// constructor. The shown code uses it only in SetActive, SetInactive and IsCustomPreset.
        /// </summary>
        [Import]
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; set; }

        public bool IsCustomPreset
        {
            get
            {
                var presetIndex = CurrentMemoryIndexProvider.CurrentMemoryIndex;
                // True when any instrument holds a custom preset at the current memory index; with
                // no instruments it is false.
                return Instruments.Any(fi => PresetUtils.IsCustomPreset(fi.VirtualHearingAid, presetIndex));
            }
        }

        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsCustomPreset));
        }
    }
}
