namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    /// <summary>
    /// The notices a NOAHlink programmer raises on its own.
    /// </summary>
    public interface INoahLinkEvents
    {
        event BatteryLowEventHandler BatteryLowEvent;

        event NoahLinkChannelErrorEventHandler ChannelErrorEvent;

        event PowerOffEventHandler PowerOffEvent;

        event SystemErrorEventHandler SystemErrorEvent;
    }
}
