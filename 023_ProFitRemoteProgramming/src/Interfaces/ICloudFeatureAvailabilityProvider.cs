/*
 * Reports whether cloud remote programming is supported and enabled, with an event when the
 * enabled state changes.
 */
namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudFeatureAvailabilityProvider
    {
        event EventHandler IsCloudRemoteProgrammingEnabledChanged;

        bool IsCloudRemoteProgrammingSupported { get; }
        bool IsCloudRemoteProgrammingEnabled { get; }
    }
}
