namespace PRINOZO.VirtualFitting.Services.Framework
{
    /// <summary>
    /// The base class for factories that build virtual fitting services from a VirtualFittingServiceFactoryContext.
    /// </summary>
    public abstract class VirtualFittingServiceFactory : PRINOZO.Common.ComponentFramework.ComponentFactory<VirtualFittingServiceFactoryContext>
    {
        protected VirtualFittingServiceFactory()
        {
        }
    }
}
