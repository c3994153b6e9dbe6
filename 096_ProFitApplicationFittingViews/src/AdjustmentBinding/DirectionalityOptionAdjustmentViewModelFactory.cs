/*
 * A directionality option factory whose mediator uses OR binaural selection logic and gets the
 * cancel callback. Its choices are shown in a fixed mode order.
 */
using PRINOZO.VirtualFitting.Features.Directionality;
using ProFit.Controls.General.WPF;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	internal class DirectionalityOptionAdjustmentViewModelFactory : VisibilityEnabledOptionAdjustmentViewModelFactory<DirectionalityMode>
	{
		/// <summary>
		/// Sort key for SortChoices. A mode missing here gets index -1, so it sorts before all
		/// listed modes; OrderBy is stable, so such modes keep their order among themselves.
		/// </summary>
		private static List<DirectionalityMode> _directionalityPositionSortOrder = new List<DirectionalityMode>
		{
			DirectionalityMode.Adaptive,
			DirectionalityMode.Dynamic,
			DirectionalityMode.Directional,
			DirectionalityMode.Omni
		};

		#region Methods

		public override OptionAdjustmentMediator<DirectionalityMode> CreateOptionAdjustmentMediator(
			System.Func<bool> applyChangesBinaurally,
			Framework.Components.Pair<AdjustmentInfo<DirectionalityMode>> mediatedAdjustmentInfos,
			IEventTransactionManager eventTransactionManager)
		{
			return new OptionAdjustmentMediator<DirectionalityMode>(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, CancelPositionChangeFunc)
			{
				IsSelectedBinauralLogic = IsSelectedBinauralLogic.OR
			};
		}

		protected override IEnumerable<NGIOptionAdjustmentChoice<DirectionalityMode>> SortChoices(IEnumerable<NGIOptionAdjustmentChoice<DirectionalityMode>> choices)
		{
			return choices.OrderBy(o => _directionalityPositionSortOrder.IndexOf(o.Position));
		}

		#endregion
	}
}
