/*
 * Creates ICloudServiceProvider instances through one parameterless factory method.
 */
namespace ProFit.RemoteProgramming.Data.Interfaces
{
    public interface ICloudServiceProviderFactory
    {
        ICloudServiceProvider CreateServiceProvider();
    }
}
