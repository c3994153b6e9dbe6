/*
 * Mediates the step size option and writes an extra session note when a step size change also
 * alters the volume control range text. Creating a transaction context stores the undo id and the
 * localized and normalized range strings for each side. After the base sets the selection,
 * LowestLevelSetSelected reads those strings again. It records the sides that changed as a
 * before-and-after step size note with the stored undo id, then clears the cache. The cache is
 * therefore only filled between a CreateEventTransactionContext call and the next
 * LowestLevelSetSelected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FineTuning;

public class StepSizeOptionAdjustmentMediator : OptionAdjustmentMediator<int>, ISessionNotesPositionChangeProvider<int>
{
	private readonly IReadOnlyPair<IVolumeControlFeature> _volumeControlFeatures;

	/// <summary>
	/// Set in CreateEventTransactionContext, then used and cleared in LowestLevelSetSelected; null
	/// means no comparison is pending.
	/// </summary>
	private Guid? _undoSynchronizationGuidCache;

	private Pair<string> _localizedVolumeControlRangeCache;

	private Pair<string> _normalizedVolumeControlRangeCache;

	public StepSizeOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, IReadOnlyPair<IVolumeControlFeature> volumeControlFeatures, CancelPositionChangeFunc<int> cancelPositionChangeFunc = null)
		: base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
	{
		_volumeControlFeatures = volumeControlFeatures;
	}

	protected override IEventTransactionContext CreateEventTransactionContext(FittingSide side, int position, Guid? undoSynchronizationIdOverride = null)
	{
		// Recorded as binaural only when changes apply binaurally and the position can be selected
		// on both sides.
		IEventTransactionContext eventTransactionContext = SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(_sessionNotesDetails, OptionAdjustments, position, (ApplyChangesBinaurally() && CanBeSelectedBinaurally(position)) ? FittingSide.Binaural : side, CalculateUndoText(position, OptionAdjustments[side.ForceMonaural()].Position), this, undoSynchronizationIdOverride);
		// The snapshot taken here gives LowestLevelSetSelected a before-state to compare against.
		CacheVolumeControlRangesPriorToStepSizeChange(eventTransactionContext);
		return eventTransactionContext;
	}

	protected override void LowestLevelSetSelected(FittingSide side, int position)
	{
		// The base call comes first, so the strings read below are taken after the selection has
		// been set.
		base.LowestLevelSetSelected(side, position);
		// With no pending snapshot there is nothing to compare, and the cache stays as it is.
		if (_undoSynchronizationGuidCache.HasValue && _localizedVolumeControlRangeCache != null)
		{
			Pair<string> pair = new Pair<string>();
			Pair<string> pair2 = new Pair<string>();
			// Only the sides present in the snapshot are read, so the current pairs cover the same
			// sides.
			foreach (Side singleDormerex2Side in _localizedVolumeControlRangeCache.SupportedSide.GetSingleDormerex2SideIterator())
			{
				pair[singleDormerex2Side] = _volumeControlFeatures[singleDormerex2Side].GetVolumeControlRangeString(ProFitStringKeys.SID_REAL_EAR__INSERTION_GAIN_ATTENUATION_DB);
				pair2[singleDormerex2Side] = _volumeControlFeatures[singleDormerex2Side].GetVolumeControlRangeString(ProFitStringKeys.SID_REAL_EAR__INSERTION_GAIN_ATTENUATION_DB, null, null, normalized: true);
			}
			// Continues only if both whole pairs differ from their snapshots. For example, a
			// change that alters only the normalized text leaves the localized pairs equal, so no
			// note is written.
			if (!_localizedVolumeControlRangeCache.SequenceEqual(pair) && !_normalizedVolumeControlRangeCache.SequenceEqual(pair2))
			{
				Pair<(string, string)> pair3 = new Pair<(string, string)>();
				Pair<(string, string)> pair4 = new Pair<(string, string)>();
				Pair<List<int>> pair5 = new Pair<List<int>>();
				foreach (Side singleDormerex2Side2 in _localizedVolumeControlRangeCache.SupportedSide.GetSingleDormerex2SideIterator())
				{
					// A side whose localized and normalized strings are both unchanged is left out
					// of the note.
					if (_localizedVolumeControlRangeCache[singleDormerex2Side2].Equals(pair[singleDormerex2Side2]) && _normalizedVolumeControlRangeCache[singleDormerex2Side2].Equals(pair2[singleDormerex2Side2]))
					{
						continue;
					}
					pair3[singleDormerex2Side2] = (_localizedVolumeControlRangeCache[singleDormerex2Side2], pair[singleDormerex2Side2]);
					pair4[singleDormerex2Side2] = (_normalizedVolumeControlRangeCache[singleDormerex2Side2], pair2[singleDormerex2Side2]);
					pair5[singleDormerex2Side2] = new List<int>();
					// The hash codes of the reserve gain and attenuation limit objects, when they
					// exist, go into the note context for that side.
					if (_volumeControlFeatures[singleDormerex2Side2].ReserveGain != null)
					{
						pair5[singleDormerex2Side2].Add(_volumeControlFeatures[singleDormerex2Side2].ReserveGain.GetHashCode());
					}
					if (_volumeControlFeatures[singleDormerex2Side2].AttenuationLimit != null)
					{
						pair5[singleDormerex2Side2].Add(_volumeControlFeatures[singleDormerex2Side2].AttenuationLimit.GetHashCode());
					}
				}
				if (pair3.SupportedSide != FittingSide.None)
				{
					// If the factory does not return before-after details, the cast gives null and
					// no note is recorded.
					BeforeAfterSessionNotesAdjustmentDetails details = SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.StepSize) as BeforeAfterSessionNotesAdjustmentDetails;
					if (details != null)
					{
						// The stored undo id gives this note the same undo id as the step size
						// change's transaction.
						BeforeAfterSessionNotesAdjustmentContext sessionAdjustmentContext = new BeforeAfterSessionNotesAdjustmentContext(details, pair3.SupportedSide, pair5, pair3, pair4)
						{
							UndoSynchronizationId = _undoSynchronizationGuidCache.Value
						};
						AppController.Instance.SessionController.FittingController.Model.FittingDataManager.AdjustmentEngine.ProcessSessionAdjustment(sessionAdjustmentContext);
					}
				}
			}
			// The cache is cleared whether or not a note was written, so each snapshot is compared
			// only once.
			_undoSynchronizationGuidCache = null;
			_localizedVolumeControlRangeCache = null;
			_normalizedVolumeControlRangeCache = null;
		}
	}

	public (string localNameAdjustment, string adjustment) GetPositionChange(int position, Side side, bool normalized)
	{
		// The previous text formats the feature's current step size position and the new text
		// formats the requested one. Both use the same string key and the current culture.
		return (PreviousValue: string.Format(CultureInfo.CurrentCulture, normalized ? UITranslator.GetNormalizedString(ProFitStringKeys.SID_STEP_SL__DB) : UITranslator.GetString(ProFitStringKeys.SID_STEP_SL__DB), _volumeControlFeatures[side].StepSize.Position), NewValue: string.Format(CultureInfo.CurrentCulture, normalized ? UITranslator.GetNormalizedString(ProFitStringKeys.SID_STEP_SL__DB) : UITranslator.GetString(ProFitStringKeys.SID_STEP_SL__DB), position));
	}

	private void CacheVolumeControlRangesPriorToStepSizeChange(IEventTransactionContext transactionContext)
	{
		// Replaces any earlier snapshot. The undo id comes from the context's session notes
		// adjustment context.
		_undoSynchronizationGuidCache = transactionContext.SessionNotesAdjustmentContext.UndoSynchronizationId;
		_localizedVolumeControlRangeCache = new Pair<string>();
		_normalizedVolumeControlRangeCache = new Pair<string>();
		// Loops over the features' supported sides, so the snapshot holds the same sides as the
		// features.
		foreach (Side singleDormerex2Side in _volumeControlFeatures.SupportedSide.GetSingleDormerex2SideIterator())
		{
			_localizedVolumeControlRangeCache[singleDormerex2Side] = _volumeControlFeatures[singleDormerex2Side].GetVolumeControlRangeString(ProFitStringKeys.SID_REAL_EAR__INSERTION_GAIN_ATTENUATION_DB);
			_normalizedVolumeControlRangeCache[singleDormerex2Side] = _volumeControlFeatures[singleDormerex2Side].GetVolumeControlRangeString(ProFitStringKeys.SID_REAL_EAR__INSERTION_GAIN_ATTENUATION_DB, null, null, normalized: true);
		}
	}
}
