/*
 * Orders feedback cancellation mode choices by their position in a fixed list, from strong
 * adaptation down to off.
 */
using System.Collections.Generic;
using System.Linq;

using ProFit.Controls.General.WPF;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFactories
{
    internal class FeedbackCancellationModeAdjustmentViewModelFactory : VisibilityEnabledOptionAdjustmentViewModelFactory<FeedbackCancellationMode>
    {
        protected override IEnumerable<NGIOptionAdjustmentChoice<FeedbackCancellationMode>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<FeedbackCancellationMode>> choices)
        {
            // OrderBy is stable. A mode missing from the list gets IndexOf -1 and sorts first. For
            // example, incoming Off, Static, StrongAdaptation come out StrongAdaptation, Static,
            // Off.
            return choices.OrderBy(choice => _feedbackCancellationModePositionSortOrder.IndexOf(choice.Position));
        }

        /// <summary>
        /// The order of this list is the display order of the choices.
        /// </summary>
        private static readonly List<FeedbackCancellationMode> _feedbackCancellationModePositionSortOrder = new List<FeedbackCancellationMode>
        {
            FeedbackCancellationMode.StrongAdaptation,
            FeedbackCancellationMode.SubtleAdaptation,
            FeedbackCancellationMode.Static,
            FeedbackCancellationMode.Off
        };
    }
}
