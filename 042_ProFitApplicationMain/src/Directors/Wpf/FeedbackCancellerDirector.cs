/*
 * Drives the feedback canceller screen inside the fitting main screen framework. The base class
 * asks it for a title, a graph type, the lower content view and a view model, and it calls
 * activation and deactivation around display. The view model comes from a child composition
 * container that is kept in a field and disposed in Dispose. On activation, the view model
 * receives each side's max stable gain graph view model from the main graph decorator before it is
 * marked active. Show can also display a one-time information message, and Hide can switch to the
 * binaural side selection for CROS fittings.
 */
using System;
using Shared.Framework.MVVM;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;

using PFR = ProFit.Framework.Components.UITranslator;
using PFK = ProFitStringEnums.ProFitStringKeys;

using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Application.FittingViews;
using ProFit.Controls.General.WPF;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Controls.CustomMessageCore;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Director for the feedback canceller screen.
    /// </summary>
    public class FeedbackCancellerDirector : FittingMainDirector
    {
        private CompositionContainer _container;
        private FeedbackCancellerView _mainView;

        /// <summary>
        /// Initializes a new instance of class FeedbackCancellerDirector.
        /// </summary>
        /// <param name="controller">The global controller.</param>
        public FeedbackCancellerDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Returns the title bar string for the feedback canceller.
        /// </summary>
        protected override string GetTitle()
        {
            return PFR.GetString(PFK.TPST_Button_TalnoMex);
        }

        /// <summary>
        /// Requests the max stable gain graph, whose graph view models ActivateCurrentViewModel
        /// later reads from the decorator.
        /// </summary>
        protected override FittingGraphType GetFittingGraphType()
        {
            return FittingGraphType.MaxStableGain;
        }

        /// <summary>
        /// Each call builds a new view and stores it in _mainView, which activation and
        /// deactivation then bind and unbind.
        /// </summary>
        protected override FrameworkElement CreateLowerContent()
        {
            _mainView = new FeedbackCancellerView();

            return _mainView;
        }

        /// <summary>
        /// The service provider is cast with as, so a provider of another type reaches the
        /// container factory as null.
        /// </summary>
        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            return _container.GetExportedValue<FeedbackCancellerViewModel>();
        }

        /// <summary>
        /// Hides the base property with a typed version that returns null when there is no view
        /// model or it is of another type.
        /// </summary>
        private FeedbackCancellerViewModel CurrentViewModel
        {
            get
            {
                return base.CurrentViewModel as FeedbackCancellerViewModel;
            }
        }

        protected override void ActivateCurrentViewModel()
        {
            FeedbackCancellerViewModel vm = this.CurrentViewModel;

            if (vm != null)
            {
                WPFMainGraphDecorator d = GetWpfMainGraphDecorator();

                // The arguments go right side first, then left. The null-conditional operators
                // pass null for any side whose graph view model is absent.
                vm.SetMaxStableGainGraphViewModels(d.RightGraphViewModel?.MaxStableGainGraphViewModel, d.LeftGraphViewModel?.MaxStableGainGraphViewModel);
                vm.IsActive = true;
            }

            // Runs even when vm is null, in which case it clears the view's binding.
            this._mainView.DataContext = this.CurrentViewModel;
            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (this.CurrentViewModel != null)
            {
                this.CurrentViewModel.IsActive = false;
            }

            // Clears the binding so the view stops showing the now inactive view model.
            this._mainView.DataContext = null;
            base.DeActivateCurrentViewModel();
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // A true preference means the message is still pending. It is set to false and
            // committed before the box opens, so later Show calls skip it.
            if (UserPreferencesManagerProxy.Manager.GetBoolPreference(UserPreference.RightClickTalnomexInformationMessageDisplayed))
            {
                UserPreferencesManagerProxy.Manager.SetPendingBoolPreference(UserPreference.RightClickTalnomexInformationMessageDisplayed, false);
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(false);

                SimpleCustomWpfMessageBox.Show(PFR.GetString(PFK.TPST_RightClickTalnomexModeText), PFR.GetString(PFK.TPST_Information), Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.None, "", null);
            }
        }

        /// <summary>
        /// Hides the dialog.
        /// </summary>
        public override void Hide()
        {
            // Only when the left instrument has a virtual hearing aid and a CROS device type other
            // than None is the binaural side button gesture raised, and this happens before the
            // base hide.
            if (Controller.FittingModel.LeftFittingInstrument.VirtualHearingAid != null &&
                Controller.FittingModel.LeftFittingInstrument.CrosDeviceType != CrosDeviceType.None)
            {
                Controller.Gesture_SelectBinauralSideButtonClicked();
            }

            base.Hide();
        }

        public override void Dispose()
        {
            _container?.Dispose();

            base.Dispose();
        }

        #region FittingDirector Members
        /// <summary>
        /// On this screen, reset, noise manager, environment support screen, local context
        /// extensions and memory copy are unavailable. All other features defer to the base class.
        /// </summary>
        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            switch (feature)
            {
                case FittingFeatures.ResetCommand:
                case FittingFeatures.NoiseManager:
                case FittingFeatures.EnvmSupportScreen:
                case FittingFeatures.LocalContextExtensions:
                case FittingFeatures.MemoryCopy:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }
        #endregion
    }
}
