/*
 * Maps an earpiece position to a choice in one side's list for binaural mediation. It also
 * supplies a factory that creates this mediator and passes on the base factory's cancel function.
 * The lookup first tries an exact position match. If that fails and the position is one of four
 * earmold kinds, it falls back to the first enabled earmold choice, so an earmold picked on one
 * side can map to a related earmold on the other.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.AcousticOptionsSelection;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.AcousticOptions
{
	public class AcousticOptionsEarpieceAdjustmentMediator : OptionAdjustmentMediator<Earpiece>
	{
		/// <summary>
		/// The positions treated as interchangeable earmolds in the fallback below.
		/// </summary>
		private readonly IReadOnlyList<Earpiece> _earmolds = new[] 
		{
			Earpiece.Earmold,
			Earpiece.CustomAPEarmold,
			Earpiece.RicEarmold,
			Earpiece.ThinTubeEarmold
		};

		public AcousticOptionsEarpieceAdjustmentMediator(
			Func<Boolean> applyChangesBinaurally,
			Pair<AdjustmentInfo<Earpiece>> optionAdjustmentInfos,
			IEventTransactionManager eventTransactionManager,
			CancelPositionChangeFunc<Earpiece> cancelPositionChangeFunc = null)
			: base( applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc )
		{
		}

		private Boolean IsEarmold( Earpiece position )
		{
			return _earmolds.Contains( position );
		}

		/// <summary>
		/// Returns null when the side has no view model, or when nothing matches and the position
		/// is not an earmold.
		/// </summary>
		protected internal override NGIOptionAdjustmentChoice<Earpiece> GetChoiceFromPosition( Side singleSide, Earpiece position )
		{
			var viewModel = AdjustmentViewModels[singleSide];

			if( viewModel != null )
			{
				// An exact match is returned even if that choice is disabled; IsEnabled is checked
				// only in the earmold fallback.
				foreach( var choice in viewModel.AvailableChoices )
				{
					if( Object.Equals( choice.Position, position ) )
					{
						return choice;
					}
				}

				// For example, asking for Earmold on a side that lists only RicEarmold (enabled)
				// and ThinTubeEarmold (disabled) returns the RicEarmold choice. If no listed
				// earmold is enabled, FirstOrDefault yields null.
				if( IsEarmold( position ) )
				{
					// Choose any of the specific earmolds (ignore custom)
					return viewModel.AvailableChoices
						.FirstOrDefault(
							choice =>
							{
								return choice.IsEnabled && IsEarmold( choice.Position );
							} );
				}
			}
			return null;
		}
	}

	public class AcousticOptionsEarpieceAdjustmentViewModelFactory : AcousticOptionsAdjustmentViewModelFactory<Earpiece>
	{
		public AcousticOptionsEarpieceAdjustmentViewModelFactory( 
			Func<IAcousticOptionRecommendationService, Earpiece> getRecommendedPosition,
			Func<Side, IAcousticOptionRecommendationService> getRecommendationService ) 
			: base( getRecommendedPosition, getRecommendationService )
		{
		}

		#region Overrides of OptionAdjustmentViewModelFactory<Earpiece>

		public override OptionAdjustmentMediator<Earpiece> CreateOptionAdjustmentMediator( Func<Boolean> applyChangesBinaurally,
			Pair<AdjustmentInfo<Earpiece>> mediatedAdjustmentInfos,
			IEventTransactionManager eventTransactionManager )
		{
			// CancelPositionChangeFunc comes from the base factory and lets the mediator back out
			// a position change.
			return new AcousticOptionsEarpieceAdjustmentMediator( applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, CancelPositionChangeFunc );
		}

		#endregion Overrides of OptionAdjustmentViewModelFactory<Earpiece>
	}
}
