/*
 * Builds AcousticOptionsAdjustmentViewModel instances, one per fitting instrument, each given the
 * recommendation service for that instrument's side. It uses OR binaural enabling and allows the
 * two sides to differ. Its SortChoices keeps the incoming order and only drops an "unknown" choice
 * that is not selected.
 */
using System;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    public class AcousticOptionsAdjustmentViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
    {
        public AcousticOptionsAdjustmentViewModelFactory(Func<IAcousticOptionRecommendationService, T> getRecommendedPosition,
            Func<Side, IAcousticOptionRecommendationService> getRecommendationService) : base(BinauralEnablingMode.OR)
        {
            _getRecommendedPosition = getRecommendedPosition.ThrowIfNull(nameof(getRecommendedPosition));
            _getRecommendationService = getRecommendationService.ThrowIfNull(nameof(getRecommendationService));
            AreBinauralDifferencesSupported = true;
        }

        public override OptionAdjustmentViewModel<T> CreateOptionAdjustmentViewModel(IFittingInstrument fi,
            OptionAdjustmentMediator<T> mediator, AdjustmentInfo<T> adjustmentInfo)
        {
            // _getRecommendationService is called once for each created view model, with the
            // instrument's Side.
            var optionAdjustmentViewModel = new AcousticOptionsAdjustmentViewModel<T>(
                mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource,
                Sorter, _getRecommendedPosition, _getRecommendationService(fi.Side));
            // Forces a full choice rebuild right after construction, so the returned view model
            // already has its choices and RecommendedPosition.
            optionAdjustmentViewModel.RefreshAvailableChoices(true);
            return optionAdjustmentViewModel;
        }

        protected override System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<T>> SortChoices(System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<T>> choices)
        {
            // Matches by position text, ignoring case. For example, "Unknown" or "DomeUnknown"
            // both match, and only the first match is considered. With no match, unknownChoice is
            // null, the null-conditional yields null, and null == false is false, so nothing is
            // removed.
            var unknownChoice = choices.FirstOrDefault(x => x.Position.ToString().ToLowerInvariant().Contains("unknown"));
            if (unknownChoice?.IsSelected == false)
            {
                // Where is deferred, so the removal happens when the caller enumerates the result.
                choices = choices.Where(x => x != unknownChoice);
            }
            return choices;
        }

        protected readonly Func<IAcousticOptionRecommendationService, T> _getRecommendedPosition;
        protected readonly Func<Side, IAcousticOptionRecommendationService> _getRecommendationService;

    }
}
