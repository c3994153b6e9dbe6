/*
 * Wraps one side's option adjustment so that positions the base rejects as not enabled get no
 * choice, and adds a RecommendedPosition property taken from an acoustic-option recommendation
 * service. The constructor subscribes to the service's RecommendationChanged event and Dispose
 * unsubscribes it. Both RefreshAvailableChoices and that event lead to SetRecommendedPosition,
 * which asks the service through the supplied delegate for the position to show.
 */
using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AcousticOptions
{
    public class AcousticOptionsAdjustmentViewModel<T> : OptionAdjustmentViewModel<T>
    {
        public AcousticOptionsAdjustmentViewModel(
            OptionAdjustmentMediator<T> mediator,
            FittingSide side,
            IAdjustment<T> adjustment,
            ToolTipSource toolTipSource,
            Func<System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<T>>, System.Collections.Generic.IEnumerable<NGIOptionAdjustmentChoice<T>>> sortChoices,
            Func<IAcousticOptionRecommendationService, T> getRecommendedPosition,
            IAcousticOptionRecommendationService acousticOptionRecommendationService
            ) : base(mediator, side, adjustment, toolTipSource, sortChoices, null, false)
        {
            _getRecommendedPosition = getRecommendedPosition.ThrowIfNull(nameof(getRecommendedPosition));
            _acousticOptionRecommendationService = acousticOptionRecommendationService.ThrowIfNull(nameof(acousticOptionRecommendationService));
            // The service keeps a reference to this view model through this handler until Dispose
            // removes it.
            _acousticOptionRecommendationService.RecommendationChanged += AcousticOptionRecommendationService_RecommendationChanged;
        }

        protected override NGIOptionAdjustmentChoice<T> CreateChoice(T position, int index, string mediatedName)
        {
            // A position that IsPositionEnabled rejects yields null instead of a choice object.
            if (!IsPositionEnabled(position))
            {
                return null;
            }
            return base.CreateChoice(position, index, mediatedName);
        }

        public T RecommendedPosition
        {
            get { return _recommendedPosition; }
            set { SetProperty(ref _recommendedPosition, value); }
        }

        public override void RefreshAvailableChoices(bool forceChoiceRecreation)
        {
            // Choices are rebuilt first, then the recommendation is recomputed.
            base.RefreshAvailableChoices(forceChoiceRecreation);

            SetRecommendedPosition();
        }

        private void SetRecommendedPosition()
        {
            // When the service says recommendations should not be shown, RecommendedPosition falls
            // back to default(T), the zero value for an enum T or null for a reference T.
            T recommendedPosition = default(T);
            if (_acousticOptionRecommendationService.RecommendationsShouldBeShownToUser)
            {
                recommendedPosition = _getRecommendedPosition(_acousticOptionRecommendationService);
            }
            RecommendedPosition = recommendedPosition;
        }

        private void AcousticOptionRecommendationService_RecommendationChanged(object sender, RecommendationChangedEventArgs e)
        {
            // A null recommendation counts as relevant to every adjustment. Otherwise the runtime
            // type must equal T exactly, so a recommendation of a derived or different type is
            // ignored.
            if (e.Recommendation == null || e.Recommendation.GetType() == typeof(T))
            {
                SetRecommendedPosition();
            }
        }

        public override void Dispose()
        {
            // Unsubscribes before base disposal so no later RecommendationChanged reaches a
            // disposed view model.
            _acousticOptionRecommendationService.RecommendationChanged -= AcousticOptionRecommendationService_RecommendationChanged;
            base.Dispose();
        }

        /// <summary>
        /// Supplied by the factory and called with the side's service to pick which position the
        /// service recommends for this adjustment.
        /// </summary>
        private readonly Func<IAcousticOptionRecommendationService, T> _getRecommendedPosition;
        private readonly IAcousticOptionRecommendationService _acousticOptionRecommendationService;
        private T _recommendedPosition;
    }
}
