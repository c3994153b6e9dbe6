namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// This interface holds data required to default report an adjustment in Session Notes.
    /// </summary>
    public interface ISessionNotesAdjustmentDetails : ICloneable
    {
        /// <summary>
        /// Gets the Feature that this adjustment adjusts.
        /// </summary>
        SessionNotesFeature Feature { get; }

        /// <summary>
        /// Gets the localized name of the adjustment.
        /// </summary>
        string LocalizedAdjustmentName { get; }

        /// <summary>
        /// Gets the normalized name of the adjustment.
        /// </summary>
        string NormalizedAdjustmentName { get; }

        /// <summary>
        /// Gets which categories count as a user triggered reset of this adjustment.
        /// </summary>
        SessionAdjustmentCategory ResetByCategory { get; }

        /// <summary>
        /// Gets the category.
        /// </summary>
        SessionAdjustmentCategory Category { get; }

        /// <summary>
        /// Gets the preset id.
        /// </summary>
        int? PresetIndex { get; }

        /// <summary>
        /// Gets a value indicating whether the adjustment is always noted. This is
        /// false in the instance of this adjustment is used to change internal
        /// values in the feature.
        /// </summary>
        bool AlwaysNote { get; }

        /// <summary>
        /// Gets a value indicating whether the adjustment is linkable
        /// or any updates to it should be ignored.
        /// </summary>
        bool Linkable { get; }

        /// <summary>
        /// Gets or sets the subtype of the AdjustmentDetails.
        /// A subtype is considered whether this serves a separate key
        /// in the UndoSynchornizationId stack, but not in the base
        /// undo stack.
        /// </summary>
        int? SubType { get; set; }
    }
}
