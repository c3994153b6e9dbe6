/*
 * Creates earbud adjustment view models for each fitting instrument and decides which earbud
 * positions appear and in what order. Each new view model gets the recommendation service and
 * measurement-details provider for the instrument's side. Its choices are then rebuilt at once.
 * SortChoices uses one fixed list of positions both as a filter and as the display order.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using NGFittingAdjustments = ProFit.Application.FittingLogicCore.FittingAdjustments.NGFittingAdjustments;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AcousticOptions
{
	public class AcousticOptionsEarbudAdjustmentViewModelFactory : AcousticOptionsAdjustmentViewModelFactory<Earbud>
	{
		private readonly IReadOnlyPair<IMeasuredAcousticOptionsDetailsProvider> _acousticOptionDetails;
		/// <summary>
		/// Doubles as a whitelist and a ranking. A position's index here is its place in the list,
		/// and positions not listed are never offered.
		/// </summary>
		private readonly List<Earbud> _orderedPositions = new List<Earbud>
		{
			NGFittingAdjustments.EarBudAdjustment.IncompleteEarbud,
			Earbud.Open,
			Earbud.Sleeve,
			Earbud.ActiveOpen,
			Earbud.Occluded,
			Earbud.Tulip,
			Earbud.ActiveOccluded,
			Earbud.Power,
			Earbud.ActiveOccludedPlus
		};

		public AcousticOptionsEarbudAdjustmentViewModelFactory( Func<IAcousticOptionRecommendationService,
			Earbud> getRecommendedPosition,
			Func<Side, IAcousticOptionRecommendationService> getRecommendationService,
			IReadOnlyPair<IMeasuredAcousticOptionsDetailsProvider> acousticOptionDetails ) 
			: base( getRecommendedPosition, getRecommendationService )
		{
			_acousticOptionDetails = acousticOptionDetails;
		}

		#region Overrides of OptionAdjustmentViewModelFactory<Earbud>

		public override OptionAdjustmentViewModel<Earbud> CreateOptionAdjustmentViewModel( IFittingInstrument fi, OptionAdjustmentMediator<Earbud> mediator, AdjustmentInfo<Earbud> adjustmentInfo )
		{
			// The side picks both the recommendation service and the IReadOnlyPair entry for
			// measurement details, so both sides never share a provider.
			var viewModel = new AcousticOptionsEarbudAdjustmentViewModel(
				mediator,
				fi.Side.ToFittingSide(),
				adjustmentInfo.Adjustment,
				ChoiceToolTipSource,
				Sorter,
				_getRecommendedPosition,
				_getRecommendationService( fi.Side ),
				_acousticOptionDetails[fi.Side] );
			// Runs after the constructor has stored the details provider. Forcing recreation
			// rebuilds every choice through the overridden CreateChoice, so the "measured" suffix
			// is applied.
			viewModel.RefreshAvailableChoices( forceChoiceRecreation: true );
			return viewModel;
		}

		#endregion Overrides of OptionAdjustmentViewModelFactory<Earbud>

		protected override IEnumerable<NGIOptionAdjustmentChoice<Earbud>> SortChoices( IEnumerable<NGIOptionAdjustmentChoice<Earbud>> choices )
		{
			// Choices whose position is not in _orderedPositions are dropped, and the rest are
			// ordered by list index. For example, Power, Open and an unlisted position come out as
			// Open (index 1) then Power (index 7). OrderBy is stable, so choices with equal
			// positions keep their input order.
			return choices
				.Where( choice => _orderedPositions.Contains( choice.Position ) )
				.OrderBy( choice => _orderedPositions.IndexOf( choice.Position ) );
		}
	}
}
