/*
 * Drives the verify-comfort curve: it moves integer adjustments on one or both ears' instruments
 * in response to handle drags and key presses, plays an audiometer tone when a handle is
 * double-clicked, and reports the positions and hash codes of the selected adjustments for each
 * side. The adjustments come from GetUpDownAdjustmentsOnCurrentMemoryVerifyComfort as primary
 * (Key) and dependent (Value) pairs. Shifts are applied with the sign of the delta inverted. An
 * upward shift at MaxOutput may also move the dependent adjustment up one step when two modeled
 * responses lie within 2 dB.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// NonShared creation gives each MEF import its own instance.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class VerifyComfortCurveViewModel : CurveViewModel
    {
        /// <summary>
        /// The adjustment and position methods call this without a null check, so it must be
        /// assigned before they run.
        /// </summary>
        public Func<CurveInputLevel, IFittingInstrument, List<int>, List<KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>>> GetUpDownAdjustmentsOnCurrentMemoryVerifyComfort { get; internal set; }
        /// <summary>
        /// Optional; when unset, GetMinimumMaximumRange passes the selected handle indices through
        /// as channel indices.
        /// </summary>
        public Func<List<int>, List<int>> GetChannelIndicesFromGrabHandleIndices { get; internal set; }

        [ImportingConstructor]
        public VerifyComfortCurveViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
        }

        /// <summary>
        /// Returns false for any pair of indices; nothing else happens on a press over the curve.
        /// </summary>
        public override bool OnMouseDownOverCurve(int leftIdx, int rightIndex)
        {
            return false;
        }

        protected override SpectrumRange GetMinimumMaximumRange(CouplerMode couplerMode, LevelUnit levelUnit, InputStimulusType inputStimulusType, List<int> selectedIndices)
        {
            var dormerex2Indices = GetChannelIndicesFromGrabHandleIndices != null ? GetChannelIndicesFromGrabHandleIndices(selectedIndices) : selectedIndices;
            // Pulsed is passed whatever inputStimulusType holds, and the flag is true for every
            // curve level except MaxOutput.
            return ModelingResponseService.GetMinimumMaximumRange(FittingInstrument.CurrentPresetIndex, ModelInputLevel, couplerMode, levelUnit, InputStimulusType.Pulsed, CurveInputLevel != CurveInputLevel.MaxOutput, dormerex2Indices);
        }

        protected override void TrackGraphicalAdjustments() { }

        public override async void OnMouseDoubleClickOverHandle(int idx)
        {
            // Only one curve at a time may play tones: CurvePlayingTones must still be null.
            if (AudiometerManager != null && AdjustableFrequencies != null && FittingGraphViewModel.VerifyComfort.CurvePlayingTones == null)
            {
                WpfGraphicalAdjustmentsService.SetSelectedIndices(CurveInputLevel, new List<int>() { idx }, Side);

                // Soft gives 50, MaxOutput gives 90, and any other level gives 200.
                var dbHl = CurveInputLevel == CurveInputLevel.Soft ? 50.0 : (CurveInputLevel == CurveInputLevel.MaxOutput ? 90.0 : 200.0);
                LastIdxClickedForCalculatingShiftRange = idx;

                // Play tones
                var hz = AdjustableFrequencies[idx];
                // Set before the await so that further double-clicks fail the guard above while
                // the tone plays.
                FittingGraphViewModel.VerifyComfort.CurvePlayingTones = this;
           
                await AudiometerManager.PlayToneAsync(hz, Curve[hz], dbHl);
            }
        }

        /// <summary>
        /// Visits each side given by CurrentSide. Another side is used only when the ears are
        /// binaurally compatible, and its adjustments come from the other graph's instrument.
        /// actualNewPrimaryPos returns the integer average of the primary positions on this view
        /// model's side.
        /// </summary>
        public override void OnAdjustmentChange_MouseOnHandle(int idxPrimaryHandle, int positionDelta, out int actualNewPrimaryPos, out bool atLeastOneAdjustmentChanged)
        {
            actualNewPrimaryPos = 0;
            atLeastOneAdjustmentChanged = false;

            var primaryPosCount = 0;
            foreach (var side in CurrentSide.GetSingleSideIterator())
            {
                IFittingInstrument fittingInstrument = FittingInstrument;
                if (side != Side)
                {
                    if (ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible || FittingGraphViewModel == null)
                    {
                        continue;
                    }
                    fittingInstrument = FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.FittingInstrument;
                }

                // The using declaration disposes the transaction at the end of each side's
                // iteration, so each ear's changes are grouped separately.
                using var operationTransaction = fittingInstrument.CreateEventTransaction();
                foreach (var primaryAndDependentAdjustment in GetUpDownAdjustmentsOnCurrentMemoryVerifyComfort(CurveInputLevel, fittingInstrument, SelectedIndices))
                {
                    if (primaryAndDependentAdjustment.Key is IAdjustment<int> primaryAdjustment)
                    {
                        var origPosition = primaryAdjustment.Position;
                        // Example: position 10 and delta 2 request 8. SetClosestEnabledPosition
                        // may settle elsewhere, so a change is detected by comparing against
                        // origPosition.
                        var shiftedPosition = primaryAdjustment.Position - positionDelta; // For verify-comfort, use inverse delta signs for shifting
                        primaryAdjustment.SetClosestEnabledPosition(shiftedPosition);
                        if (primaryAdjustment.Position != origPosition)
                        {
                            atLeastOneAdjustmentChanged = true;
                            // A positive delta lowers the position and counts as downward. A
                            // negative delta counts as upward, and only an upward change at
                            // MaxOutput touches the dependent adjustment.
                            if (positionDelta > 0)
                            {
                                DownwardAdjustmentOccurred = true;
                            }
                            if (positionDelta < 0)
                            {
                                if (CurveInputLevel == CurveInputLevel.MaxOutput)
                                {
                                    UpdateMaxOutputAdjustment(primaryAndDependentAdjustment.Value as IAdjustment<int>, SelectedIndices,
                                        fittingInstrument.CurrentPresetIndex, fittingInstrument.ModelAndTargetParameters.Coupler, fittingInstrument.ModelAndTargetParameters.LevelUnit);
                                }
                                UpwardAdjustmentOccurred = true;
                            }
                        }
                        if (Side == side)
                        {
                            // Only this side's positions are summed, but primaryPosCount counts
                            // adjustments from every side visited.
                            actualNewPrimaryPos += primaryAdjustment.Position;
                        }
                        primaryPosCount++;
                    }
                }
                if (Side == side && primaryPosCount > 0)
                {
                    // Integer division truncates: positions 10 and 13 give 23 / 2 = 11.
                    actualNewPrimaryPos /= primaryPosCount;
                }
            }
        }

        protected override SessionNotesAdjustment SessionNotesAdjustment => SessionNotesAdjustment.VerifyComfort;

        /// <summary>
        /// Builds a map of included sides, adding the opposite side only when it is binaurally
        /// compatible and the other graph's response curves exist.
        /// </summary>
        protected override Pair<List<int>> GetPositionsOfSelectedIndices()
        {   
            var res = new Pair<List<int>>();

            Pair<IFittingInstrument> sideFittingInstrumentMap = new();
            if (CurrentSide.IsSideIncluded(Side))
            {
                sideFittingInstrumentMap[Side] = FittingInstrument;
            }
            if (CurrentSide.IsSideIncluded(Side.GetOppositeSide()) &&
                !ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible)
            {
                if (FittingGraphViewModel?.OtherGraphViewModel?.ResponseCurves != null)
                {
                    sideFittingInstrumentMap[Side.GetOppositeSide()] = FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.FittingInstrument;
                }
            }

            // Iterates only the sides that were actually put into the map.
            foreach (var side in sideFittingInstrumentMap.SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Positions follow the order in which the delegate returns the pairs, taken from
                // the primary (Key) adjustments only.
                res[side] = GetUpDownAdjustmentsOnCurrentMemoryVerifyComfort(CurveInputLevel, sideFittingInstrumentMap[side], SelectedIndices)
                    .Select(x => x.Key as IAdjustment<int>).Select(x => x.Position).ToList();
            }

            return res;
        }

        /// <summary>
        /// Chooses sides exactly as GetPositionsOfSelectedIndices does, but records each primary
        /// adjustment's GetHashCode instead of its position.
        /// </summary>
        protected override Pair<List<int>> GetAdjustmentHashCodesOfSelectedIndices()
        {
            var res = new Pair<List<int>>();

            Pair<IFittingInstrument> sideFittingInstrumentMap = new();
            if (CurrentSide.IsSideIncluded(Side))
            {
                sideFittingInstrumentMap[Side] = FittingInstrument;
            }
            if (CurrentSide.IsSideIncluded(Side.GetOppositeSide()) &&
                !ViewModelContext.BinauralCompatibilityProvider.IsBinaurallyIncompatible)
            {
                if (FittingGraphViewModel?.OtherGraphViewModel?.ResponseCurves != null)
                {
                    sideFittingInstrumentMap[Side.GetOppositeSide()] = FittingGraphViewModel.OtherGraphViewModel.ResponseCurves.FittingInstrument;
                }
            }

            foreach (var side in sideFittingInstrumentMap.SupportedSide.GetSingleDormerex2SideIterator())
            {
                res[side] = GetUpDownAdjustmentsOnCurrentMemoryVerifyComfort(CurveInputLevel, sideFittingInstrumentMap[side], SelectedIndices)
                    .Select(x => x.Key as IAdjustment<int>).Select(x => x.GetHashCode()).ToList();
            }

            return res;
        }

        public override void OnAdjustmentChange_Keypress(int positionDelta)
        {
            // The handle index is never read by the mouse handler, which works on SelectedIndices,
            // so 0 is passed and both outputs are discarded.
            OnAdjustmentChange_MouseOnHandle(
                0,
                positionDelta,
                out _,
                out _);
        }

        /// <summary>
        /// Does nothing when the pair has no int dependent adjustment. Otherwise it compares the
        /// modeled pulsed responses at levels 200 and 90 at the first selected frequency.
        /// </summary>
        private void UpdateMaxOutputAdjustment(IAdjustment<int> dependentAdjustment, List<int> selectedIndices, int currentPresetIndex, CouplerMode couplerMode, LevelUnit levelUnit)
        {
            if (dependentAdjustment != null)
            {
                // Despite the name, this holds a frequency, which is used below as the key into
                // each modeled curve. An empty selection yields index 0 through FirstOrDefault.
                var dependentIndex = AdjustableFrequencies[selectedIndices.FirstOrDefault()];

                // The result is keyed by level first and then by frequency.
                var dBSPL90 = ModelingResponseService.GetModeledResponse(currentPresetIndex, new[] { 200, 90 }, couplerMode, levelUnit, InputStimulusType.Pulsed, false);
                var dB90dBValue = dBSPL90[90][dependentIndex];
                var dB200dBValue = dBSPL90[200][dependentIndex];

                // Example: 110.5 at level 90 and 112.0 at level 200 differ by 1.5, which is under
                // 2.0, so the dependent moves up one position. A gap of 2.0 or more leaves it
                // unchanged.
                if (Math.Abs(dB90dBValue - dB200dBValue) < 2.0)
                {
                    var shiftedPosition = dependentAdjustment.Position + 1;
                    dependentAdjustment.SetClosestEnabledPosition(shiftedPosition);
                }
            }
        }
    }
}
