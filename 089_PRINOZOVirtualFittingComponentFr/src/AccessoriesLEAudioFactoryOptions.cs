/*
 * An immutable record of four init-only exclusion flags for LE Audio accessory items, all false
 * unless set. Because it is a record, two instances with the same flags compare equal, and a with
 * expression yields an adjusted copy.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data;

public record AccessoriesLEAudioFactoryOptions
{
    private bool excludeRemoteControlFavoriteButton;
    private bool excludeAccessoryEqualizerPositions;
    private bool excludeMicrophoneLevelPositions;
    private bool excludeBroadcastAutoStartStop;

    /// <summary>
    /// Patient sets only this flag, so the other three exclusions stay false in all three
    /// FactoryOptions presets.
    /// </summary>
    public bool ExcludeRemoteControlFavoriteButton
    {
        get => excludeRemoteControlFavoriteButton;
        init => excludeRemoteControlFavoriteButton = value;
    }

    public bool ExcludeAccessoryEqualizerPositions
    {
        get => excludeAccessoryEqualizerPositions;
        init => excludeAccessoryEqualizerPositions = value;
    }

    public bool ExcludeMicrophoneLevelPositions
    {
        get => excludeMicrophoneLevelPositions;
        init => excludeMicrophoneLevelPositions = value;
    }

    public bool ExcludeBroadcastAutoStartStop
    {
        get => excludeBroadcastAutoStartStop;
        init => excludeBroadcastAutoStartStop = value;
    }
}
