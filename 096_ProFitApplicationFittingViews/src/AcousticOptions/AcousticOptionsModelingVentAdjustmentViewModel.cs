/*
 * Modeling-vent choice list for one side's acoustic options adjustment. It builds on the shared
 * acoustic options view model and adds a per-side provider of measurement details. When the
 * choices are built, the entry for the adjustment's current vent position gets a translated
 * "measured" suffix, but only if the provider reports that the selected vent was measured.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;	
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;

using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using System;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.AcousticOptions
{
	public class AcousticOptionsModelingVentAdjustmentViewModel : AcousticOptionsAdjustmentViewModel<ModelingVent>
	{
		private readonly IMeasuredAcousticOptionsDetailsProvider _acousticOptionDetails;

		public AcousticOptionsModelingVentAdjustmentViewModel(
			OptionAdjustmentMediator<ModelingVent> mediator,
			FittingSide side,
			IAdjustment<ModelingVent> adjustment,
			ToolTipSource toolTipSource,
			Func<IEnumerable<NGIOptionAdjustmentChoice<ModelingVent>>, IEnumerable<NGIOptionAdjustmentChoice<ModelingVent>>> sortChoices,
			Func<IAcousticOptionRecommendationService, ModelingVent> getRecommendedPosition,
			IAcousticOptionRecommendationService acousticOptionRecommendationService,
			IMeasuredAcousticOptionsDetailsProvider acousticOptionDetails)
			: base(mediator, side, adjustment, toolTipSource, sortChoices, getRecommendedPosition, acousticOptionRecommendationService)
		{
			_acousticOptionDetails = acousticOptionDetails;
		}

		#region Overrides of OptionAdjustmentViewModelBase<ModelingVent>

		/// <summary>
		/// Called for each position while the choice list is built. Only the currently set position
		/// can get the suffix, and IsSelectedVentMeasured is called only for that position because
		/// the &amp;&amp; stops early.
		/// </summary>
		protected override NGIOptionAdjustmentChoice<ModelingVent> CreateChoice( ModelingVent position, Int32 index, String mediatedName )
		{
			if( EqualityComparer<ModelingVent>.Default.Equals( position, OptionAdjustment.Position ) && _acousticOptionDetails.IsSelectedVentMeasured() )
			{
				mediatedName = $@"{mediatedName}{UITranslator.GetString( ProFitStringEnums.ProFitStringKeys.MEASURED )}";
			}

			// The base class builds the choice from the possibly suffixed name, so the suffix
			// shows in that choice's text.
			return base.CreateChoice( position, index, mediatedName );
		}

		#endregion Overrides of OptionAdjustmentViewModelBase<ModelingVent>
	}
}
