/*
 * Runs the self-check fitting screen. On Show it records the preset index active on each valid
 * side and switches those sides to the StarNormal preset; on Hide it switches them back. When both
 * sides are valid, each side is set with the no-event setter and one binaural preset-changed event
 * follows; a single valid side uses the regular setter. The async setters are run to completion
 * through AsyncHelper without blocking the dispatcher. The view model comes from a child fitting
 * container and holds the self-diagnosis manager only while active.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.SelfCheck;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using AsyncHelper = Zenrovio.Shared.Controls.WPF.AsyncHelper;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class SelfCheckDirector : NonGraphFittingScreenDirector
    {
        private SelfCheckView _mainView;

        /// <summary>
        /// Preset indices saved in Show and read back in Hide, one per side.
        /// </summary>
        private int _rightSideMemoryThatWasActiveUponEntering;
        private int _leftSideMemoryThatWasActiveUponEntering;
        private SelfCheckViewModel _viewModel;

        public SelfCheckDirector(ProFitFittingController fittingController) : base(fittingController)
        {
        }


        protected override string GetTitle()
        {
            return string.Empty;  //Hiding title bar

        }


        /// <summary>
        /// NaN width and height leave the view's size unset (Auto in WPF), so it sizes to its host.
        /// </summary>
        protected override FrameworkElement CreateLowerContent()
        {
            _mainView = new SelfCheckView() { Width = double.NaN, Height = double.NaN };
            return _mainView;
        }

        private SelfCheckViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as SelfCheckViewModel;
            }
        }

        /// <summary>
        /// Stores the child container in the inherited _Container field; a serviceProvider that is
        /// not a DataContextServiceProvider is passed on as null by the as-cast.
        /// </summary>
        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            _viewModel = _Container.GetExportedValue<SelfCheckViewModel>();
            return _viewModel;
        }

        /// <summary>
        /// The DataContext is assigned even when CurrentViewModel is null, which clears the view's
        /// binding.
        /// </summary>
        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.SelfCheckManager = Controller.Model.FittingDataManager.SelfDiagnosisManager;
                CurrentViewModel.IsActive = true;
            }
            _mainView.DataContext = CurrentViewModel;
        }

        /// <summary>
        /// SelfCheckManager is cleared here so the view model holds the manager only between
        /// activation and deactivation.
        /// </summary>
        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
                CurrentViewModel.SelfCheckManager = null;
            }
            base.DeActivateCurrentViewModel();
        }

        /// <summary>
        /// Both compatibility overrides return false, so neither check marks this screen as
        /// incompatible.
        /// </summary>
        protected override bool AreCircuitsIncompatible()
        {
            return false;
        }

        protected override bool BinauralAndCircuitsAreIncompatible()
        {
            return false;
        }


        public override void Show()
        {
            if (State.RightContext.IsValidContext && State.LeftContext.IsValidContext)
            {
                // Both contexts are valid, remember and switch both
                _rightSideMemoryThatWasActiveUponEntering = State.RightContext.CurrentPresetIndex;
                _leftSideMemoryThatWasActiveUponEntering = State.LeftContext.CurrentPresetIndex;

                var rightSideStarNormalIndex = PresetUtils.GetStarNormalPresetIndex(State.RightContext.VirtualHearingAid);
                var leftSideStarNormalIndex = PresetUtils.GetStarNormalPresetIndex(State.LeftContext.VirtualHearingAid);
                // Both sides change without their own events; the single binaural notification
                // that follows carries the right side's StarNormal index.
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.RightContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(rightSideStarNormalIndex));
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(leftSideStarNormalIndex));
                _State.FirePresetChanged(rightSideStarNormalIndex, FittingSide.Binaural);
            }
            else if (State.RightContext.IsValidContext)
            {
                _rightSideMemoryThatWasActiveUponEntering = State.RightContext.CurrentPresetIndex;
                // Only the right side is valid: the regular setter is used and no binaural event
                // is fired here.
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.RightContext.SetCurrentPresetIndexAsync(PresetUtils.GetStarNormalPresetIndex(State.RightContext.VirtualHearingAid)));
            }
            else if (State.LeftContext.IsValidContext)
            {
                _leftSideMemoryThatWasActiveUponEntering = State.LeftContext.CurrentPresetIndex;
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexAsync(PresetUtils.GetStarNormalPresetIndex(State.LeftContext.VirtualHearingAid)));
            }

            base.Show();
        }


        public override void Hide()
        {
            // A binaural restore happens only when both sides entered on the same memory.
            // Otherwise each valid side is restored separately through the else branches.
            if (State.RightContext.IsValidContext && State.LeftContext.IsValidContext && _rightSideMemoryThatWasActiveUponEntering == _leftSideMemoryThatWasActiveUponEntering)
            {
                // both contexts are valid and mi were the same upon entering
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.RightContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(_rightSideMemoryThatWasActiveUponEntering));
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexWithoutPresetChangedEventAsync(_leftSideMemoryThatWasActiveUponEntering));
                _State.FirePresetChanged(_rightSideMemoryThatWasActiveUponEntering, FittingSide.Binaural);
            }
            else if (State.RightContext.IsValidContext)
            {
                // Example: entered with right on 2 and left on 3, so the first condition fails.
                // Right is restored to 2 and, because left is also valid, left to 3, each through
                // the regular setter.
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.RightContext.SetCurrentPresetIndexAsync(_rightSideMemoryThatWasActiveUponEntering));
                if (State.LeftContext.IsValidContext)
                {
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexAsync(_leftSideMemoryThatWasActiveUponEntering));
                }
            }
            else if (State.LeftContext.IsValidContext)
            {
                AsyncHelper.RunSyncWithoutBlockingDispatcher(() => State.LeftContext.SetCurrentPresetIndexAsync(_leftSideMemoryThatWasActiveUponEntering));
            }

            // Both saved indices return to 0 after each Hide, so a side that was not valid on the
            // next Show still holds 0.
            _rightSideMemoryThatWasActiveUponEntering = 0;
            _leftSideMemoryThatWasActiveUponEntering = 0;
            base.Hide();
        }



    }
}
