namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Requests an action sends back to the view through the custom callback.
    /// </summary>
    public enum ExpertAssistantCustomAction
    {
        ChangeFeedback,

        // The feedback actions send this name and the view handles ChangeFeedback: one request.
        NavigateToFeedbackScreen = ChangeFeedback,
    }
}
