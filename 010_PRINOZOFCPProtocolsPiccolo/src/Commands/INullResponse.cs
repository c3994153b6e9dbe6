namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// The reply type of a command that has no reply payload; its decoded value is always null.
    /// </summary>
    public interface INullResponse
    {
    }
}
