/*
 * Builds the ordered swap-fit wizard step view models and, in parallel, the step labels in the
 * steps view model. BuildSteps must be called first: it stores the progress callback and Next
 * command that TransferViewModel receives, reads the wizard data from the data builder, and fills
 * both lists. The steps are Begin, one SelectOptions per qualifying side, Transfer, and Complete.
 * The labels are Begin, one select-options label per qualifying side, Calculate, and Transfer.
 * Both lists therefore always hold the same count: 1 + n + 2, where n is the number of qualifying
 * sides.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.SwapFit
{
    [Export(typeof(ISwapFitWizardStepBuilder)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class SwapFitWizardStepBuilder : ISwapFitWizardStepBuilder
    {
        private FittingSide _swapFitSide;

        private readonly IFeatureCommandExecutor _featureCommandExecutor;

        private Action<int, FittingSide> _updateProgress;

        private ICommand _nextCommand;

        private readonly Pair<IFittingInstrument> _instruments;

        private readonly IFittingViewModelContext _context;

        private readonly ISwapFitWizardDataBuilder _wizardDataBuilder;

        public ICopyHelper CopyHelper { get; }

        [ImportingConstructor]
        public SwapFitWizardStepBuilder(ISwapFitWizardDataBuilder wizardDataBuilder, ISwapFitStepsViewModel stepsViewModel, IFeatureCommandExecutor featureCommandExecutor, ICopyHelper copyHelper, IFittingViewModelContext context)
        {
            _context = context;
            // The pair is built left then right, and GetInstrument selects from it by side.
            _instruments = new Pair<IFittingInstrument>(context.LeftInstrument, context.RightInstrument);

            _wizardDataBuilder = wizardDataBuilder;

            StepsViewModel = stepsViewModel;

            WizardSteps = new ObservableCollection<ISwapFitWizardViewModel>();

            _featureCommandExecutor = featureCommandExecutor;
            CopyHelper = copyHelper;
        }

        public ObservableCollection<ISwapFitWizardViewModel> WizardSteps { get; }

        public ISwapFitStepsViewModel StepsViewModel { get; }

        public SwapFitWizardData WizardData { get; private set; }

        public void BuildSteps(Action<int, FittingSide> updateProgress, ICommand nextCommand)
        {
            // Stored for TransferViewModel, which is created later in SetupWizardSteps.
            _updateProgress = updateProgress;
            _nextCommand = nextCommand;

            WizardData = _wizardDataBuilder.WizardData;

            _swapFitSide = WizardData.SwapFitSide;

            SetupWizardSteps();
        }

        private void SetupWizardSteps()
        {
            StepsViewModel.AddStep(UITranslator.GetString(ProFitStringKeys.SwapFit_StepDialogBegin));

            WizardSteps.Add(new BeginSwapFitViewModel(WizardData, _context));

            SetupSelectOptionsStep();

            StepsViewModel.AddStep(UITranslator.GetString(ProFitStringKeys.SwapFit_StepDialogCalculate));
            StepsViewModel.AddStep(UITranslator.GetString(ProFitStringKeys.SwapFit_StepDialogTransfer));

            // The steps view model moves its current label once during building, before any wizard
            // navigation happens.
            StepsViewModel.MoveCurrentStepToNext();

            WizardSteps.Add(new TransferViewModel(WizardData, _featureCommandExecutor, _updateProgress, _nextCommand,
                CopyHelper,
                _context));

            WizardSteps.Add(new CompleteSwapFitViewModel(WizardData, _context));
        }

        private void SetupSelectOptionsStep()
        {
            _swapFitSide.DoForApplicableSides(side =>
            {
                // A side is skipped when its aid is a CROS transmitter or not a standard product;
                // such a side gets neither a step nor a label.
                if (IsFittingAidACrosTransmitter(side) || !IsFittingAidAStandardProduct(side))
                {
                    return;
                }

                WizardSteps.Add(new SelectOptionsViewModel(WizardData, side, _context));
                // The label is added in the same pass as its step, so the label order matches the
                // order of the SelectOptions steps.
                AddSelectOptionStepWithSide(side);
            });
        }

        private void AddSelectOptionStepWithSide(FittingSide side)
        {
            // Produces the select-options text plus " - " and a side name: Right for the right
            // side, Left for any other value.
            StepsViewModel.AddStep(UITranslator.GetString(ProFitStringKeys.SwapFit_StepDialogSelectOptions) + " - " + 
                                   (side == FittingSide.Right ? 
                                       UITranslator.GetString(ProFitStringKeys.RemoteProgramming_Right) :
                                       UITranslator.GetString(ProFitStringKeys.RemoteProgramming_Left)));
        }

        private IFittingInstrument GetInstrument(FittingSide side)
        {
            return side == FittingSide.Left ? _instruments.Left : _instruments.Right;
        }

        /// <summary>
        /// A null instrument makes this comparison false, which counts as not standard.
        /// </summary>
        private bool IsFittingAidAStandardProduct(FittingSide side) => 
            GetInstrument(side)?.VirtualHearingAid.HearingAidConfiguration.ProductType == ProductType.Standard;

        /// <summary>
        /// A null VirtualHearingAid makes this false, which counts as not a transmitter.
        /// </summary>
        private bool IsFittingAidACrosTransmitter(FittingSide side) => 
            GetInstrument(side).VirtualHearingAid?.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.Transmitter;
    }
}
