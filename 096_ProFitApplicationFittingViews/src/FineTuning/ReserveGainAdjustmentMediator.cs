/*
 * Mediates the reserve gain option, records its changes in session notes and builds their
 * before-and-after text from each side's volume control feature. It ignores temporary non-matching
 * choice counts. It builds transaction contexts through the session notes factory and passes
 * itself as the position change provider.
 */
using System;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.FineTuning;

public class ReserveGainAdjustmentMediator : OptionAdjustmentMediator<int>, ISessionNotesPositionChangeProvider<int>
{
	private readonly IReadOnlyPair<IVolumeControlFeature> _volumeControlFeatures;

	public ReserveGainAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> optionAdjustmentInfos, IEventTransactionManager eventTransactionManager, IReadOnlyPair<IVolumeControlFeature> volumeControlFeatures, CancelPositionChangeFunc<int> cancelPositionChangeFunc = null)
		: base(applyChangesBinaurally, optionAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
	{
		_volumeControlFeatures = volumeControlFeatures;
	}

	public override bool IgnoreTemporaryNonMatchingChoiceCount()
	{
		return true;
	}

	protected override IEventTransactionContext CreateEventTransactionContext(FittingSide side, int position, Guid? undoSynchronizationIdOverride = null)
	{
		// The change is recorded as binaural only when changes apply binaurally and the position
		// can be selected on both sides. Otherwise it keeps the given side. The undo text compares
		// the new position with the current one on the monaural side.
		return SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(_sessionNotesDetails, OptionAdjustments, position, (ApplyChangesBinaurally() && CanBeSelectedBinaurally(position)) ? FittingSide.Binaural : side, CalculateUndoText(position, OptionAdjustments[side.ForceMonaural()].Position), this, undoSynchronizationIdOverride);
	}

	public (string localNameAdjustment, string adjustment) GetPositionChange(int position, Side side, bool normalized)
	{
		// The previous value passes no position and the new value passes the given one. Both use
		// the same string key and normalization flag.
		return (PreviousValue: _volumeControlFeatures[side].GetVolumeControlRangeString(ProFitStringKeys.SID_REAL_EAR__INSERTION_GAIN_ATTENUATION_DB, null, null, normalized), NewValue: _volumeControlFeatures[side].GetVolumeControlRangeString(ProFitStringKeys.SID_REAL_EAR__INSERTION_GAIN_ATTENUATION_DB, position, null, normalized));
	}
}
