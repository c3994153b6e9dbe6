/*
 * Mediator for the tinnitus volume-control adjustments, and also their session-notes
 * position-change provider. Each change becomes an event transaction that carries undo text and
 * session-notes details. The transaction is binaural when binaural application is on and the
 * position allows it. For session notes, a change is described as a range built from reserve
 * output and attenuation limit: first with both current values, then with the edited one replaced
 * by the new position.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.TinnitusSection
{
  public class TinnitusVolumeControlOptionAdjustmentMediator : OptionAdjustmentMediator<int>, ISessionNotesPositionChangeProvider<int>
  {
    public TinnitusVolumeControlOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
      Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos,
      IEventTransactionManager eventTransactionManager,
      IReadOnlyPair<ITinnitusFeature> tinnitusFeatures,
      bool isAttenuationLimit,
      CancelPositionChangeFunc<int> cancelPositionChangeFunc = null)
            : base(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, cancelPositionChangeFunc)
    {
      _tinnitusFeatures = tinnitusFeatures;
      _isAttenuationLimit = isAttenuationLimit;
    }

    protected override IEventTransactionContext CreateEventTransactionContext(FittingSide side, int position, Guid? undoSynchronizationIdOverride = null)
    {
      // The mediator passes itself as the provider, so session notes call GetPositionChange below.
      // The undo text compares the new position with the current position of the side returned by
      // side.ForceMonaural(Side.Left).
      return SessionNotesEventTransactionContextFactory.CreateEventTransactionContext(_sessionNotesDetails,
                                                                                      OptionAdjustments,
                                                                                      position,
                                                                                      ApplyChangesBinaurally() && CanBeSelectedBinaurally(position) ? FittingSide.Binaural : side,
                                                                                      CalculateUndoText(position,
                                                                                                         OptionAdjustments[
                                                                                                                          side.ForceMonaural(
                                                                                                                                       Side.Left)]
                                                                                                                      .Position),
                                                                                      this,
                                                                                      undoSynchronizationIdOverride);
    }

    /// <summary>
    /// Worked example: the side has reserve output 10 and attenuation limit 20, _isAttenuationLimit
    /// is true, and position is 25. The first range is built from (10, 20) and the second from (10,
    /// 25). With the flag false, the second range would use (25, 20). Each range goes through the
    /// SessionNoteFromTo template and the pair is returned as (before, after).
    /// </summary>
    public (string localNameAdjustment, string adjustment) GetPositionChange(int position, Side side, bool normalized)
    {
      (string fromString, string toString) resultRange = GetFromToRangeStrings(_tinnitusFeatures[side].ReserveOutput.Position,
                                                                               _tinnitusFeatures[side].AttenuationLimit.Position,
                                                                               normalized);
      string resultRangeFromString = resultRange.fromString;
      string resultRangeToString = resultRange.toString;

      (string fromString, string toString) selectedRange = GetFromToRangeStrings(_isAttenuationLimit ? _tinnitusFeatures[side].ReserveOutput.Position : position,
                                                                                 _isAttenuationLimit ? position : _tinnitusFeatures[side].AttenuationLimit.Position,
                                                                                 normalized);
      string selectedRangeFromString = selectedRange.fromString;
      string selectedRangeToString = selectedRange.toString;

      string from = UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.SessionNoteFromTo, resultRangeFromString, resultRangeToString);
      string to = UITranslator.GetFormattedString(ProFitStringEnums.ProFitStringKeys.SessionNoteFromTo, selectedRangeFromString, selectedRangeToString);

      return (from, to);
    }

    /// <summary>
    /// Formats both numbers with a localized format string under the current culture, using the
    /// normalized form when requested. The attenuation limit text comes back as fromString and the
    /// reserve text as toString.
    /// </summary>
    private (string fromString, string toString) GetFromToRangeStrings(int reserveGain, int attenuationLimit, bool normalized)
    {
      string reserveGainString = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                               normalized
                                                ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.MediumTinnitusReserveGain)
                                                : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MediumTinnitusReserveGain),
                                               reserveGain);
      string attenuationLimitString = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                    normalized
                                                     ? UITranslator.GetNormalizedString(ProFitStringEnums.ProFitStringKeys.MediumTinnitusReserveGain)
                                                     : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MediumTinnitusReserveGain),
                                                    attenuationLimit);
      return (attenuationLimitString, reserveGainString);
    }

    private readonly IReadOnlyPair<ITinnitusFeature> _tinnitusFeatures;
    private readonly bool _isAttenuationLimit;
  }
}
