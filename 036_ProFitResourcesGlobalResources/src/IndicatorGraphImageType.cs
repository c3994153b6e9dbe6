/*
 * Pairs indicator graph images: each base kind sits at an even value with its Down variant one
 * above, for example Speech 4 and SpeechDown 5.
 */
namespace ProFit.Resources.GlobalResources
{
    public enum IndicatorGraphImageType
    {
        PureTone = 0,
        PureToneDown,

        WarbleTone,
        WarbleToneDown,

        Speech,
        SpeechDown,

        Disabled,
        DisabledDown
    }
}
