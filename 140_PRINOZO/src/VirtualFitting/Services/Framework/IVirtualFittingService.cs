namespace PRINOZO.VirtualFitting.Services.Framework
{
    /// <summary>
    /// Marks a virtual fitting service, the component type under which the virtual hearing aid holds its services and
    /// the hearing aid controller collects them.
    /// </summary>
    public interface IVirtualFittingService
    {
    }
}
