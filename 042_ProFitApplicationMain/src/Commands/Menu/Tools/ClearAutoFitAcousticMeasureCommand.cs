/*
 * Menu command that clears AutoFit acoustic measurement results for a side the user picks. While a
 * fitting view is active it keeps a subscription on the AutoFit result cache, so side updates
 * re-evaluate CanExecute. Running it shows a modal side selector; on OK with a side chosen, it
 * passes that side and the cache to the AutoFit implementation. The outside-live-fitting overrides
 * add fitting-model checks and then delegate to the inside-live-fitting logic, so both paths share
 * the same rules and dialog.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AutoFit;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Resources.GlobalResources;
using Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore.AutoFit;
using System.Threading.Tasks;
using System.Windows.Controls;
using ProFit.Application.GlobalViews.Toast;

namespace ProFit.Application.Main.Commands.Menu.Tools
{
    /// <summary>
    /// Clear the AutoFit Acoustic Measure
    /// </summary>
    internal class ClearAutoFitAcousticMeasureCommand : HearingAidsCommandBase
    {
        /// <summary>
        /// Remembers which cache holds the SidesUpdated subscription, so the handler is removed
        /// from that same instance later.
        /// </summary>
        private IAutoFitResultCache _resultCacheReference;

        public ClearAutoFitAcousticMeasureCommand(UIActionCategory uiActionCategory)
            : base(uiActionCategory, true, true)
        { }

        public override string Caption
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ClearAutoFitAcousticMeasure);
            }
        }

        private AutoFitManager AutoFitManager { get { return FittingModel.FittingDataManager.AutoFitManager; } }

        private IAutoFitResultCache ResultCacheReference
        {
            get
            {
                return _resultCacheReference;
            }
            set
            {
                // Assigning the same instance is a no-op, so the handler is never attached twice
                // to one cache. Otherwise the subscription moves from the old cache to the new
                // one, and null simply detaches it.
                if (_resultCacheReference == value)
                {
                    return;
                }
                if (_resultCacheReference != null)
                {
                    _resultCacheReference.SidesUpdated -= AutoFitResultCache_SideUpdated;
                }
                _resultCacheReference = value;
                if (_resultCacheReference != null)
                {
                    _resultCacheReference.SidesUpdated += AutoFitResultCache_SideUpdated;
                }
            }
        }

        protected override void OnViewChanged(object sender, ViewChangedEventArgs eventArgs)
        {
            // Base runs first. The cache is attached on entering a fitting and detached on
            // exiting, so no handler stays on a cache from an earlier fitting.
            base.OnViewChanged(sender, eventArgs);

            if (eventArgs.IsEnteringFitting)
            {
                ResultCacheReference = FittingModel.FittingDataManager.AutoFitManager.AutoFitResultCache;
            }
            else if (eventArgs.IsExitingFitting)
            {
                ResultCacheReference = null;
            }
        }

        private void AutoFitResultCache_SideUpdated(object sender, FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>> e)
        {
            // A side update can change AutoFitEnabledSide, which CanExecuteInsideLiveFitting
            // reads, so command state is refreshed.
            FireCanExecuteChanged();
        }

        protected override bool CanExecuteInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            if (!base.CanExecuteInsideLiveFitting(supportedInstruments, parameter))
            {
                return false;
            }

            // Only execute for product that support clearing AF.
            if (AutoFitManager.AutoFitResultCache.AutoFitEnabledSide == FittingSide.None)
            {
                return false;
            }

            return true;
        }

        protected override Task<bool> ExecuteInsideLiveFittingAsync(IReadOnlyPair<IFittingInstrument> supportedInstruments, object parameter)
        {
            // Create a dialog for the clear AutoFit side selector and set up the selector.
            WPFDialog dialog = new WPFDialog()
            {
                ShowSystemMenu = false,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ClearAutoFitAcousticMeasure)
            };

            // The enabled side is read before the dialog opens and passed to the view model
            // together with dialog.Close, which lets the view model close the dialog itself.
            FittingSide side = AutoFitManager.AutoFitResultCache.AutoFitEnabledSide;

            // Create a view with supplied view model, so we could close with the dialog.
            var view = new ClearAutoFitAcousticMeasureView();
            var viewModel = new ClearAutoFitAcousticMeasureViewModel(side, dialog.Close);
            view.DataContext = viewModel;
            dialog.Content = view;

            // Show dialog
            dialog.ShowDialog();

            // Cancel, or OK with no side chosen, returns false and leaves the cache untouched.
            if (viewModel.DialogResult != DialogResult.OK || viewModel.SelectedSide == FittingSide.None)
            {
                return Task.FromResult(false);
            }

            // Clear AF By side selected.
            IAutoFitResultCache resultCache = AutoFitManager.AutoFitResultCache;
            // The cache is fetched again after the modal dialog returns, and the chosen side is
            // cleared in it.
            AutoFitManager.AutoFitImplementation.ClearAutoFit(viewModel.SelectedSide, resultCache);

            // Results come back as completed tasks; the dialog and the clearing both run
            // synchronously on the calling thread.
            return Task.FromResult(true);
        }

        protected override bool GetIsAvailableInsideLiveFitting(IReadOnlyPair<IFittingInstrument> supportedInstruments)
        {
            if (!base.GetIsAvailableInsideLiveFitting(supportedInstruments))
            {
                return false;
            }

            // The command hides unless an AutoFit-supported side overlaps a supported instrument
            // side. For example, AutoFit on Left only with an instrument on Right only gives None.
            if (AutoFitManager.InstrumentSupportedSides.Intersect(supportedInstruments.SupportedSide) == FittingSide.None)
            {
                return false;
            }

            return true;
        }

        protected override bool CanExecuteOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            if (!base.CanExecuteOutsideLiveFitting(programmer, selectedAids, parameter))
            {
                return false;
            }

            // Outside live fitting, a fitting model must exist and have a side sourced from the
            // programmer; the inside-fitting rule is then applied to the model's instruments.
            if (FittingModel == null || !FittingModel.IsAnySupportedSide(FittingInstrumentSource.SProgrammer))
            {
                return false;
            }

            return CanExecuteInsideLiveFitting(FittingModel.FittingInstruments, parameter);
        }

        protected override Task<bool> ExecuteOutsideLiveFittingAsync(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids, object parameter)
        {
            if (FittingModel == null)
            {
                // With no fitting model there is nothing to clear, so the command reports false.
                return Task.FromResult(false);
            }

            return ExecuteInsideLiveFittingAsync(FittingModel.FittingInstruments, parameter);
        }

        protected override bool GetIsAvailableOutsideLiveFitting(IProgrammerInformation programmer, IReadOnlyPair<IDetectedAid> selectedAids)
        {
            if (!base.GetIsAvailableOutsideLiveFitting(programmer, selectedAids))
            {
                return false;
            }

            // Availability accepts programmer or aid sources, which is wider than
            // CanExecuteOutsideLiveFitting (programmer only). The command can therefore be visible
            // yet disabled.
            if (FittingModel == null || !FittingModel.IsAnySupportedSide(FittingInstrumentSource.SProgrammer, FittingInstrumentSource.Aid))
            {
                return false;
            }

            return GetIsAvailableInsideLiveFitting(FittingModel.FittingInstruments);
        }
    }
}
