/*
 * Builds the list of phone support choices for one side's preset environment adjustment: phone on
 * the right, the left or both, or streaming to one side. Which choices exist depends on the
 * parent's side, whether the other side supports the adjustment, streaming support, and whether
 * the other instrument supports ear-to-ear phone streaming. The position is held only in a local
 * proxy field, and each set raises PositionChanged. Static helpers map a position to its phone
 * offset side or its streaming transmitter side. The instance methods combine these to find the
 * applicable side and the matching parent environment on the other side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    public class PhoneSupportAdjustment : FittingAdjustmentBase<EnvironmentName>, IPhoneSuppportAdjustment
    {
        /// <summary>
        /// Maps each offered position to its string key; its keys and values become the available
        /// positions and labels.
        /// </summary>
        private readonly Dictionary<EnvironmentName, ProFitStringEnums.ProFitStringKeys> _adjustmentDataMap;

        public PresetEnvironmentAdjustment ParentAdjustment { get; private set; }
        public EnvironmentName ParentEnvironment { get; private set; }

        /// <summary>
        /// The digit prefix of each name sets the display order, because positions are later sorted
        /// by Name.
        /// </summary>
        public static readonly EnvironmentName PhoneSupportAdjustmentEnableRightOnly 
            = new EnvironmentName("0_PhoneSupport");
        public static readonly EnvironmentName PhoneSupportAdjustmentEnableLeftOnly 
            = new EnvironmentName("1_PhoneSupport");
        public static readonly EnvironmentName PhoneSupportAdjustmentEnableLeftAndRight 
            = new EnvironmentName("2_PhoneSupport");
        public static readonly EnvironmentName PhoneSupportAdjustmentStreamToLeft 
            = new EnvironmentName("3_PhoneSupport");
        public static readonly EnvironmentName PhoneSupportAdjustmentStreamToRight 
            = new EnvironmentName("4_PhoneSupport");
        
        private EnvironmentName _proxyPosition = PhoneSupportAdjustmentEnableRightOnly;
        public override EnvironmentName Position
        {
            get { return _proxyPosition; }
            set
            {
                var oldPosition = _proxyPosition;
                // The new value is not checked against the available positions. PositionChanged
                // fires with the old and new values on every set, even when the value does not
                // change.
                _proxyPosition = value;
                OnPositionChanged(new PositionChangedEventArgs<EnvironmentName>(oldPosition, _proxyPosition, false));
            }
        }

        public PhoneSupportAdjustment(IFittingInstrument fittingInstrument,
            PresetEnvironmentAdjustment parentAdj, EnvironmentName parentEnv,
            bool otherSideSupportsAdjustment, bool supportsStreaming)
        {
            ParentAdjustment = parentAdj;
            ParentEnvironment = parentEnv;
            _adjustmentDataMap = new Dictionary<EnvironmentName, ProFitStringKeys>();
            // Each local function adds one entry. Dictionary.Add would throw on a repeated key,
            // but each branch below calls each function at most once.
            void addRight()
            {
                _adjustmentDataMap.Add(PhoneSupportAdjustmentEnableRightOnly, ProFitStringKeys.AudioRouting_PhoneSupport_DefaultRightRight);
            }

            void addLeft()
            {
                _adjustmentDataMap.Add(PhoneSupportAdjustmentEnableLeftOnly, ProFitStringKeys.AudioRouting_PhoneSupport_DefaultLeftLeft);
            }

            void addLeftAndRight()
            {
                _adjustmentDataMap.Add(PhoneSupportAdjustmentEnableLeftAndRight, ProFitStringKeys.AudioRouting_PhoneSupport_BothLeftLeft);
            }

            void addStreamToLeft()
            {
                _adjustmentDataMap.Add(PhoneSupportAdjustmentStreamToLeft, ProFitStringKeys.AudioRouting_PhoneSupport_RightLeft);
            }

            void addStreamToRight()
            {
                _adjustmentDataMap.Add(PhoneSupportAdjustmentStreamToRight, ProFitStringKeys.AudioRouting_PhoneSupport_LeftRight);
            }
                
            // Example: a right parent whose other side supports the adjustment, with streaming on
            // and an ear-to-ear capable other instrument, gets all five positions. The insertion
            // order is 0, 2, 1, 3, 4.
            if (parentAdj.Side == Side.Right)
            {
                addRight();
                if (otherSideSupportsAdjustment)
                {
                    addLeftAndRight();
                    addLeft();
                }
                if (supportsStreaming)
                {
                    // The other instrument can be null, and in that case the stream-to-own-side
                    // choice is not offered.
                    var otherSideInstrument = fittingInstrument.GetOtherSideInstrument();
                    if (otherSideInstrument != null && otherSideInstrument.VirtualHearingAid.SupportsEar2EarPhoneStreaming())
                    {
                        addStreamToLeft();
                    }
                    if (otherSideSupportsAdjustment)
                    {
                        addStreamToRight();
                    }
                }
            }
            else if (parentAdj.Side == Side.Left)
            {
                // A left parent mirrors the right case with the sides swapped. A parent on neither
                // side gets an empty map and therefore no positions.
                addLeft();
                if (otherSideSupportsAdjustment)
                {
                    addLeftAndRight();
                    addRight();
                }
                if (supportsStreaming)
                {
                    var otherSideInstrument = fittingInstrument.GetOtherSideInstrument();
                    if (otherSideInstrument != null && otherSideInstrument.VirtualHearingAid.SupportsEar2EarPhoneStreaming())
                    {
                        addStreamToRight();
                    }
                    if (otherSideSupportsAdjustment)
                    {
                        addStreamToLeft();
                    }
                }
            }

            // Sorting keys and labels by the same Name keeps the two arrays index-aligned, and the
            // digit prefixes order them 0 to 4 whatever the insertion order was.
            var orderedPosition = _adjustmentDataMap.Keys.OrderBy(key => key.Name).ToArray();
            var orderedLabels = _adjustmentDataMap.OrderBy(kvPair => kvPair.Key.Name).Select(kvPair => kvPair.Value.ToString()).ToArray();

            UpdateAvailablePositions(orderedPosition, orderedLabels, null, false);
        }

        public EnvironmentName GetIdFromIndex(int position)
        {
            // The index refers to PositionMap's ordered positions, which are the sorted positions
            // given to UpdateAvailablePositions. An out-of-range index throws.
            if (position >= 0 && position < PositionMap.Count)
            {
                return PositionMap.OrderedPositions[position];
            }
            throw new ArgumentOutOfRangeException();
        }

        public FittingSide GetApplicableSide(EnvironmentName pos)
        {
            // A streaming position returns its transmitter side. An offset position returns the
            // opposite ear, so RightOnly gives Left. LeftAndRight matches neither and gives None.
            if (GetStreamTransmitterSide(pos).HasValue)
            {
                return GetStreamTransmitterSide(pos).Value;
            }
            if (GetPhoneOffsetSide(pos).HasValue)
            {
                return GetPhoneOffsetSide(pos).Value.OtherSide();
            }
            return FittingSide.None;
        }

        public bool GetIsStreaming(EnvironmentName pos)
        {
            return GetStreamTransmitterSide(pos).HasValue;
        }

        public static FittingSide? GetPhoneOffsetSide(EnvironmentName pos)
        {
            if (pos == PhoneSupportAdjustmentEnableLeftOnly)
            {
                return FittingSide.Left;
            }
            if (pos == PhoneSupportAdjustmentEnableRightOnly)
            {
                return FittingSide.Right;
            }
            return null;
        }

        public static FittingSide? GetStreamTransmitterSide(EnvironmentName pos)
        {
            if (pos == PhoneSupportAdjustmentStreamToLeft)
            {
                return FittingSide.Left;
            }
            if (pos == PhoneSupportAdjustmentStreamToRight)
            {
                return FittingSide.Right;
            }
            return null;
        }

        public EnvironmentName GetOtherSideAssociatedParentEnvironmentNameFromChild(EnvironmentName childPos, IAdjustment<EnvironmentName> otherSideParent,  bool isStreaming)
        {
            // None means the both-sides position, so the child keeps this side's parent
            // environment unchanged.
            if (GetApplicableSide(childPos) == FittingSide.None)
            {
                return ParentEnvironment;
            }

            // The streaming flag is passed in and is not derived from childPos. If the other
            // parent is not a PresetEnvironmentAdjustment, the result falls back to Normal.
            if (otherSideParent is PresetEnvironmentAdjustment presetEnvironmentAdjustment)
            {
                return isStreaming ? presetEnvironmentAdjustment.GetStreamingOffsetId() : presetEnvironmentAdjustment.GetPhoneOffsetId();
            }

            return EnvironmentName.Normal;
        }
    }
}
