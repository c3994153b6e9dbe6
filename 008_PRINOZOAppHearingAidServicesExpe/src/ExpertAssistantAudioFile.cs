namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    /// <summary>
    /// Sound sample played for a complaint; the view maps each to a file name.
    /// </summary>
    public enum ExpertAssistantAudioFile
    {
        None,
        NoChange,
        AirPlane,
        Birds,
        Coins,
        Crowd,
        Dishes,
        DoorSlam,
        FemaleLSNR,
        Keys,
        MaleFemale,
        MaleFemaleLSNR,
        MaleLSNR,
        MusicClassical,
        Party,
        Rain,
        RestaurantSoft,
        Siren,
        WaterFaucet,
    }
}
