/*
 * Defines the session-notes context objects that record one adjustment for the undo history and
 * session notes. BeforeAfterSessionNotesAdjustmentContext keeps per-side before/after position
 * strings in two forms, localized for display and normalized. It builds its UndoText from the
 * localized form. Clone rebuilds a context for another side while keeping Id and
 * UndoSynchronizationId, so both copies stay linked. The preset-update and reset contexts
 * implement ISessionNotesAdjustmentContext directly and carry only identifiers. Their other
 * members throw InvalidOperationException, so callers must check the concrete type before reading
 * them.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;
using ProFit.Resources;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProFit.Framework.Utils;
using System.Globalization;

using FittingSide = ProFit.Framework.Components.FittingSide;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    #region Before/After Session Notes Adjustment Context

    /// <summary>
    /// Records an adjustment as a move from one named position to another, per side, with a
    /// localized and a normalized text for each end of the move.
    /// </summary>
    public class BeforeAfterSessionNotesAdjustmentContext : SessionNotesAdjustmentContext
    {
        #region Constructors

        /// <summary>
        /// Takes ready-made per-side pairs, so a binaural change can carry different before/after
        /// strings for the left and right sides.
        /// </summary>
        public BeforeAfterSessionNotesAdjustmentContext(
            ISessionNotesAdjustmentDetails details,
            FittingSide side,
            Pair<List<int>> adjustmentHashCodes,
            Pair<(string localizedPositionBefore, string localizedPositionAfter)> localizedPositionChange,
            Pair<(string normalizedPositionBefore, string normalizedPositionAfter)> normalizedPositionChange)
            : base(details, side, adjustmentHashCodes)
        {
            this.LocalizedPositionChange = localizedPositionChange;
            this.NormalizedPositionChange = normalizedPositionChange;
        }

        /// <summary>
        /// Single-side form: each tuple is stored under the given side only, and the base receives
        /// a FittingSide converted from that side. The hash codes default to null when omitted.
        /// </summary>
        public BeforeAfterSessionNotesAdjustmentContext(
            ISessionNotesAdjustmentDetails details,
            Side side,
            (string localizedPositionBefore, string localizedPositionAfter) localizedPositionChange,
            (string normalizedPositionBefore, string normalizedPositionAfter) normalizedPositionChange,
            Pair<List<int>> adjustmentHashCodes = null)
            : base(details, SideConversions.ToFittingSide(side), adjustmentHashCodes)
        {
            this.LocalizedPositionChange = new Pair<(string localizedPositionBefore, string localizedPositionAfter)>
            {
                [side] = localizedPositionChange
            };

            this.NormalizedPositionChange = new Pair<(string normalizedPositionBefore, string normalizedPositionAfter)>
            {
                [side] = normalizedPositionChange
            };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Keyed by side, each entry holds the before and after labels shown to the user; UndoText
        /// reads only this pair, never NormalizedPositionChange.
        /// </summary>
        public Pair<(string localizedPositionBefore, string localizedPositionAfter)> LocalizedPositionChange { get; private set; }

        public Pair<(string normalizedPositionBefore, string normalizedPositionAfter)> NormalizedPositionChange { get; private set; }

        /// <summary>
        /// Uses the single-move text when every side in view agrees on one before value and one
        /// after value, otherwise it lists each side's move. Example with name "X", before "1",
        /// after "2" and PresetIndex 0: "X: 1 » 2 [1]" followed by the side text.
        /// </summary>
        public override string UndoText
        {
            get
            {
                var stringBuilder = new StringBuilder($"{this.Details.LocalizedAdjustmentName}: ");

                // Only the entries visible from this context's side are compared. If the view is
                // empty, both counts are zero and the multi-side branch is taken.
                var localizedPositionViews = this.LocalizedPositionChange.ViewFrom(this.Side);

                var localizedBeforeStrings = localizedPositionViews.Select(x => x.localizedPositionBefore).Distinct();
                var localizedAfterStrings = localizedPositionViews.Select(x => x.localizedPositionAfter).Distinct();

                if (localizedBeforeStrings.Count() == 1 && localizedAfterStrings.Count() == 1)
                {
                    // Moving in a single dimension, single dimension text
                    stringBuilder.Append($"{localizedBeforeStrings.First()} » {localizedAfterStrings.First()}");

                    if (this.Details.PresetIndex != null)
                    {
                        // PresetIndex is zero-based, so index 0 is shown as [1].
                        stringBuilder.Append($" [{this.Details.PresetIndex + 1}]");
                    }

                    // A binaural context whose sides moved identically gets the both-ears text
                    // instead of repeating the move per side. Any other FittingSide value appends
                    // an empty side text.
                    string sideString = this.Side switch
                    {
                        ProFit.Framework.Components.FittingSide.Left => UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_LeftEar),
                        ProFit.Framework.Components.FittingSide.Right => UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_RightEar),
                        ProFit.Framework.Components.FittingSide.Binaural => UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_BothEars_InitCaps),
                        _ => string.Empty,
                    };
                    stringBuilder.Append($" {sideString}");
                }
                else
                {
                    // Moving across multiple dimensions, multi-dimensional text
                    var sidePositionChangeStrings = new List<string>();

                    // Unlike the branch above, this walks every side in the pair, not just the
                    // view from this.Side. Each entry becomes "before » after (side)", with a
                    // fixed fallback label for any side other than left or right.
                    this.LocalizedPositionChange.ForEachSide((positionChange, side) =>
                    {
                        var sideString = side switch
                        {
                            PRINOZO.Common.ComponentFramework.Data.Side.Left => UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_LeftEar),
                            PRINOZO.Common.ComponentFramework.Data.Side.Right => UITranslator.GetString(ProFitStringKeys.ProFit_Sidebar_RightEar),
                            _ => "zUnknown"
                        };

                        sidePositionChangeStrings.Add($"{positionChange.localizedPositionBefore} » {positionChange.localizedPositionAfter} ({sideString})");
                    });

                    // Entries are separated by the current culture's list separator plus a space;
                    // with en-US this gives "1 » 2 (left), 3 » 4 (right)".
                    stringBuilder.Append(
                        string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ",
                        sidePositionChangeStrings));

                    if (this.Details.PresetIndex != null)
                    {
                        stringBuilder.Append($" [{this.Details.PresetIndex + 1}]");
                    }
                }

                return stringBuilder.ToString();
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// The clone shares this context's Details, hash-code pair and both position pairs by
        /// reference; only the side changes. Copying Id and UndoSynchronizationId keeps the clone
        /// tied to the same undo step.
        /// </summary>
        public override SessionNotesAdjustmentContext Clone(Side side)
        {
            var clonedContext = new BeforeAfterSessionNotesAdjustmentContext(this.Details, SideConversions.ToFittingSide(side), this.AdjustmentHashCodes, this.LocalizedPositionChange, this.NormalizedPositionChange)
            {
                Id = this.Id,
                UndoSynchronizationId = this.UndoSynchronizationId
            };

            return clonedContext;
        }

        #endregion Public Methods
    }

    #endregion Before/After Session Notes Adjustment Context




    #region Feature Reset

    /// <summary>
    /// Carries no data beyond the base context; the base receives no hash codes from this
    /// constructor.
    /// </summary>
    public class FeatureResetSessionNotesAdjustmentContext : SessionNotesAdjustmentContext
    {
        #region Constructors

        public FeatureResetSessionNotesAdjustmentContext(ISessionNotesAdjustmentDetails details, FittingSide side)
            : base(details, side)
        {
        }

        #endregion Constructors
    }

    #endregion Feature Reset






    #region Preset Move/Copy

    /// <summary>
    /// Stores the source and target preset indices of a preset move or copy; either index may be
    /// null.
    /// </summary>
    public class PresetMoveCopySessionNotesAdjustmentContext : SessionNotesAdjustmentContext
    {
        #region Constructors

        public PresetMoveCopySessionNotesAdjustmentContext(ISessionNotesAdjustmentDetails details, FittingSide side, int? copyMoveFromIndex, int? copyMoveToIndex)
            : base(details, side)
        {
            this.CopyMoveFromIndex = copyMoveFromIndex;
            this.CopyMoveToIndex = copyMoveToIndex;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Public setters let these indices change after construction; Clone copies whatever values
        /// they hold at that moment.
        /// </summary>
        public int? CopyMoveFromIndex { get; set; }

        public int? CopyMoveToIndex { get; set; }

        #endregion Properties

        #region Public Methods

        public override SessionNotesAdjustmentContext Clone(Side side)
        {
            var clonedContext = new PresetMoveCopySessionNotesAdjustmentContext(this.Details, SideConversions.ToFittingSide(side), this.CopyMoveFromIndex, this.CopyMoveToIndex)
            {
                Id = this.Id,
                UndoSynchronizationId = this.UndoSynchronizationId
            };

            return clonedContext;
        }

        #endregion Public Methods
    }

    #endregion Preset Move/Copy

    #region Preset Update

    /// <summary>
    /// Marks a preset update in an undo step: only Id, UndoSynchronizationId and PresetIndex carry
    /// data. Id is a fresh Guid for each instance, while UndoSynchronizationId is supplied by the
    /// caller.
    /// </summary>
    internal class PresetUpdateSessionNotesAdjustmentContext : ISessionNotesAdjustmentContext
    {
        #region Constructors

        public PresetUpdateSessionNotesAdjustmentContext(int presetIndex, Guid undoSynchronizationId)
        {
            this.Id = Guid.NewGuid();
            this.UndoSynchronizationId = undoSynchronizationId;
            this.PresetIndex = presetIndex;
        }

        #endregion Constructors

        #region Properties

        public int PresetIndex { get; set; }

        #endregion Properties

        #region Public Methods

        public Guid Id { get; set; }

        public Guid UndoSynchronizationId { get; set; }

        /// <summary>
        /// Reading or writing Side, or reading Details, UndoText or AdjustmentHashCodes, or calling
        /// Clone, throws InvalidOperationException for this type.
        /// </summary>
        public FittingSide Side
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        public ISessionNotesAdjustmentDetails Details => throw new InvalidOperationException();

        public string UndoText => throw new InvalidOperationException();

        public Pair<List<int>> AdjustmentHashCodes => throw new InvalidOperationException();

        public SessionNotesAdjustmentContext Clone(Side side)
        {
            throw new InvalidOperationException();
        }

        #endregion Public Methods
    }

    #endregion Preset Update



    #region Reset

    /// <summary>
    /// Like the preset-update context but without a preset index: a new Id plus the caller's
    /// UndoSynchronizationId, with every other member throwing InvalidOperationException.
    /// </summary>
    internal class ResetSessionNotesAdjustmentContext : ISessionNotesAdjustmentContext
    {
        #region Constructors

        public ResetSessionNotesAdjustmentContext(Guid undoSynchronizationId)
        {
            this.Id = Guid.NewGuid();
            this.UndoSynchronizationId = undoSynchronizationId;
        }

        #endregion Constructors

        #region Public Methods

        public Guid Id { get; set; }

        public Guid UndoSynchronizationId { get; set; }

        public FittingSide Side
        {
            get { throw new InvalidOperationException(); }
            set { throw new InvalidOperationException(); }
        }

        public ISessionNotesAdjustmentDetails Details => throw new InvalidOperationException();

        public string UndoText => throw new InvalidOperationException();

        public Pair<List<int>> AdjustmentHashCodes => throw new InvalidOperationException();

        public SessionNotesAdjustmentContext Clone(Side side)
        {
            throw new InvalidOperationException();
        }

        #endregion Public Methods
    }

    #endregion Reset
}
