/*
 * Creates modeling-vent adjustment view models for each fitting instrument. Each one is wired to
 * the recommendation service and measurement-details provider for the instrument's side. Its
 * choices are rebuilt right after construction. Sorting is inherited unchanged.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

using System;

namespace ProFit.Application.FittingViews.AcousticOptions
{
	public class AcousticOptionsModelingVentAdjustmentViewModelFactory : AcousticOptionsAdjustmentViewModelFactory<ModelingVent>
	{
		/// <summary>
		/// One measurement-details provider per side, indexed by the instrument's Side when a view
		/// model is made.
		/// </summary>
		private readonly IReadOnlyPair<IMeasuredAcousticOptionsDetailsProvider> _acousticOptionDetails;
		public AcousticOptionsModelingVentAdjustmentViewModelFactory(
			Func<IAcousticOptionRecommendationService, ModelingVent> getRecommendedPosition,
			Func<Side, IAcousticOptionRecommendationService> getRecommendationService,
			IReadOnlyPair<IMeasuredAcousticOptionsDetailsProvider> acousticOptionDetails) 
			: base(getRecommendedPosition, getRecommendationService)
		{
			_acousticOptionDetails = acousticOptionDetails;
		}

		#region Overrides of OptionAdjustmentViewModelFactory<ModelingVent>

		public override OptionAdjustmentViewModel<ModelingVent> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<ModelingVent> mediator, AdjustmentInfo<ModelingVent> adjustmentInfo)
		{
			// The instrument's side selects both the recommendation service and the details
			// provider, so each side's vent list reports only its own measurement.
			var viewModel = new AcousticOptionsModelingVentAdjustmentViewModel(
				mediator,
				fi.Side.ToFittingSide(),
				adjustmentInfo.Adjustment,
				ChoiceToolTipSource,
				Sorter,
				_getRecommendedPosition,
				_getRecommendationService( fi.Side ),
				_acousticOptionDetails[fi.Side] );
			// The constructor has stored the details provider by this point. Forcing recreation
			// rebuilds every choice through the overridden CreateChoice, so the "measured" suffix
			// is applied.
			viewModel.RefreshAvailableChoices( forceChoiceRecreation: true );
			return viewModel;
		}

		#endregion Overrides of OptionAdjustmentViewModelFactory<ModelingVent>
	}
}
