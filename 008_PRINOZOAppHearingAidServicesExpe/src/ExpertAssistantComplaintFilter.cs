namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Areas a complaint can be filtered by.
    /// </summary>
    public enum ExpertAssistantComplaintFilter
    {
        Feedback,
        Meco,
    }
}
