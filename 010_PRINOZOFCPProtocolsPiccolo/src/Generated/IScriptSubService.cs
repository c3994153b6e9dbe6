namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// The script sub-service of the firmware update service as its callers see it; its commands are reached through the internal script interface.
    /// </summary>
    public interface IScriptSubService
    {
    }
}
