namespace PRINOZO.VirtualFitting.Services.Framework
{
    /// <summary>
    /// Marks a virtual fitting service that keeps no state of its own, so that the virtual hearing aid factory can
    /// tell it from the services it serializes.
    /// </summary>
    public interface IStatelessVirtualFittingService : IVirtualFittingService
    {
    }
}
