/*
 * Declares the handler signatures for the wired programmer's battery-low, channel-error, power-off
 * and system-error events, each with its own event-args type.
 */
namespace PRINOZO.FCP.Programmers.NoahLinkWired
{
    public delegate void BatteryLowEventHandler(object sender, BatteryLowEventArgs e);

    public delegate void NoahLinkChannelErrorEventHandler(object sender, NoahLinkChannelErrorEventArgs e);

    public delegate void PowerOffEventHandler(object sender, NoahLinkPowerOffEventArgs e);

    public delegate void SystemErrorEventHandler(object sender, NoahLinkSystemErrorEventArgs e);
}
