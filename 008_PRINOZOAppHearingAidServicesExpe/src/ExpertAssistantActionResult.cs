namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Outcome of one adjustment: success carries no message key, while any other outcome is
    /// unsuccessful and carries the key of the string explaining why.
    /// </summary>
    public class ExpertAssistantActionResult
    {
        public ExpertAssistantActionResult()
        {
            this.Successful = true;
            this.MessageStringKey = null;
        }

        /// <summary>
        /// Any result built with a message key counts as unsuccessful, even when the key only
        /// reports that nothing further can be changed.
        /// </summary>
        public ExpertAssistantActionResult(string messageStringKey)
        {
            this.Successful = false;
            this.MessageStringKey = messageStringKey;
        }

        /// <summary>
        /// Gets a value indicating whether the operation was successful.
        /// </summary>
        public bool Successful { get; }

        /// <summary>
        /// Gets the message string key identifying the status of the action.
        /// </summary>
        public string MessageStringKey { get; }
    }
}
