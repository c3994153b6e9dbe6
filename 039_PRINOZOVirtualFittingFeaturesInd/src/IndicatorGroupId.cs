namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// The groups whose tone and speech levels are changed together; an indicator's group follows from its event
    /// (<see cref="IndicatorGroupIdExtensions.GetGroupId"/>). The feature makes one group for each id but None that
    /// one of its indicators belongs to.
    /// </summary>
    public enum IndicatorGroupId
    {
        None,
        All,
        VolumeControl,
        Tinnitus,
        Balance,
        AccessoryStream,
        CrossStream,
        EmergencyManagement,
        PersonalAssistant,
        TuningAssistant,
        OfflineMode,
        Streaming,
        Manual,
        HaulMode,
    }
}
