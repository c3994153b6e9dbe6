namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// One adjustment the Expert Assistant offers for a complaint.
    /// </summary>
    public interface IExpertAssistantAction
    {
        /// <summary>
        /// Gets the resource key that describes this action.
        /// </summary>
        string NameStringKey { get; }

        /// <summary>
        /// Gets the resource key that describes this action's undo in past tense.
        /// </summary>
        string UndoStringKey { get; }

        /// <summary>
        /// Gets a value indicating whether the action changes the hearing aid (false for advice only).
        /// </summary>
        bool CanApply { get; }

        /// <summary>
        /// Gets a value indicating whether the action is applied to both sides.
        /// </summary>
        bool ApplyBinaurally { get; }

        /// <summary>
        /// Checks whether the action is offered for the preset with the given index.
        /// </summary>
        bool IsAvailableForPreset(int presetIndex);

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        ExpertAssistantActionResult Apply(int presetIndex);
    }
}
