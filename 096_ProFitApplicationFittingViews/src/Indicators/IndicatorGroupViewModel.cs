/*
 * Drives a level up/down control and a reset button for one indicator group and style category
 * across the binaural sides. GetLevelUpDownAdjustment creates and caches an
 * IndicatorGroupLevelAdjustment for each instrument, and RefreshPresentationLevelAdjustmentContext
 * turns these into PresentationLevelAdjustmentContext. IncrementCommand and DecrementCommand
 * forward to that context's active adjustment and re-raise its CanExecuteChanged, while reset
 * works directly on each side's group inside one binaural transaction. The performance string
 * context exists only between SetActive and SetInactive and is refilled for each side on every
 * refresh.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.Indicators
{
	public class IndicatorGroupViewModel : AdjustmentFittingViewModel, IDisposable
	{
		/// <summary>
		/// Holds one level adjustment per instrument, created on first request in
		/// GetLevelUpDownAdjustment and reused after that.
		/// </summary>
		private readonly Dictionary<IFittingInstrument, IndicatorGroupLevelAdjustment> _adjustments = new Dictionary<IFittingInstrument, IndicatorGroupLevelAdjustment>();
		private readonly IndicatorGroup _indicatorGroup;
		private readonly IndicatorGroupId _indicatorGroupId;
		private readonly IndicatorStyleCategory _indicatorStyleCategory;
		private readonly IndicatorGroupStringData _indicatorStringData;
		private readonly FittingSide _usableSide;
		private readonly DelegateCommand _resetCommand;
		/// <summary>
		/// Created in SetActive and disposed in SetInactive; between those calls,
		/// RefreshAdjustmentViewModels fills it for each side.
		/// </summary>
		private IndicatorGroupPerformanceStringContext _performanceStringContext;
		private PreviewableCommand _incrementLevelCommand;
		private PreviewableCommand _decrementLevelCommand;

		public IndicatorGroupViewModel(
			IFittingViewModelContext context,
			IndicatorGroup indicatorGroup,
			IndicatorGroupId indicatorGroupId,
			IndicatorStyleCategory indicatorStyleCategory,
			IndicatorGroupStringData indicatorStringData,
			FittingSide usableSide = FittingSide.None)
			: base(context)
		{
			_indicatorGroup = indicatorGroup;
			_indicatorGroupId = indicatorGroupId;
			_indicatorStyleCategory = indicatorStyleCategory;
			_indicatorStringData = indicatorStringData ?? throw new ArgumentNullException(nameof(indicatorStringData));
			_resetCommand = new DelegateCommand(ExecuteReset, CanExecuteReset);
			// The outer commands delegate to the presentation context's active adjustment, so they
			// stay disabled until that context and its active adjustment exist.
			IncrementCommand = new PreviewableCommand
			{
				BasicCommand = new DelegateCommand(ExecuteIncrementLevel, CanExecuteIncrementLevel)
			};
			DecrementCommand = new PreviewableCommand
			{
				BasicCommand = new DelegateCommand(ExecuteDecrementLevel, CanExecuteDecrementLevel)
			};
			// Where a side has a group, a change in its ability to change levels triggers a
			// re-check of the reset command; Dispose removes these handlers for the same sides.
			foreach (Side side in SideHelper.BinauralSingleSideIterator)
			{
				var indicatorGroupForSide = GetIndicatorGroupForSide(side);
				if (indicatorGroupForSide != null)
				{
					indicatorGroupForSide.CanChangeLevelsChanged += FeatureOnAnyStylesOrLevelsChanged;
				}
			}
			// FittingSide.None means no restriction was given, so every supported side is usable.
			_usableSide = usableSide == FittingSide.None ? SupportedSide : usableSide;
		}

		/// <summary>
		/// Falls back to the usable side when the current side lies outside it: with usable Left
		/// and current Right, actions go to Left.
		/// </summary>
		private FittingSide ActiveSide => _usableSide.IsSideIncluded(CurrentSide) ? CurrentSide : _usableSide;

		public virtual string Label
		{
			get { return _indicatorStringData.Label; }
		}

		public virtual IndicatorGroupId IndicatorGroup
		{
			get { return _indicatorGroupId; }
		}

		/// <summary>
		/// Reset is possible if any side in ActiveSide can reset. For the All group, a nonzero
		/// level also counts even when the group reports it cannot reset, so a level of 5 on one
		/// side enables the command.
		/// </summary>
		protected virtual bool CanExecuteReset(object parameter)
		{
			var anyCanReset = false;
			foreach (var singleSide in ActiveSide.GetSingleDormerex2SideIterator())
			{
				var indicatorGroup = GetIndicatorGroupForSide(singleSide);
				if (indicatorGroup != null)
				{
					switch (_indicatorStyleCategory)
					{
						case IndicatorStyleCategory.Speech:
							anyCanReset |= indicatorGroup.CanResetSpeechLevel || (_indicatorGroupId == IndicatorGroupId.All && indicatorGroup.SpeechLevel != 0);
							break;
						case IndicatorStyleCategory.Tone:
							anyCanReset |= indicatorGroup.CanResetToneLevel || (_indicatorGroupId == IndicatorGroupId.All && indicatorGroup.ToneLevel != 0);
							break;
						default:
							break;
					}
				}
			}
			return anyCanReset;
		}

		protected virtual void ExecuteReset(object param)
		{
			var eventTransactionContext = new EventTransactionContext(TransactionType.All)
			{
				UndoText = GetResetUndoText()
			};
			// Every side's reset runs inside one binaural event transaction carrying the reset
			// undo text. Sides that cannot reset are skipped, using the same test as
			// CanExecuteReset.
			using (FittingDataManager.CreateBinauralEventTransaction(eventTransactionContext))
			{
				foreach (var singleSide in ActiveSide.GetSingleDormerex2SideIterator())
				{
					var indicatorGroup = GetIndicatorGroupForSide(singleSide);
					if (indicatorGroup != null)
					{
						switch (_indicatorStyleCategory)
						{
							case IndicatorStyleCategory.Speech:
								if (indicatorGroup.CanResetSpeechLevel || (_indicatorGroupId == IndicatorGroupId.All && indicatorGroup.SpeechLevel != 0))
								{
									indicatorGroup.ResetSpeechLevel();
								}
								break;
							case IndicatorStyleCategory.Tone:
								if (indicatorGroup.CanResetToneLevel || (_indicatorGroupId == IndicatorGroupId.All && indicatorGroup.ToneLevel != 0))
								{
									indicatorGroup.ResetToneLevel();
								}
								break;
							default:
								break;
						}
					}
				}
			}
			// The tracking action is recorded after the transaction has been disposed, and it is
			// recorded even if no side was reset.
			TrackData.TrackIndicatorScreenAction(_indicatorStringData.ExecuteResetDataTracking.Key, _indicatorStringData.ExecuteResetDataTracking.Value);
		}

		/// <summary>
		/// Handlers are removed from the old active adjustment before the context is replaced and
		/// added to the new one afterwards, so no handler is left on commands that are no longer
		/// shown.
		/// </summary>
		protected virtual void RefreshPresentationLevelAdjustmentContext()
		{
			UnbindPresentationViewmodelContextEvents();
			PresentationLevelAdjustmentContext =
				this.RefreshAdjustmentViewModel(PresentationLevelAdjustmentContext, GetLevelUpDownAdjustment,
					_indicatorStringData.GetTranslatedPresentationLevelToolTip());
			BindPresentationViewModelContextEvents();
		}

		protected virtual string GetResetUndoText()
		{
			return _indicatorStringData.GetTranslatedUndoResetString();
		}

		public void Dispose()
		{
			// Releases the context and the inner commands, then undoes the constructor's
			// subscriptions on each side's group.
			PresentationLevelAdjustmentContext.AttemptDispose();
			DecrementCommand.BasicCommand.AttemptDispose();
			IncrementCommand.BasicCommand.AttemptDispose();
			foreach (Side side in SideHelper.BinauralSingleSideIterator)
			{
				var indicatorGroupForSide = GetIndicatorGroupForSide(side);
				if (indicatorGroupForSide != null)
				{
					indicatorGroupForSide.CanChangeLevelsChanged -= FeatureOnAnyStylesOrLevelsChanged;
				}
			}
		}

		protected override void SetActive()
		{
			// Create the stringContext for the indicator group VM being displayed.
			// The indicator group VM is responsible for the lifetime of IndicatorGroupPerformanceStringContext.
			_performanceStringContext = new IndicatorGroupPerformanceStringContext(ViewModelContext);
			// The context is assigned before base.SetActive runs, so any work started from there
			// finds it set; RefreshAdjustmentViewModels uses it without a null check.
			base.SetActive();

			// Incase we are not refreshing the PresentationLevelAdjustmentContext bind to the events
			// so we can update the audio performance real world values properly.
			if (PresentationLevelAdjustmentContext?.ActiveAdjustment != null)
			{
				PresentationLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;
				PresentationLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;
			}
		}

		/// <summary>
		/// Besides hooking both inner commands, copies their tool tips onto the outer commands so
		/// the bound buttons show the same text.
		/// </summary>
		protected void BindPresentationViewModelContextEvents()
		{
			if (PresentationLevelAdjustmentContext?.ActiveAdjustment != null)
			{
				PresentationLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;
				PresentationLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged += BasicCommand_CanExecuteChanged;

				if (IncrementCommand != null)
				{
					IncrementCommand.ToolTip = PresentationLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.ToolTip;
				}
				if (DecrementCommand != null)
				{
					DecrementCommand.ToolTip = PresentationLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.ToolTip;
				}
			}
		}

		protected void UnbindPresentationViewmodelContextEvents()
		{
			if (PresentationLevelAdjustmentContext?.ActiveAdjustment != null)
			{
				PresentationLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
				PresentationLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
			}
		}

		protected override void SetInactive()
		{
			base.SetInactive();
			// Incase we are not refreshing the AdjustmentContext unbind to the adjusment command events.
			if (PresentationLevelAdjustmentContext?.ActiveAdjustment != null)
			{
				PresentationLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
				PresentationLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.CanExecuteChanged -= BasicCommand_CanExecuteChanged;
			}

			// Delete the stringContext for the indicator group VM being hidden.
			// The indicator group VM is responsible for the lifetime of IndicatorGroupPerformanceStringContext.
			_performanceStringContext.Dispose();
		}

		protected override void RefreshAdjustmentViewModels()
		{
			base.RefreshAdjustmentViewModels();
			// The presentation context is rebuilt before the commands raise CanExecuteChanged at
			// the end, because their CanExecute methods read from it.
			RefreshPresentationLevelAdjustmentContext();
			OnPropertyChanged(nameof(PresentationLevelAdjustmentContext));
			foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
			{
				// A side gets its adjustment in the performance context only while the view is
				// active and the side falls within ActiveSide. Otherwise the side is cleared with
				// null, and so is a side whose instrument yields no adjustment.
				if (IsActive && ActiveSide.IsSideIncluded(side))
				{
					var adjustmentInfo = GetLevelUpDownAdjustment(Instruments[side]);
					var adjustmentSide = adjustmentInfo?.Adjustment;
					_performanceStringContext.SetAdjustment(side, adjustmentSide);
				}
				else
				{
					_performanceStringContext.SetAdjustment(side, null);
				}
			}
			OnPropertyChanged(nameof(PerformanceStringContext));
			_resetCommand.FireCanExecuteChanged();
			((DelegateCommand)IncrementCommand.BasicCommand).FireCanExecuteChanged();
			((DelegateCommand)DecrementCommand.BasicCommand).FireCanExecuteChanged();
		}

		public ICommand ResetCommand
		{
			get { return _resetCommand; }
		}

		public PreviewableCommand IncrementCommand
		{
			get { return _incrementLevelCommand; }
			set { this.SetProperty(ref _incrementLevelCommand, value, nameof(IncrementCommand)); }
		}

		public PreviewableCommand DecrementCommand
		{
			get { return _decrementLevelCommand; }
			set { this.SetProperty(ref _decrementLevelCommand, value, nameof(DecrementCommand)); }
		}

		public UpDownBinauralAdjustmentViewModel PresentationLevelAdjustmentContext { get; internal set; }

		public PerformanceStringContext PerformanceStringContext => _performanceStringContext;

		private void ExecuteIncrementLevel(object parameter)
		{
			// Increment levels and tell any bound controls to check conditions to see 
			// if the increment command is still able to be fired.
			PresentationLevelAdjustmentContext.ActiveAdjustment.IncrementCommand.BasicCommand.Execute(parameter);
			((DelegateCommand)IncrementCommand.BasicCommand).FireCanExecuteChanged();
		}

		private bool CanExecuteIncrementLevel(object parameter)
		{
			// Comparing with true turns a missing context or active adjustment into false, which
			// disables the command.
			return PresentationLevelAdjustmentContext?.ActiveAdjustment?.IncrementCommand.BasicCommand.CanExecute(parameter) == true;
		}

		protected void ExecuteDecrementLevel(object parameter)
		{
			// Decrement levels and tell any bound controls to check conditions to see 
			// if the decrement command is still able to be fired.
			PresentationLevelAdjustmentContext.ActiveAdjustment.DecrementCommand.BasicCommand.Execute(parameter);
			((DelegateCommand)DecrementCommand.BasicCommand).FireCanExecuteChanged();
		}

		private bool CanExecuteDecrementLevel(object parameter)
		{
			return PresentationLevelAdjustmentContext?.ActiveAdjustment?.DecrementCommand.BasicCommand.CanExecute(parameter) == true;
		}

		/// <summary>
		/// A change in either inner command re-raises CanExecuteChanged on both outer commands,
		/// since one step can change whether either direction is possible.
		/// </summary>
		private void BasicCommand_CanExecuteChanged(object sender, EventArgs e)
		{
			((DelegateCommand)DecrementCommand.BasicCommand).FireCanExecuteChanged();
			((DelegateCommand)IncrementCommand.BasicCommand).FireCanExecuteChanged();
		}

		private void FeatureOnAnyStylesOrLevelsChanged(object sender, EventArgs eventArgs)
		{
			// Update reset VM state when indicators update.
			_resetCommand.FireCanExecuteChanged();
		}

		protected AdjustmentInfo<int> GetLevelUpDownAdjustment(IFittingInstrument fi)
		{
			// Instruments outside the usable side get null, and RefreshAdjustmentViewModels then
			// clears that side in the performance context.
			if (!_usableSide.IsSideIncluded(fi.Side))
			{
				return null;
			}
			// A cached adjustment is wrapped again with the shared undo text plus session-notes
			// details built from its plain and normalized names. A newly created adjustment is
			// wrapped with the undo text only.
			if (_adjustments.TryGetValue(fi, out var adjustment))
			{
				return CreateAdjustmentInfo(adjustment,
					new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.advancedUI__levelHistoryUndoText), false, UndoTextTypeOption.IncreaseDecrease),
					SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.IndicatorGroupLevel,
						(adjustment.GetAdjustmentName(false), adjustment.GetAdjustmentName(true))));
			}

			// The adjustment's constructor throws if this instrument's indicators feature has no
			// group with _indicatorGroupId.
			adjustment = new IndicatorGroupLevelAdjustment(fi.VirtualHearingAid.GetComponent<IIndicatorsFeature>(),
				_indicatorGroupId, _indicatorStyleCategory, _indicatorGroup);
			_adjustments[fi] = adjustment;
			return CreateAdjustmentInfo(adjustment,
				new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.advancedUI__levelHistoryUndoText), false, UndoTextTypeOption.IncreaseDecrease));
		}

		protected IIndicatorGroup GetIndicatorGroupForSide(Side singleSide)
		{
			// Returns null when the side has no instrument, hearing aid, indicators feature or
			// matching group; every caller skips such sides.
			var indicatorFeature = GetInstrument(singleSide)?.VirtualHearingAid?.GetComponent<IIndicatorsFeature>();
			return indicatorFeature != null && indicatorFeature.IndicatorGroups.TryGetValue(_indicatorGroupId, out var groupForSide) ? groupForSide : null;
		}
	}

}
