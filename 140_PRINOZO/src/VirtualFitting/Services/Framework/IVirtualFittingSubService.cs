namespace PRINOZO.VirtualFitting.Services.Framework
{
    /// <summary>
    /// Marks a virtual fitting service that runs as one step of a composite service (best fit, environments), which
    /// collects its sub-services from the virtual hearing aid.
    /// </summary>
    public interface IVirtualFittingSubService
    {
    }
}
