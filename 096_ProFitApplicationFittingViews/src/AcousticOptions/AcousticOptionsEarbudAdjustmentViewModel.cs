/*
 * Earbud choice list for one side's acoustic options adjustment. It builds on the shared acoustic
 * options view model and adds a per-side provider of measurement details. When the choices are
 * built, the entry matching the adjustment's current position gets a translated "measured" suffix,
 * but only if the provider reports that the selected earbud was measured.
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
	public class AcousticOptionsEarbudAdjustmentViewModel : AcousticOptionsAdjustmentViewModel<Earbud>
	{
		private readonly IMeasuredAcousticOptionsDetailsProvider _acousticOptionDetailsProvider;

		public AcousticOptionsEarbudAdjustmentViewModel(
			OptionAdjustmentMediator<Earbud> mediator,
			FittingSide side,
			IAdjustment<Earbud> adjustment,
			ToolTipSource toolTipSource,
			Func<IEnumerable<NGIOptionAdjustmentChoice<Earbud>>, IEnumerable<NGIOptionAdjustmentChoice<Earbud>>> sortChoices,
			Func<IAcousticOptionRecommendationService, Earbud> getRecommendedPosition,
			IAcousticOptionRecommendationService acousticOptionRecommendationService,
			IMeasuredAcousticOptionsDetailsProvider acousticOptionDetailsProvider) 
			: base(mediator, side, adjustment, toolTipSource, sortChoices, getRecommendedPosition, acousticOptionRecommendationService)
		{
			_acousticOptionDetailsProvider = acousticOptionDetailsProvider;
		}

		#region Overrides of OptionAdjustmentViewModelBase<Earbud>

		/// <summary>
		/// Called for each position while the choice list is built. Only the position equal to
		/// OptionAdjustment.Position can get the suffix, and the provider is consulted only for
		/// that position because the &amp;&amp; stops early.
		/// </summary>
		protected override NGIOptionAdjustmentChoice<Earbud> CreateChoice( Earbud position, Int32 index, String mediatedName )
		{
			// EqualityComparer.Default compares the positions without boxing and handles a null
			// position.
			if( EqualityComparer<Earbud>.Default.Equals( position, OptionAdjustment.Position ) && _acousticOptionDetailsProvider.IsSelectedEarbudMeasured() )
			{
				mediatedName = $@"{mediatedName}{UITranslator.GetString( ProFitStringEnums.ProFitStringKeys.MEASURED )}";
			}
			// The base class builds the choice from the possibly suffixed name, so the suffix
			// becomes part of the text shown for that choice.
			return base.CreateChoice( position, index, mediatedName );
		}

		#endregion Overrides of OptionAdjustmentViewModelBase<Earbud>
	}
}
