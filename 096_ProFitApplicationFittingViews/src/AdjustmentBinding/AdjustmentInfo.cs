using System;
using System.Globalization;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Application.FittingLogicCore.SessionNotes;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore;
using IU = ProFit.Framework.Components.UITranslator;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// Holds one adjustment plus the context a mediator needs to bind it: preset index, undo text
    /// provider, session notes details and an optional undo sync id.
    /// </summary>
    public class AdjustmentInfo<T>
    {
        public IAdjustment<T> Adjustment { get; }
        public int PresetIndex { get; }
        public bool TracksPresetEnabled { get; }

        /// <summary>
        /// Func that evaluates old and new values and provides undo text.  Preferred over using undoText parameter when available.
        /// </summary>
        public Func<T, T, string> GetUndoText { get; set; }

        /// <summary>
        /// Provides context for navigating to the page/controls that are associated with the adjustment.
        /// </summary>
        public SessionNotesAdjustmentDetails SessionNotesDetails { get; set; }

        /// <summary>
        /// Gets or sets an override for syncronizing undoable operations together.
        /// Used as an advanced scenario when the operation being tracked can affect more than one adjustment 
        /// with complex instances where the undo group doesn't match the adjustment mediators that are being 
        /// modified for example and you might want to synchronize the undoable operation with the other mediators.
        /// </summary>
        public Guid? UndoSynchronizationIdOverride { get; set; }

        /// <summary>
        /// Base for the non-preset constructors: PresetIndex is 0 and preset enablement is not
        /// tracked.
        /// </summary>
        private AdjustmentInfo(IAdjustment<T> adjustment)
        {
            // A null adjustment throws here, so every instance has a non-null Adjustment.
            Adjustment = adjustment.ThrowIfNull("adjustment");
            PresetIndex = 0;
            TracksPresetEnabled = false;
        }

        public AdjustmentInfo(IAdjustment<T> adjustment, string undoText) : this(adjustment)
        {
            // An empty or null undo text leaves GetUndoText null, and the mediators then fall back
            // to their own placeholder text.
            if (!string.IsNullOrEmpty(undoText))
            {
                // The text is fixed, so old and new values are ignored.
                GetUndoText = (newValue, oldValue) => undoText;
            }
        }

        public AdjustmentInfo(IAdjustment<T> adjustment, string undoText, SessionNotesAdjustmentDetails sessionNotesDetails, Guid? undoSynchronizationIdOverride = null) 
            : this(adjustment, undoText)
        {
            SessionNotesDetails = sessionNotesDetails;
            UndoSynchronizationIdOverride = undoSynchronizationIdOverride;
        }

        public AdjustmentInfo(IAdjustment<T> adjustment, AdjustmentUndoTextInfo undoTextInfo) : this(adjustment)
        {
            if (!string.IsNullOrEmpty(undoTextInfo.UndoText))
            {
                // The lambda is called with new then old value, matching the IsIncreasing argument
                // order.
                GetUndoText = (newValue, oldValue) => FormatUndoText(undoTextInfo, IsIncreasing(newValue, oldValue));
            }
        }

        public AdjustmentInfo(IAdjustment<T> adjustment, AdjustmentUndoTextInfo undoTextInfo, SessionNotesAdjustmentDetails sessionNotesDetails, Guid? undoSynchronizationIdOverride = null) 
            : this(adjustment, undoTextInfo)
        {
            SessionNotesDetails = sessionNotesDetails;
            UndoSynchronizationIdOverride = undoSynchronizationIdOverride;
        }

        /// <summary>
        /// The getUndoText func is stored as given, even when null.
        /// </summary>
        public AdjustmentInfo(IAdjustment<T> adjustment, Func<T, T, string> getUndoText, SessionNotesAdjustmentDetails sessionNotesDetails) : this(adjustment)
        {
            GetUndoText = getUndoText;
            SessionNotesDetails = sessionNotesDetails;
        }

        /// <summary>
        /// Base for the preset constructors; preset tracking defaults to on, unlike the constructor
        /// above.
        /// </summary>
        private AdjustmentInfo(IAdjustment<T> adjustment, int presetIndex, bool tracksPresetEnabled = true)
        {
            Adjustment = adjustment.ThrowIfNull("adjustment");
            PresetIndex = presetIndex;
            TracksPresetEnabled = tracksPresetEnabled;
        }

        /// <summary>
        /// Basic constructor for AdjustmentInfo
        /// </summary>
        /// <param name="adjustment">Fitting adjustment</param>
        /// <param name="presetIndex">Index of the preset</param>
        /// <param name="undoText">Action text to appear in the undo stack</param>
        /// <param name="tracksPresetEnabled">Does this control track an applicable preset and use any enablement against it? (ex, Reverse Channels preset, DA Depth preset)</param>
        public AdjustmentInfo(IAdjustment<T> adjustment, int presetIndex, string undoText, bool tracksPresetEnabled = true)
            : this(adjustment, presetIndex, tracksPresetEnabled)
        {
            if (!string.IsNullOrEmpty(undoText))
            {
                GetUndoText = (newValue, oldValue) => undoText;
            }
        }

        /// <summary>
        /// Constructor for AdjustmentInfo with context details for Navigation to the page.
        /// </summary>
        /// <param name="adjustment">Fitting adjustment</param>
        /// <param name="presetIndex">Index of the preset</param>
        /// <param name="undoText">Action text to appear in the undo stack</param>
        /// <param name="sessionNotesDetails">Context for Navigating to the page where the control is.</param>
        /// <param name="tracksPresetEnabled">Does this control track an applicable preset and use any enablement against it? (ex, Reverse Channels preset, DA Depth preset)</param>
        public AdjustmentInfo(IAdjustment<T> adjustment, int presetIndex, string undoText, SessionNotesAdjustmentDetails sessionNotesDetails, bool tracksPresetEnabled = true)
            : this(adjustment, presetIndex, undoText, tracksPresetEnabled)
        {
            SessionNotesDetails = sessionNotesDetails;
        }

        public AdjustmentInfo(IAdjustment<T> adjustment, int presetIndex, AdjustmentUndoTextInfo undoTextInfo, bool tracksPresetEnabled = true) 
            : this(adjustment, presetIndex, tracksPresetEnabled)
        {
            // As with the plain string form, empty undo text leaves GetUndoText null instead of
            // formatting an empty direction label.
            if (!string.IsNullOrEmpty(undoTextInfo.UndoText))
            {
                GetUndoText = (newValue, oldValue) => FormatUndoText(undoTextInfo, IsIncreasing(newValue, oldValue));
            }
        }

        public AdjustmentInfo(IAdjustment<T> adjustment, int presetIndex, AdjustmentUndoTextInfo undoTextInfo, SessionNotesAdjustmentDetails sessionNotesDetails, bool tracksPresetEnabled = true) 
            : this(adjustment, presetIndex, undoTextInfo, tracksPresetEnabled)
        {
            SessionNotesDetails = sessionNotesDetails;
        }

        /// <summary>
        /// Constructor for AdjustmentInfo with context details for Navigation to the page.
        /// </summary>
        /// <param name="adjustment">Fitting adjustment</param>
        /// <param name="presetIndex">Index of the preset</param>
        /// <param name="getUndoText">Func that evaluates old and new values and provides undo text.  Preferred over using undoText parameter when available.</param>
        /// <param name="sessionNotesDetails">Context for Navigating to the page where the control is.</param>
        /// <param name="tracksPresetEnabled">Does this control track an applicable preset and use any enablement against it? (ex, Reverse Channels preset, DA Depth preset)</param>
        public AdjustmentInfo(IAdjustment<T> adjustment, int presetIndex, Func<T, T, string> getUndoText, SessionNotesAdjustmentDetails sessionNotesDetails, bool tracksPresetEnabled = true)
            : this(adjustment, presetIndex, tracksPresetEnabled)
        {
            GetUndoText = getUndoText;
            SessionNotesDetails = sessionNotesDetails;
        }

        /// <summary>
        /// This function takes in the undo text info and formats the undo text accordingly to ensure correct grammar.
        /// </summary>
        /// <param name="undoTextInfo"></param>
        /// <param name="isIncreasing"> Increase if true, Decrease if false</param>
        /// <returns></returns>
        public static string FormatUndoText(AdjustmentUndoTextInfo undoTextInfo, bool isIncreasing)
        {
            if (string.IsNullOrEmpty(undoTextInfo.UndoText))
            {
                return string.Empty;
            }

            // Reverse whether we're adjusting an increasing or decreasing value because
            // the undo text has been labeled correctly, but the value is moving in the opposite direction.
            if (undoTextInfo.IsReversed)
            {
                // For example, with IsReversed set, a move from 2 to 5 reads as a decrease.
                isIncreasing = !isIncreasing;
            }

            switch (undoTextInfo.UndoTextType)
            {
                case UndoTextTypeOption.IncreaseDecrease:
                    return FormatUndoTextForIncreaseDecrease(undoTextInfo.UndoText, isIncreasing, false);

                case UndoTextTypeOption.IncreaseDecreaseWithColon:
                    return FormatUndoTextForIncreaseDecrease(undoTextInfo.UndoText, isIncreasing, true);

                case UndoTextTypeOption.EnableDisable:
                    return FormatUndoTextForEnableDisable(undoTextInfo.UndoText, isIncreasing);

                default:
                    // Called with no arguments, so the text is returned as is, as long as it holds
                    // no format placeholders; a brace in it makes string.Format throw.
                    return string.Format(CultureInfo.CurrentCulture, undoTextInfo.UndoText);
            }
        }

        private static string FormatUndoTextForEnableDisable(string undoText, bool isEnabling)
        {
            // For example "Enable" and "Noise Reduction" give "Enable Noise Reduction", with the
            // label first.
            const string undoTextFormatString = "{0} {1}";
            var undoTypeTemplate = IU.GetString(isEnabling ? ProFitStringKeys.Label_Enable : ProFitStringKeys.Label_Disable);
            return string.Format(CultureInfo.CurrentCulture, undoTextFormatString, undoTypeTemplate.Trim(), undoText);
        }

        private static string FormatUndoTextForIncreaseDecrease(string undoText, bool isIncreasing, bool includeIncreaseDecreaseSuffixColon)
        {
            // The colon variant takes its layout from a translated format string. The plain layout
            // puts the adjustment text first, for example "Gain Increase".
            var undoTypeText = includeIncreaseDecreaseSuffixColon ? IU.GetString(ProFitStringKeys.Label_IncreaseDecreaseSuffixColon) : "{0} {1}";
            var undoTypeTemplate = isIncreasing ? IU.GetString(ProFitStringKeys.Label_Increase) : IU.GetString(ProFitStringKeys.Label_Decrease);

            // Were closing up the {0} with a space so we can use trim as well.
            return string.Format(CultureInfo.CurrentCulture, undoTypeText, undoText, undoTypeTemplate?.Trim() ?? string.Empty);
        }

        /// <summary>
        /// Direction comes from position order in the position map when both values are mapped;
        /// otherwise it comes from a numeric compare for known primitive types.
        /// </summary>
        private bool IsIncreasing(T newValue, T oldValue)
        {
            if (Adjustment?.PositionMap != null && Adjustment.PositionMap.ContainsPosition(newValue) &&
                Adjustment.PositionMap.ContainsPosition(oldValue))
            {
                var positionList = Adjustment.PositionMap.OrderedPositions.ToList();
                // A later index in OrderedPositions counts as increasing, whatever the underlying
                // values.
                return positionList.IndexOf(newValue) > positionList.IndexOf(oldValue);
            }

            /*
             * This is an oversimplification. Please be careful if this
             * is ever needed for more complicated types.
             * CompareTo may be a better solution, but it would need to be verified
             * that some standard types (like bool) implemented it.
             * As this stands, this will handle comparisons for most standard types in C#.
             */
            if (typeof(T) == typeof(bool))
            {
                // For bool, only the new value counts: turning on counts as increasing, so
                // EnableDisable text reads "Enable" when the value becomes true.
                return Convert.ToBoolean(newValue, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(short) || typeof(T) == typeof(int) || typeof(T) == typeof(long))
            {
                return Convert.ToInt64(newValue, CultureInfo.InvariantCulture) > Convert.ToInt64(oldValue, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(ushort) || typeof(T) == typeof(uint) || typeof(T) == typeof(ulong))
            {
                return Convert.ToUInt64(newValue, CultureInfo.InvariantCulture) > Convert.ToUInt64(oldValue, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(float))
            {
                return Convert.ToSingle(newValue, CultureInfo.InvariantCulture) > Convert.ToSingle(oldValue, CultureInfo.InvariantCulture);
            }

            if (typeof(T) == typeof(double))
            {
                return Convert.ToDouble(newValue, CultureInfo.InvariantCulture) > Convert.ToDouble(oldValue, CultureInfo.InvariantCulture);
            }

            // Types not handled above, such as decimal or enums outside a position map, always
            // count as decreasing.
            return false;
        }
    }
}
