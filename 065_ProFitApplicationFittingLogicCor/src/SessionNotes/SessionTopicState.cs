namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// Supported session topic states for tracking.
    /// </summary>
    public enum SessionTopicState
    {
        /// <summary>
        /// Default no value.
        /// </summary>
        Unknown,

        /// <summary>
        /// The topic was abandoned without addressing.
        /// </summary>
        Abandoned,

        /// <summary>
        /// The topic was revisited and opened for adjustment again.
        /// </summary>
        Revisited,

        /// <summary>
        /// The topic was navigated back to and confirmed resolved.
        /// </summary>
        Resolved,

        // 096 SessionNotes: a topic carried over from the last visit whose follow-up was removed or reworded (next number)
        Modified,
    }
}
