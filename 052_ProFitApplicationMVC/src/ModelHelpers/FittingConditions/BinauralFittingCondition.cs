/*
 * Combines a right and a left monaural fitting condition into one condition, answering each
 * per-side query by forwarding it to that side's condition. Both sides live in one pair indexed by
 * Side, and either entry may be missing. For a missing side, most queries return null or None,
 * while WasSideOriginallyLive throws. BindToFittingCondition can add or replace a side after
 * construction. The audiometer default-view rule is the one answer that combines both sides.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using Nito.AsyncEx.Interop;
using Nito.AsyncEx;
using ProFit.ProductSelection;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.Common.EAModel;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public partial class BinauralFittingCondition : FittingCondition
    {
        /// <summary>
        /// Indexed by Side.Left and Side.Right; an entry is null when that side has no condition.
        /// </summary>
        private readonly IPair<MonauralFittingCondition> _fittingConditions;

        public IReadOnlyPair<MonauralFittingCondition> FittingConditions => _fittingConditions;

        /// <summary>
        /// Joins the two sides' conditions (right first, as its callers pass them); the audiogram composer and initial
        /// save model are the ones the sides share, taken from whichever side has a condition.
        /// </summary>
        public BinauralFittingCondition(MonauralFittingCondition right, MonauralFittingCondition left)
            : base((right ?? left).AudiogramComposer, (right ?? left).InitialSessionSaveModel)
        {
            // The pair is built left first, the reverse of this constructor's parameter order.
            _fittingConditions = new Pair<MonauralFittingCondition>(left, right);
        }

        /// <summary>
        /// Passes the resolution to each side's own condition, skipping null sides.
        /// </summary>
        public override void CheckForAudiogramConflict(AudiogramConflictResolution? resolutionToApply)
        {
            _fittingConditions.ForEach(fc =>
            {
                if (fc != null)
                {
                    fc.CheckForAudiogramConflict(resolutionToApply);
                }
            });
        }

        /// <summary>
        /// Null when that side has no condition.
        /// </summary>
        public override IMarketedHearingAidController GetMarketedHearingAidController(Side side)
        {
            return _fittingConditions[side]?.GetMarketedHearingAidController(side);
        }

        public FittingType? FittingType { get; set; }

        public override FittingInstrumentSource GetContextInitializeInstrumentSource(Side side)
        {
            // Side.None is answered before the pair is indexed, so it never reaches a side
            // condition.
            if (side == Side.None)
            {
                return FittingInstrumentSource.None;
            }

            return _fittingConditions[side]?.GetContextInitializeInstrumentSource(side) ?? FittingInstrumentSource.None;
        }

        public void BindToFittingCondition(MonauralFittingCondition fittingCondition)
        {
            // The side comes from the condition itself. Only Right or Left is accepted, and any
            // condition already held for that side is replaced.
            switch (fittingCondition.Side)
            {
                case Side.Right:
                case Side.Left:
                    _fittingConditions[fittingCondition.Side] = fittingCondition;
                    break;
                default:
                    throw new Exception("Cannot use BindToFittingCondition with invalid side");
            }
        }

        public override IFittingStateSerializer GetFittingStateSerializer(Side side)
        {
            return _fittingConditions[side]?.GetFittingStateSerializer(side);
        }

        public override bool WasSideOriginallyLive(Side side)
        {
            switch (side)
            {
                case Side.Right:
                case Side.Left:
                    // Unlike the other per-side queries, a missing side condition throws here
                    // instead of returning a default.
                    return _fittingConditions[side]?.WasSideOriginallyLive(side) ?? throw new Exception(string.Format(CultureInfo.InvariantCulture, "GetInitialDirtyState dropped through due to an internal issue for the {0} side", side));
                default:
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "Unable to get WasSideOriginallyLive for Invalid Side {0}", side));
            }
        }

        public override bool IsAudiometerAllowedAsDefaultView
        {
            get
            {
                // With one side supported, that side decides. With both, the audiometer is allowed
                // if either side allows it, so left false and right true gives true. Any other
                // supported side gives true.
                switch (_fittingConditions.SupportedSide)
                {
                    case FittingSide.Right:
                    case FittingSide.Left:
                        if (!_fittingConditions[_fittingConditions.SupportedSide.ToSide()].IsAudiometerAllowedAsDefaultView)
                        {
                            return false;
                        }
                        break;
                    case FittingSide.Binaural:
                        if (!_fittingConditions.Left.IsAudiometerAllowedAsDefaultView &&
                            !_fittingConditions.Right.IsAudiometerAllowedAsDefaultView)
                        {
                            return false;
                        }
                        break;
                }
                return true;
            }
        }

        public override RealTimeCaptureCollection GetCapturedRealTimeData(Side side)
        {
            var result = _fittingConditions[side]?.GetCapturedRealTimeData(side); // request Left or Right even if BothSide fit.
            return result;
        }
    }
}
