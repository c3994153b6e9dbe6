/*
 * Menu command that opens the SCIF mode view, gated by a UI configuration feature and the bound
 * fitting's SCIF compatibility. For its whole lifetime it listens to application view changes.
 * While in a fitting it also listens to the fitting model's SCIF state changes, and either event
 * refreshes IsScifEnabled, IsAvailable and CanExecute.
 */
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation.Enums;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using System;

namespace ProFit.Application.Main.Commands.Menu.Tools
{
    public class OpenScifModeCommand : UIConfigurationFeatureCommandBase
    {
        /// <summary>
        /// The fitting model currently subscribed to; set on entering a fitting and cleared on
        /// exiting.
        /// </summary>
        FittingModel _fittingModel;

        public OpenScifModeCommand(UIActionCategory uiActionCategory) : base(uiActionCategory, UIConfigurationFeature.UIConfigurationFeatureScifMode)
        {
            AddBlockingCategory(UIActionCategory.FittingAction);

            AppController.Instance.ViewChanged += OnViewChanged;
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ScifMode) + "...";

        public override bool IsAvailable
        {
            get
            {
                // Visible only in a non-remote fitting whose compatibility is
                // MatchedFeatureSetOnly or where SCIF is allowed. CanExecute repeats this test
                // without the remote check.
                return base.IsAvailable && CurrentViewManager.Instance.IsInFitting &&
                       !CurrentViewManager.Instance.BoundFittingState.IsRemoteFitting &&
                       (CurrentViewManager.Instance.BoundFittingState.ScifCompatibility == ScifCompatibility.MatchedFeatureSetOnly || CurrentViewManager.Instance.BoundFittingState.IsScifAllowed);
            }
        }

        public override void Execute(object parameter)
        {
            ProFitController.Instance.NavigateToFitting(FittingViewType.ScifModeView);
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && CurrentViewManager.Instance.IsInFitting &&
                   (CurrentViewManager.Instance.BoundFittingState.ScifCompatibility == ScifCompatibility.MatchedFeatureSetOnly || CurrentViewManager.Instance.BoundFittingState.IsScifAllowed);
        }

        protected void OnViewChanged(object sender, ViewChangedEventArgs e)
        {
            if (e.IsEnteringFitting)
            {
                _fittingModel = ProFitController.Instance.SessionController.FittingController.Model;
                _fittingModel.ScifStateChanged += FittingModel_ScifStateChanged;
            }
            if (e.IsExitingFitting)
            {
                _fittingModel.ScifStateChanged -= FittingModel_ScifStateChanged;
                _fittingModel = null;
            }

            // Refreshes state on every view change, not only on SCIF changes; the null sender and
            // arguments are ignored by the handler.
            FittingModel_ScifStateChanged(null, null);
        }

        /// <summary>
        /// A null bound state reads as false.
        /// </summary>
        public bool IsScifEnabled => CurrentViewManager.Instance.BoundFittingState?.IsScifEnabled ?? false;

        private void FittingModel_ScifStateChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsScifEnabled");
            OnPropertyChanged("IsAvailable");
            FireCanExecuteChanged();
        }
    }
}
