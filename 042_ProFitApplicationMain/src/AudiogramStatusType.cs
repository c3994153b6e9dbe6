/// <summary>
/// Three audiogram states; Valid is the zero value, so it is the default.
/// </summary>
public enum AudiogramStatusType
{
    Valid,
    AudiogramUnavailableInSimulatedFitting,
    NotSetInLiveInstrument
}
