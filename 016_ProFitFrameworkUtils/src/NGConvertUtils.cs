/*
 * Converts between the framework's FittingSide and RICReceiverType enums and the
 * ComponentFramework Side and RicReceiverType enums. The receiver conversions run in both
 * directions. Any value that has no direct counterpart either falls back to an Unknown member or
 * throws, depending on the method. The methods keep no state, and one conversion's output is not
 * always mapped back to its input by the reverse conversion.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using FittingSide = ProFit.Framework.Components.FittingSide;
using Side = PRINOZO.Common.ComponentFramework.Data.Side;


namespace ProFit.Framework.Utils
{
    public static class NGConvertUtils
    {
        /// <summary>
        /// Any value other than right or left, including both, off and not defined, maps to
        /// Side.Unknown.
        /// </summary>
        public static Side ToPrinozo(this FittingSide dormerex1Side)
        {
            // do not use ternary operator because the types need to work out to Side, not FittingSide
            switch (dormerex1Side)
            {
                case FittingSide.Right:
                    return Side.Right;
                case FittingSide.Left:
                    return Side.Left;
                default:
                    return Side.Unknown;
            }
        }

        /// <summary>
        /// Mirrors Left and Right; Unknown and any other value come back as Side.Unknown, so
        /// calling this twice does not restore a non-left/right input.
        /// </summary>
        public static Side OtherSide(this Side dormerex2Side)
        {
            switch (dormerex2Side)
            {
                case Side.Left:
                    return Side.Right;
                case Side.Right:
                    return Side.Left;
                default:
                    return Side.Unknown;
            }
        }

        /// <summary>
        /// Expands a fitting side into the individual ear sides to process: Binaural yields Left
        /// then Right, Left or Right yields one side, and Undefined or None yields an empty
        /// sequence. Because this is an iterator, an unlisted value throws
        /// ArgumentOutOfRangeException only when the sequence is enumerated, not when the method is
        /// called.
        /// </summary>
        public static IEnumerable<Side> GetDormerex2SingleSideIterator(this FittingSide thisSide)
        {
            switch (thisSide)
            {
                case FittingSide.Left:
                    yield return Side.Left;
                    break;
                case FittingSide.Right:
                    yield return Side.Right;
                    break;
                case FittingSide.Binaural:
                    yield return Side.Left;
                    yield return Side.Right;
                    break;
                case FittingSide.Undefined:
                case FittingSide.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(thisSide), thisSide, null);
            }
        }

        public static RicReceiverType ToPrinozo(this RICReceiverType ricReceiverType, bool isCustomHRReceiver)
        {
            switch (ricReceiverType)
            {
                // The flag only matters for CustomReceiver: true gives CustomHealthable, false
                // gives CustomAP. A flagged custom receiver sent back through ToCommon therefore
                // becomes CustomHealthableReceiver, not CustomReceiver.
                case RICReceiverType.CustomReceiver:
                    if (isCustomHRReceiver)
                    {
                        return RicReceiverType.CustomHealthable;
                    }
                    return RicReceiverType.CustomAP;
                case RICReceiverType.StockReceiver:
                    return RicReceiverType.Stock;
                case RICReceiverType.CustomHealthableReceiver:
                    return RicReceiverType.CustomHealthable;
                case RICReceiverType.StockWithMicReceiver:
                    return RicReceiverType.StockWithMic;
                case RICReceiverType.Unknown:
                    return RicReceiverType.Unknown;
                default:
                    // Unlike the single-argument overload, a value without a mapping throws here
                    // instead of becoming Unknown.
                    throw new InvalidOperationException(FormattableString.Invariant($"No conversion exists for RICReceiverTypeEnum of {ricReceiverType}."));
            }
        }

        /// <summary>
        /// Reverse of the ToPrinozo overloads for the four concrete receiver types; Unknown and any
        /// other value map to RICReceiverType.Unknown.
        /// </summary>
        public static RICReceiverType ToCommon(this RicReceiverType ricReceiverType)
        {
            if (ricReceiverType == RicReceiverType.CustomAP)
            {
                return RICReceiverType.CustomReceiver;
            }
            if (ricReceiverType == RicReceiverType.Stock)
            {
                return RICReceiverType.StockReceiver;
            }
            if (ricReceiverType == RicReceiverType.CustomHealthable)
            {
                return RICReceiverType.CustomHealthableReceiver;
            }
            if (ricReceiverType == RicReceiverType.StockWithMic)
            {
                return RICReceiverType.StockWithMicReceiver;
            }
            return RICReceiverType.Unknown;
        }

        /// <summary>
        /// Gives the same results as the two-argument overload with the flag false, except that an
        /// unmapped value returns RicReceiverType.Unknown instead of throwing.
        /// </summary>
        public static RicReceiverType ToPrinozo(this RICReceiverType ricReceiverType)
        {
            if (ricReceiverType == RICReceiverType.StockReceiver)
            {
                return RicReceiverType.Stock;
            }
            if (ricReceiverType == RICReceiverType.CustomReceiver)
            {
                return RicReceiverType.CustomAP;
            }
            if (ricReceiverType == RICReceiverType.CustomHealthableReceiver)
            {
                return RicReceiverType.CustomHealthable;
            }
            if (ricReceiverType == RICReceiverType.StockWithMicReceiver)
            {
                return RicReceiverType.StockWithMic;
            }
            return RicReceiverType.Unknown;
        }
    }
}
